// The host's part for the tests: a new store, login user and main window, the module created as
// the client creates it, the Associate action raised, its announcements recorded, and each
// dialog that opens answered as a user would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Phone.Action.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Phone.Action;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so every test gets its own store, login user, main
/// window and recorded lists. The assembly-wide switch that turns off parallel tests keeps two
/// tests from sharing these process-wide globals at once.
/// </summary>
public abstract class HostTest : IDisposable
{
    /// <summary>
    /// These names go into AssociateEventArgs.ModuleName and pick which panel the action treats as
    /// its caller.
    /// </summary>
    public const string BusinessPanel = "Main.BusinessPanel.Modules.ctrlBusinessPanel";
    public const string LogPanel = "Phone.LogPanel.Modules.ctrlPhoneLineLog";
    public const string ListPanel = "Phone.ListPanel.Modules.ctrlPhoneLineList";

    /// <summary>
    /// Setting DialogResult on a form shown modally closes it with that result.
    /// </summary>
    protected static readonly Action<Form> Yes = f => f.DialogResult = DialogResult.Yes;
    protected static readonly Action<Form> No = f => f.DialogResult = DialogResult.No;
    protected static readonly Action<Form> Ok = f => f.DialogResult = DialogResult.OK;

    /// <summary>
    /// Form.OnActivated is protected, so it is fetched once by reflection for Answering to call.
    /// </summary>
    private static readonly MethodInfo s_onActivated =
        typeof(Form).GetMethod("OnActivated", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// The initializer runs before the constructor body and puts this new server into
    /// ServerProvider.Server, where the code under test finds it.
    /// </summary>
    protected readonly Server Store = ServerProvider.Server = new Server();
    /// <summary>
    /// Filled by OnItemUpdated, one entry per ItemUpdated event, in the order the events are
    /// raised.
    /// </summary>
    protected readonly List<ItemUpdatedEventArgs<NewPhoneEventArgs>> Announcements = new List<ItemUpdatedEventArgs<NewPhoneEventArgs>>();
    /// <summary>The titles of the dialogs shown, in order.</summary>
    protected readonly List<string> Dialogs = new List<string>();

    protected HostTest()
    {
        Global.LoginUserId = Guid.NewGuid();
        Global.FrmMain = new Form();
        // Single throws unless exactly one type in the module's assembly carries that
        // ModuleAttribute name; the instance made from it is not kept.
        Type module = typeof(frmUnknown).Assembly.GetTypes().Single(t => t.GetCustomAttributes(typeof(ModuleAttribute), false)
            .Any(a => ((ModuleAttribute)a).Name == "Phone.Action.Modules.PhoneAction"));
        Activator.CreateInstance(module);
        // Dispose removes this same handler, so a finished test's lists stop receiving events.
        ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ItemUpdated", OnItemUpdated);
    }

    public void Dispose()
    {
        ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.ItemUpdated", OnItemUpdated);
    }

    private System.EventArgs OnItemUpdated(string key, object sender, System.EventArgs e)
    {
        Announcements.Add((ItemUpdatedEventArgs<NewPhoneEventArgs>)e);
        return null;
    }

    protected IEntityItem AddContact(string firstName, string lastName, params string[] numbers)
    {
        Guid id = ContactDB.Insert(this, new ContactLong
            {
                Contact = new Contact { FirstName = firstName, LastName = lastName },
                PhoneNumbers = numbers.Select(PELDEBEX.Library.ClientLibrary.PhoneNumber.ParsePhoneNumber).ToArray()
            });
        return CommonDB.GetEntityItem(new EntityBase(EntityType.ContactEntity, id));
    }

    protected IEntityItem AddCompany(string name)
    {
        Guid id = CompanyDB.Insert(this, new CompanyLong { Company = new Company { CompanyName = name } });
        return CommonDB.GetEntityItem(new EntityBase(EntityType.CompanyEntity, id));
    }

    /// <summary>
    /// Stores a call of the login user's and returns it as the phone panels list it.
    /// </summary>
    protected NewPhoneEventArgs AddCall(string number, string name = null, bool isKnown = false,
                                        ItemDirection direction = ItemDirection.Incoming)
    {
        // For an incoming call the given number and name are the caller's and the other side is
        // 100; for an outgoing call the roles swap.
        Phone phone = direction == ItemDirection.Incoming
                          ? new Phone { Direction = direction, CallerNumber = number, CallerName = name, DialNumber = "100" }
                          : new Phone { Direction = direction, DialNumber = number, DialName = name, CallerNumber = "100" };
        Store.AddCall(phone);
        // The ItemNew record holds the known flag that IsKnown reads back later.
        Store.ItemNewDB.Update(new ItemNew(Global.LoginUserId, ItemType.Phone, phone.Id, direction, isKnown, false));
        // The args are made here rather than read back from the store; tests pass this same object
        // into Associate and compare announced items with it.
        return new NewPhoneEventArgs(phone, direction, isKnown, false, false, DateTime.Now);
    }

    protected bool IsKnown(NewPhoneEventArgs call)
    {
        // Single throws if the call has no ItemNew entry or more than one.
        return Store.ItemNewDB.Items.Single(i => i.ItemId == call.ItemId).IsKnown;
    }

    protected bool IsLinked(IEntityItem entity, NewPhoneEventArgs call)
    {
        return Store.ItemRelationDB.Contains(entity.EntityType, entity.Id, ItemType.Phone, call.ItemId, call.ItemDirection);
    }

    protected static TextBox Box(Form form, string name)
    {
        // Find with true searches nested controls too; Single demands exactly one match, and the
        // cast throws for a control that is not a TextBox.
        return (TextBox)form.Controls.Find(name, true).Single();
    }

    protected static void Click(Form form, string name)
    {
        ((Button)form.Controls.Find(name, true).Single()).PerformClick();
    }

    /// <summary>
    /// Raises the Associate action as the host does, answering its dialogs.
    /// </summary>
    protected void Associate(string moduleName, EntityType entityType, IEntityItem entity, IEntityItem parent,
                             NewPhoneEventArgs[] phones, params Action<Form>[] answers)
    {
        AssociateEventArgs args = new AssociateEventArgs
            {
                ModuleName = moduleName, EntityType = entityType, Entity = entity, Parent = parent, Phones = phones
            };
        Answering(() => Assert.Null(BaseClass.RaiseSupportedAction("Phone.Action.SupportedKeys.Associate", this, args)),
                  answers);
    }

    /// <summary>
    /// Runs the action while each dialog that opens is answered, on its own thread, by the next
    /// answer; one with no answer left is closed.
    /// </summary>
    protected void Answering(Action action, params Action<Form>[] answers)
    {
        // Timer ticks keep coming every 50 ms, so seen keeps each form from being answered twice.
        HashSet<Form> seen = new HashSet<Form>();
        int answered = 0;
        ExceptionDispatchInfo failure = null;
        // A Windows Forms timer ticks only while a message loop runs on this thread, such as the
        // one a modal dialog opened inside action pumps.
        using (Timer timer = new Timer { Interval = 50 })
        {
            timer.Tick += delegate
                {
                    Form[] forms;
                    // Enumerating OpenForms while a form opens or closes can throw; the tick is
                    // then skipped and the next one retries.
                    try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                    catch (InvalidOperationException) { return; }
                    // The progress window never takes an answer, and a form that is not yet
                    // visible is left for a later tick.
                    foreach (Form form in forms.Where(f => f.Name != "ProgressWindow" && f.Visible && seen.Add(f)))
                    {
                        Dialogs.Add(form.Text);
                        // With answers {Yes, Ok}, the first dialog gets Yes, the second Ok, and
                        // any third is simply closed.
                        Action<Form> answer = answered < answers.Length ? answers[answered++] : f => f.Close();
                        Form dialog = form;
                        // BeginInvoke queues the answer on the dialog's thread, to run once the
                        // dialog's own loop takes messages.
                        dialog.BeginInvoke(new Action(() =>
                            {
                                // Xvfb has no window manager to activate a shown window: do its part.
                                s_onActivated.Invoke(dialog, new object[] { System.EventArgs.Empty });
                                // An answer that throws closes its dialog so action can return;
                                // the error is kept and rethrown below with its original stack.
                                try { answer(dialog); }
                                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); dialog.Close(); }
                            }));
                    }
                };
            timer.Start();
            action();
        }
        if (failure != null) failure.Throw();
    }
}
