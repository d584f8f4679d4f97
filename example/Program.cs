// Does the client's part for the phone Associate action, on the stand-ins of stubs/: fills the
// store from its arguments, finds and creates the module as the client does, raises the action
// over a main window whose dialogs the user answers, then prints what the action did.
// Each argument is one record, its fields split by '|', an empty name meaning none:
//   contact|first name|last name|numbers split by ';'      company|name      case|name
//   call|in or out|number|caller or dialled name|known or unknown|selected or not
//   associate|calling panel's module name|target's entity type|target's name|parent's name
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Phone.Action.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Phone;
using PELDEBEX.ServerCluster.Property;

internal static class Program
{
    /// <summary>
    /// Read once at start; the cache classes used below reach the same store through
    /// ServerProvider.Server, so entities inserted through them show up in the lists that Print
    /// reads from this field.
    /// </summary>
    private static readonly Server s_store = ServerProvider.Server;
    /// <summary>
    /// Keyed by the name that CommonDB gives back for each remembered entity. Two records with the
    /// same name leave only the later one, so an associate record can reach only that one.
    /// </summary>
    private static readonly Dictionary<string, IEntityItem> s_entities = new Dictionary<string, IEntityItem>();
    /// <summary>
    /// Calls in argument order; Describe numbers them from 1 by their position in this list.
    /// </summary>
    private static readonly List<Phone> s_calls = new List<Phone>();
    /// <summary>
    /// AssociateEventArgs.Phones gets this same list, not a copy, so calls marked selected after
    /// the associate record still end up in the action's selection.
    /// </summary>
    private static readonly List<NewPhoneEventArgs> s_selected = new List<NewPhoneEventArgs>();
    /// <summary>
    /// Stays null when no associate record is given, and the action is then raised with null
    /// arguments.
    /// </summary>
    private static AssociateEventArgs s_associate;

    [STAThread]
    private static void Main(string[] args)
    {
        // Must be set before any record is read, because contacts, companies and call states are
        // stored under this user.
        Global.LoginUserId = Guid.NewGuid();
        // Records are read in order, so an associate record can only name entities from records
        // before it.
        foreach (string arg in args) Read(arg.Split('|'));

        // Single throws unless exactly one type in the PhoneAction assembly carries a
        // ModuleAttribute with this name.
        Type module = Assembly.Load("PhoneAction").GetTypes().Single(t => t.GetCustomAttributes(typeof(ModuleAttribute), false)
            .Any(a => ((ModuleAttribute)a).Name == "Phone.Action.Modules.PhoneAction"));
        // The instance is not kept; the action is raised below by its key through BaseClass, not
        // through this reference.
        Activator.CreateInstance(module);
        ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ItemUpdated", Announced);

        Form main = new Form { Text = "Phone calls", Width = 640, Height = 480 };
        Global.FrmMain = main;
        // The action runs once the main window is shown, so the message loop is running when its
        // dialogs appear. Print follows after the action returns, and Close ends Application.Run.
        main.Shown += delegate
            {
                BaseClass.RaiseSupportedAction("Phone.Action.SupportedKeys.Associate", main, s_associate);
                Print();
                main.Close();
            };
        Application.Run(main);
    }

    /// <summary>
    /// Fields are indexed without a length check, so a record with too few fields throws
    /// IndexOutOfRangeException. A record of any other kind is ignored.
    /// </summary>
    private static void Read(string[] fields)
    {
        switch (fields[0])
        {
            case "contact":
                // Empty entries are dropped, so "555 0101;;555 0202" gives two numbers.
                PhoneNumber[] numbers = fields[3].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(PELDEBEX.Library.ClientLibrary.PhoneNumber.ParsePhoneNumber).ToArray();
                // The first number becomes the default; a contact with no numbers has no default.
                if (numbers.Length != 0) numbers[0].IsDefault = true;
                Guid contactId = ContactDB.Insert(null, new ContactLong
                    {
                        Contact = new Contact { FirstName = fields[1], LastName = fields[2], OwnerId = Global.LoginUserId },
                        OwnerEntity = new EntityBase(EntityType.UserEntity, Global.LoginUserId),
                        PhoneNumbers = numbers
                    });
                Remember(new EntityBase(EntityType.ContactEntity, contactId));
                break;
            case "company":
                Guid companyId = CompanyDB.Insert(null, new CompanyLong
                    {
                        Company = new Company { CompanyName = fields[1], OwnerId = Global.LoginUserId },
                        OwnerEntity = new EntityBase(EntityType.UserEntity, Global.LoginUserId)
                    });
                Remember(new EntityBase(EntityType.CompanyEntity, companyId));
                break;
            case "case":
                Remember(new EntityBase(EntityType.CaseEntity, s_store.AddCase(fields[1])));
                break;
            case "call":
                // Anything other than exactly "in" counts as outgoing.
                ItemDirection direction = fields[1] == "in" ? ItemDirection.Incoming : ItemDirection.Outgoing;
                // Only the pair of fields for the call's direction is set; the other pair stays
                // null.
                Phone phone = direction == ItemDirection.Incoming
                                  ? new Phone { Direction = direction, CallerNumber = fields[2], CallerName = fields[3] }
                                  : new Phone { Direction = direction, DialNumber = fields[2], DialName = fields[3] };
                bool isKnown = fields[4] == "known";
                // AddCall gives the call its id, and the state row below and every lookup in
                // s_calls match on that id.
                s_store.AddCall(phone);
                s_store.ItemNewDB.Update(new ItemNew(Global.LoginUserId, ItemType.Phone, phone.Id, direction, isKnown, false));
                s_calls.Add(phone);
                // The selected call's args carry isRead false, no recording and the current time.
                if (fields[5] == "selected")
                    s_selected.Add(new NewPhoneEventArgs(phone, direction, isKnown, false, false, DateTime.Now));
                break;
            case "associate":
                // A later associate record replaces an earlier one. The entity type must be a
                // member name such as "ContactEntity", or Enum.Parse throws.
                s_associate = new AssociateEventArgs
                    {
                        ModuleName = fields[1],
                        EntityType = (EntityType)Enum.Parse(typeof(EntityType), fields[2]),
                        Entity = Find(fields[3]),
                        Parent = Find(fields[4]),
                        Phones = s_selected
                    };
                break;
        }
    }

    private static void Remember(EntityBase entity)
    {
        IEntityItem item = CommonDB.GetEntityItem(entity);
        s_entities[item.Name] = item;
    }

    private static IEntityItem Find(string name)
    {
        // An empty name gives null, and a name that no earlier record remembered throws
        // KeyNotFoundException.
        return name.Length == 0 ? null : s_entities[name];
    }

    /// <summary>
    /// Expects the updated items to be NewPhoneEventArgs and returns null as the event's result.
    /// </summary>
    private static System.EventArgs Announced(string key, object sender, System.EventArgs e)
    {
        foreach (NewPhoneEventArgs call in ((ItemUpdatedEventArgs<NewPhoneEventArgs>)e).Items)
            Console.WriteLine("announced {0}: {1}", Describe(call.Phone), call.Phone.Direction == ItemDirection.Incoming ? call.Phone.CallerName : call.Phone.DialName);
        return null;
    }

    private static string Describe(Phone call)
    {
        // Gives the call's position plus one. A call that is not in s_calls gets 0. For example,
        // the third call record, incoming from 5550101, gives "call 3 (from 5550101)".
        return string.Format("call {0} ({1} {2})", s_calls.FindIndex(c => c.Id == call.Id) + 1,
                             call.Direction == ItemDirection.Incoming ? "from" : "to",
                             call.Direction == ItemDirection.Incoming ? call.CallerNumber : call.DialNumber);
    }

    private static string Names(IEnumerable<EntityBase> entities)
    {
        // A null list prints as an empty string.
        return string.Join(", ", (entities ?? new EntityBase[0]).Select(e => CommonDB.GetEntityItem(e).Name));
    }

    private static void Print()
    {
        // Numbers are read back from PhoneNumberDB rather than from contact.PhoneNumbers, so
        // numbers the action stored for a contact are printed too.
        foreach (ContactLong contact in s_store.Contacts)
            Console.WriteLine("contact {0}: numbers {1}; business entities {2}", contact.Contact,
                              string.Join(", ", s_store.PhoneNumberDB.ReadAll(new EntityBase(EntityType.ContactEntity, contact.Contact.Id))
                                                    .Select(n => n + (n.IsDefault ? " (default)" : ""))),
                              Names(contact.BusinessEntities));
        foreach (CompanyLong company in s_store.Companies)
            Console.WriteLine("company {0}: business entities {1}", company.Company.CompanyName, Names(company.BusinessEntities));
        // Single throws unless the relation's right id is one of the calls read from the
        // arguments.
        foreach (ItemRelation relation in s_store.ItemRelationDB.Relations)
            Console.WriteLine("relation {0} - {1}", CommonDB.GetEntityItem(new EntityBase(relation.LeftType, relation.LeftId)).Name,
                              Describe(s_calls.Single(c => c.Id == relation.RightId)));
        // Shows each call's known state as it stands after the action. Single throws unless
        // exactly one state row exists for the call.
        foreach (Phone call in s_calls)
            Console.WriteLine("{0}: {1}", Describe(call), s_store.ItemNewDB.Items.Single(i => i.ItemId == call.Id).IsKnown ? "known" : "unknown");
    }
}
