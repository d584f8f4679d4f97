/*
 * Registers a framework module that handles the Associate action key by running an AssociateWorker
 * with the AssociateEventArgs it receives. The handler starts the worker with the main form and
 * logs and shows any exception it throws.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Client.Framework.Phone.Action.EventArgs;
using PELDEBEX.Client.Global;

namespace PELDEBEX.Client.Phone.Action
{
    [ModuleAttribute("Phone.Action.Modules.PhoneAction")]
    public sealed class PhoneAction : BaseClass
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PhoneAction()
        {
            // Handlers are registered at construction, so the action is available as soon as the
            // module exists.
            RegisterHandlers();
        }

        public override void RegisterHandlers()
        {
            //register the central event handler
            base.RegisterHandlers();
            // Binds the action key to OnAssociate, whose cast requires callers to pass
            // AssociateEventArgs.
            AddSupportedAction("Phone.Action.SupportedKeys.Associate", OnAssociate);
        }

        private EventArgs OnAssociate(string key, object sender, EventArgs e)
        {
            AssociateEventArgs args = (AssociateEventArgs)e;
            return Associate(sender, args);
        }


        /// <summary>
        /// Always returns null. Linked calls reach listeners only through the ItemUpdated event
        /// that the worker raises.
        /// </summary>
        private NewPhoneEventArgs Associate(object sender, AssociateEventArgs args)
        {
            // args.Entity as Association Entity
            try
            {
                AssociateWorker worker = new AssociateWorker(sender);
                worker.Run(args, true, true, Global.Global.FrmMain);
            }
            catch (Exception e)
            {
                m_logger.Error("Failed to associate!", e);
                string caption = LanguageService.GetString("Common.Message.AssociateFailed.Caption");
                PELDEBEXMessageBox.Show(e.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return null;
        }
    }
}
