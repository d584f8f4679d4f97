// Stand-in for the host client's module framework (PELDEBEX.Client.*), which is not available:
// module registration and the host's way to raise an action, the default module's events, the
// event args the phone modules pass, the client's globals and its language service.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Phone.Action.EventArgs;

namespace PELDEBEX.Client.Framework.Attributes
{
    /// <summary>
    /// Marks a module class with its name; the host finds module classes by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework
{
    public delegate System.EventArgs EventModuleHandler(string key, object sender, System.EventArgs e);

    public abstract class BaseClass
    {
        private static readonly Dictionary<Type, BaseClass> s_modules = new Dictionary<Type, BaseClass>();
        private readonly Dictionary<string, EventModuleHandler> m_actions = new Dictionary<string, EventModuleHandler>();

        /// <summary>
        /// Registers the module with the host's central event handling, in place of an earlier
        /// instance of the same class.
        /// </summary>
        public virtual void RegisterHandlers()
        {
            s_modules[GetType()] = this;
        }

        protected void AddSupportedAction(string key, EventModuleHandler handler)
        {
            m_actions[key] = handler;
        }

        /// <summary>
        /// The host's part: raises the action of a registered module by its key and returns the
        /// handler's result.
        /// </summary>
        public static System.EventArgs RaiseSupportedAction(string key, object sender, System.EventArgs e)
        {
            foreach (BaseClass module in s_modules.Values)
            {
                EventModuleHandler handler;
                if (module.m_actions.TryGetValue(key, out handler)) return handler(key, sender, e);
            }
            throw new InvalidOperationException("No registered module supports " + key);
        }
    }

    public static class ModuleInfoCollection
    {
        public static readonly ModuleInfo DefaultModule = new ModuleInfo();
    }

    /// <summary>
    /// A module's events: handlers added by key, all of them called when the key is raised.
    /// </summary>
    public class ModuleInfo
    {
        private readonly Dictionary<string, EventModuleHandler> m_events = new Dictionary<string, EventModuleHandler>();

        public void AddSupportedEvent(string key, EventModuleHandler handler)
        {
            lock (m_events) m_events[key] = (EventModuleHandler)Delegate.Combine(Find(key), handler);
        }

        public void RemoveSupportedEvent(string key, EventModuleHandler handler)
        {
            lock (m_events) m_events[key] = (EventModuleHandler)Delegate.Remove(Find(key), handler);
        }

        public void RaiseSupportedEvent(string key, object sender, System.EventArgs e)
        {
            EventModuleHandler handlers;
            lock (m_events) handlers = Find(key);
            if (handlers != null) handlers(key, sender, e);
        }

        private EventModuleHandler Find(string key)
        {
            EventModuleHandler handlers;
            m_events.TryGetValue(key, out handlers);
            return handlers;
        }
    }
}

namespace PELDEBEX.Client.Framework.Business
{
    public class ContactItem : EntityItem
    {
        public ContactItem(Guid id, string name) : base(EntityType.ContactEntity, id, name)
        {
        }
    }

    public class CompanyItem : EntityItem
    {
        public CompanyItem(Guid id, string name) : base(EntityType.CompanyEntity, id, name)
        {
        }
    }
}

namespace PELDEBEX.Client.Framework.Default.Types
{
    public enum ItemUpdatedType { Associated }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    public class ItemUpdatedEventArgs<T> : System.EventArgs
    {
        public ItemUpdatedEventArgs(IList<T> items, ItemUpdatedType updatedType)
        {
            Items = items;
            UpdatedType = updatedType;
        }

        public IList<T> Items { get; private set; }
        public ItemUpdatedType UpdatedType { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Phone.Action.EventArgs
{
    /// <summary>
    /// The Associate action: the selected calls, the target and its parent, and the calling panel.
    /// </summary>
    public class AssociateEventArgs : System.EventArgs
    {
        public IList<NewPhoneEventArgs> Phones { get; set; }
        public EntityType EntityType { get; set; }
        public IEntityItem Entity { get; set; }
        public IEntityItem Parent { get; set; }
        public string ModuleName { get; set; }
    }

    /// <summary>
    /// A call as a phone panel lists it for the login user.
    /// </summary>
    public class NewPhoneEventArgs : System.EventArgs
    {
        public NewPhoneEventArgs(ServerCluster.Phone.Phone phone, ItemDirection itemDirection, bool isKnown, bool isRead,
                                 bool hasRecording, DateTime timestamp)
        {
            Phone = phone;
            ItemDirection = itemDirection;
            IsKnown = isKnown;
            IsRead = isRead;
        }

        public ServerCluster.Phone.Phone Phone { get; private set; }
        public ItemDirection ItemDirection { get; private set; }
        public bool IsKnown { get; set; }
        public bool IsRead { get; private set; }

        public Guid ItemId
        {
            get { return Phone.Id; }
        }
    }
}

namespace PELDEBEX.Client.Global
{
    /// <summary>
    /// The client's globals, set by the host at start.
    /// </summary>
    public static class Global
    {
        public static Guid LoginUserId;
        public static Form FrmMain;
    }
}

namespace PELDEBEX.Client.Language
{
    public delegate void LanguageChangedDlg(object sender, string newLanguage);

    /// <summary>
    /// One language: the strings this module reads.
    /// </summary>
    public static class LanguageService
    {
        public static bool Enabled = true;

        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>
            {
                { "Dialog.Phone.1", "A company named \"{0}\" already exists." },
                { "Dialog.Phone.2", "A contact named \"{0}\" already exists." },
                { "Dialog.Phone.3", "The call could not be linked." },
                { "Dialog.Phone.4", "The call with {0} is already linked to the {1} {2}." },
                { "Dialog.Phone.5", "Link the call with {0} to the {1} {2}?" },
                { "Dialog.Phone.6", "Link the {0} selected calls to the {1} {2}?" },
                { "Progress.Phone.3", "Linking the call with {0} ({1} of {2})" },
                { "Common.Dialog.1", "The operation was cancelled." },
                { "Common.Dialog.2", "Cancelled" },
                { "Common.Dialog.9", "Save Failed" },
                { "Common.Dialog.10", "Duplicate Company" },
                { "Common.Dialog.11", "Duplicate Contact" },
                { "Common.Dialog.16", "Read Failed" },
                { "Common.Dialog.27", "Company Not Saved" },
                { "Common.Message.14", "Already Linked" },
                { "Common.Message.15", "Link Call" },
                { "Common.Message.AssociateFailed.Caption", "Associate Failed" },
                { "Form.Phone.LogPanel.frmUnknown.Title", "Call Populate" },
                { "Form.Phone.LogPanel.frmUnknown.m_lblInfo", "Please confirm the information below prior to populating a new contact with the new phone number:" },
                { "Form.Phone.LogPanel.frmUnknown.m_grpInfo", "Information" },
                { "Common.Label.ParentName", "Parent name:" },
                { "Common.Label.FirstName", "First name:" },
                { "Common.Label.LastName", "Last name:" },
                { "Common.Button.Ok", "&OK" },
                { "Common.Button.Cancel", "&Cancel" }
            };

        public static event LanguageChangedDlg OnLanguageChanged;

        public static string GetString(string key)
        {
            return s_strings[key];
        }
    }
}
