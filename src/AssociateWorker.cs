/*
 * Links one or more phone calls to contacts, companies or cases, creating contacts, companies and
 * phone numbers where needed, as an AsyncWorker that shows dialogs along the way. _Run walks the
 * calls in the given AssociateEventArgs and passes each to Associate. Associate picks its steps
 * from whether the call is known, the module name and the entity and parent it was given, and
 * combines PopulateContact, InsertPhoneNumber, ScanUnknownCalls and InsertCallLink. InsertCallLink
 * asks the user for confirmation once per run and keeps the answer in m_ifConfirmLink and
 * m_ifAssociate; after a refusal, later calls in the run are skipped. Every call it links is added
 * to m_updateList, which _Run raises as one ItemUpdated event and returns.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Phone;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Phone.Action.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.FormLibrary;
using PhoneNumber = PELDEBEX.ServerCluster.Property.PhoneNumber;

namespace PELDEBEX.Client.Phone.Action
{
    /// <summary>
    /// Takes an AssociateEventArgs and produces the list of calls that were linked. The fields hold
    /// per-run state that _Run resets at its start, so one run must end before the next begins on
    /// the same instance.
    /// </summary>
    public class AssociateWorker : AsyncWorker<AssociateEventArgs, IList<NewPhoneEventArgs>>
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the call arguments that InsertCallLink linked during the current run. _Run
        /// replaces it with a new list at each start and returns it at the end.
        /// </summary>
        private List<NewPhoneEventArgs> m_updateList = new List<NewPhoneEventArgs>();
        /// <summary>
        /// Used as the sender of the ItemUpdated event raised at the end of _Run.
        /// </summary>
        private object m_sender;
        /// <summary>
        /// Holds the arguments of the current run. InsertCallLink reads its Phones count to choose
        /// the form of the confirmation message.
        /// </summary>
        private AssociateEventArgs m_associateArgs;

        /// <summary>
        /// True until the first InsertCallLink of a run shows the confirmation. It then stays
        /// false, so the question is asked once per run and not once per call.
        /// </summary>
        private bool m_ifConfirmLink;
        /// <summary>
        /// Holds the user's answer to that confirmation. Once it is false, _Run skips Associate for
        /// the remaining calls and InsertCallLink inserts nothing.
        /// </summary>
        private bool m_ifAssociate;

        public AssociateWorker(object sender)
        {
            m_sender = sender;
        }

        /// <summary>
        /// A null argument yields an empty list and raises no event. Otherwise each call goes to
        /// Associate in order until the user refuses the confirmation or cancels.
        /// </summary>
        protected override IList<NewPhoneEventArgs> _Run(AssociateEventArgs param)
        {
            if (param == null)
                return new List<NewPhoneEventArgs>();

            m_associateArgs = param;

            // Both flags and the list are reset on each run so a worker reused after a refusal asks
            // again and returns only the calls of this run.
            m_ifConfirmLink = true;
            m_ifAssociate = true;
            m_updateList = new List<NewPhoneEventArgs>();

            // Example: with three calls and No answered at the first confirmation, m_ifAssociate
            // becomes false, the second and third calls are skipped, and the returned list is
            // empty.
            foreach (NewPhoneEventArgs args in m_associateArgs.Phones)
            {
                if (m_ifAssociate)
                    Associate(m_associateArgs.EntityType, m_associateArgs.Entity, m_associateArgs.Parent,
                              m_associateArgs.ModuleName, args);

                // IfCancel is checked after each call's work, so the call in progress finishes its
                // steps before the loop ends.
                if (IfCancel)
                    break;
            }

            // The event is raised only when at least one call was linked. It carries all linked
            // calls in one notification with the Associated update type.
            if (m_updateList.Count != 0)
            {
                ItemUpdatedEventArgs<NewPhoneEventArgs> itemUpdateArgs = new
                    ItemUpdatedEventArgs<NewPhoneEventArgs>(m_updateList, ItemUpdatedType.Associated);
                ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Default.EventKeys.ItemUpdated", m_sender,
                                                                       itemUpdateArgs);
            }
            return m_updateList;
        }

        /// <summary>
        /// Runs the steps for one call. A step that returns false ends the work for this call only,
        /// and _Run moves on to the next call. An unknown call from a module name not matched below
        /// is left untouched.
        /// </summary>
        private void Associate(EntityType entityType, IEntityItem entity, IEntityItem parent, string moduleName,
                               NewPhoneEventArgs args)
        {
            if (args.IsKnown == false) // For calls with unknown entity
            {
                //if calls are received from "CRM Contacts Panel", "Companies Panel" or "Phone Line Logs"
                if (moduleName == "Main.BusinessPanel.Modules.ctrlBusinessPanel" ||
                    (moduleName == "Phone.LogPanel.Modules.ctrlPhoneLineLog"))
                {
                    // No contact is given but a parent is. PopulateContact opens the dialog with
                    // the parent shown read-only, creates the contact under it and links this
                    // call.
                    if (entityType == EntityType.ContactEntity && entity == null && parent != null)
                    {
                        ContactItem contactItem;
                        string phoneNumber;
                        if (!PopulateContact(parent, false, args, out contactItem, out phoneNumber)) return;
                        // phoneNumber is null only when neither the call nor the dialog supplied a
                        // number, and then there is nothing to search for.
                        if (phoneNumber != null)
                        {
                            // Links the other unknown calls from the same number to the new
                            // contact.
                            if (!ScanUnknownCalls(contactItem, phoneNumber)) return;
                        }
                    }
                    else if (entityType == EntityType.ContactEntity && entity != null)
                    {
                        if (!InsertCallLink(entity, parent, args, true)) return;
                        string phoneNumber;
                        if (!InsertPhoneNumber(entity, args, out phoneNumber)) return;
                        IEntityItem entityItem = CommonDB.GetEntityItem(entity.Entity);
                        if (!ScanUnknownCalls(entityItem, phoneNumber)) return;
                    }
                    else if (entityType == EntityType.CompanyEntity && entity == null && parent != null)
                    {
                        ContactItem contactItem;
                        string phoneNumber;
                        if (!PopulateContact(parent, true, args, out contactItem, out phoneNumber)) return;
                        if (phoneNumber != null)
                        {
                            if (!ScanUnknownCalls(contactItem, phoneNumber)) return;
                        }
                    }
                    else if (entityType == EntityType.CompanyEntity && entity != null)
                    {
                        ContactItem contactItem;
                        string phoneNumber;
                        if (!PopulateContact(entity, false, args, out contactItem, out phoneNumber)) return;
                        if (phoneNumber != null)
                        {
                            if (!ScanUnknownCalls(contactItem, phoneNumber)) return;
                        }
                    }
                    else if (entityType == EntityType.CaseEntity && entity != null)
                    {
                        if (!InsertCallLink(entity, parent, args, true)) return;
                    }
                }
                //if calls are received from "Phone Line Listing"
                else if (moduleName == "Phone.ListPanel.Modules.ctrlPhoneLineList")
                {
                    // From the line list, every unknown call takes the link, number and scan steps
                    // whatever entityType is.
                    if (!InsertCallLink(entity, parent, args, true)) return;
                    string phoneNumber;
                    if (!InsertPhoneNumber(entity, args, out phoneNumber)) return;
                    if (phoneNumber != null)
                    {
                        IEntityItem entityItem = CommonDB.GetEntityItem(entity.Entity);
                        if (!ScanUnknownCalls(entityItem, phoneNumber)) return;
                    }
                }
            }
            else // For calls with known entity
            {
                // A known call only gets a link, and only when an entity is given.
                if (args.IsKnown)
                {
                    if (entity != null)
                    {
                        // ifConfirm is true here, so an already existing link ends with a warning
                        // instead of a second insert.
                        if (!InsertCallLink(entity, parent, args, true)) return;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the user to confirm or edit a contact, and optionally a company, for an unknown
        /// call, then inserts them and links the call. Returns false on cancel, a duplicate, a
        /// failed insert or a link that is refused or fails, and nothing is linked in those cases.
        /// </summary>
        private bool PopulateContact(IEntityItem entity, bool ifCompany, NewPhoneEventArgs args,
                                     out ContactItem contactItem, out string phoneNumber)
        {
            contactItem = null;

            // The caller number is used for incoming calls and the dialled number otherwise. It
            // also stays as the output when the dialog returns no number.
            phoneNumber = args.ItemDirection == ItemDirection.Incoming
                              ? args.Phone.CallerNumber
                              : args.Phone.DialNumber;

            string firstName;
            string lastName;
            string companyName;
            ParseContactName(args, out firstName, out lastName, out companyName);

            string parentName;
            EntityType parentType;
            bool isParentReadOnly;
            if (ifCompany)
            {
                // ParseContactName never sets companyName, so in company mode the parent field
                // starts empty for the user to fill.
                parentName = companyName;
                parentType = EntityType.CompanyEntity;
                isParentReadOnly = false;
            }
            else
            {
                // Outside company mode, the given entity is shown as the parent and cannot be
                // changed.
                parentName = entity.Name;
                parentType = entity.EntityType;
                isParentReadOnly = true;
            }

            using (frmUnknown frmU = new frmUnknown(phoneNumber, firstName, lastName, parentName, parentType, isParentReadOnly))
            {
                // Any result other than OK, including closing the dialog, ends with nothing
                // created.
                if (frmU.ShowDialog() != DialogResult.OK) return false;

                CompanyItem parentItem = null;
                // ****************************************************************
                // to create new Company
                if (ifCompany && frmU.ParentName != null)
                {
                    CompanyLong company = new CompanyLong
                                              {
                                                  Company = new Company
                                                                {
                                                                    CompanyName = frmU.ParentName,
                                                                    OwnerId = Global.Global.LoginUserId
                                                                },
                                                  OwnerEntity = new EntityBase(EntityType.UserEntity, Global.Global.LoginUserId)
                                              };
                    // A user entity is never added as a business entity; any other given entity is
                    // added.
                    if (entity.EntityType != EntityType.UserEntity)
                        company.BusinessEntities = new EntityBase[] { entity.Entity };

                    try
                    {
                        // The duplicate check runs before the insert. An existing company name
                        // stops the contact creation as well, after a warning.
                        if (CompanyDB.IsDuplicate(company.Company.Id, company.Company.CompanyName))
                        {
                            string message = string.Format(LanguageService.GetString("Dialog.Phone.1"), company.Company.CompanyName);
                            string caption = LanguageService.GetString("Common.Dialog.10");
                            PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        // The id returned by the insert is stored on the company and then used to
                        // load it as parentItem.
                        company.Company.Id = CompanyDB.Insert(this, company);
                    }
                    catch (Exception e)
                    {
                        m_logger.Error("Failed to insert company record into cache!", e);
                        string caption = LanguageService.GetString("Common.Dialog.27");
                        PELDEBEXMessageBox.Show(e.Message, caption);
                        return false;
                    }

                    parentItem = (CompanyItem)CommonDB.GetEntityItem(new EntityBase(EntityType.CompanyEntity, company.Company.Id));
                }
                // ****************************************************************
                // to create new Contact
                ContactLong contact = new ContactLong
                                          {
                                              Contact = new Contact
                                                            {
                                                                FirstName = frmU.FirstName,
                                                                LastName = frmU.LastName,
                                                                OwnerId = Global.Global.LoginUserId
                                                            },
                                              OwnerEntity = new EntityBase(EntityType.UserEntity, Global.Global.LoginUserId)
                                          };
                // add phone number
                if (frmU.PhoneNumber != null)
                {
                    contact.PhoneNumbers = new PhoneNumber[1];
                    contact.PhoneNumbers[0] = PELDEBEX.Library.ClientLibrary.PhoneNumber.ParsePhoneNumber(frmU.PhoneNumber);
                    contact.PhoneNumbers[0].IsDefault = true;
                    // phoneNumber is rebuilt from the parsed parts with no separator, and this
                    // form is what ScanUnknownCalls later searches for. For example, AreaCode
                    // "555" and Number "1234" give "5551234".
                    phoneNumber = string.Format("{0}{1}", contact.PhoneNumbers[0].AreaCode, contact.PhoneNumbers[0].Number);
                }
                // add businessentity
                if (ifCompany && frmU.ParentName != null && parentItem != null)
                {
                    if (entity.EntityType != EntityType.UserEntity)
                        contact.BusinessEntities = new EntityBase[2] { entity.Entity, parentItem.Entity };
                    else
                        contact.BusinessEntities = new EntityBase[1] { parentItem.Entity };
                }
                else
                {
                    if (entity.EntityType != EntityType.UserEntity)
                        contact.BusinessEntities = new EntityBase[1] {entity.Entity};
                }

                try
                {
                    // The duplicate test compares the contact's string form. A duplicate shows a
                    // warning and returns false before any contact insert.
                    if (ContactDB.IsDuplicate(contact.Contact.Id, contact.Contact.ToString()))
                    {
                        string message = string.Format(LanguageService.GetString("Dialog.Phone.2"), contact.Contact);
                        string caption = LanguageService.GetString("Common.Dialog.11");
                        PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    // The id returned by the insert is used below to load the stored contact as
                    // contactItem.
                    contact.Contact.Id = ContactDB.Insert(this, contact);
                }
                catch (Exception e)
                {
                    m_logger.Error("Failed to insert contact record into database!", e);
                    string caption = LanguageService.GetString("Common.Dialog.11");
                    PELDEBEXMessageBox.Show(e.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                contactItem = (ContactItem)CommonDB.GetEntityItem(new EntityBase(EntityType.ContactEntity, contact.Contact.Id));

                // ifConfirm is false because the contact is new, so the duplicate-link check is
                // skipped. The run's single confirmation can still be asked here, and a refusal
                // leaves the call unlinked and returns false.
                if (!InsertCallLink(contactItem, null, args, false)) return false;

                return true;
            }
        }

        /// <summary>
        /// Reads the caller name for incoming calls and the dialled name otherwise, and splits it
        /// into first and last name. companyName always stays null. Separators are checked in this
        /// order: comma (Last, First), then dot, underscore and space (First Last). Only the first
        /// two parts after Format.filterEmptyString are used, each passed through
        /// Format.capFirstLetter. An empty or null name leaves all outputs null.
        /// </summary>
        private static void ParseContactName(NewPhoneEventArgs args, out string firstName, out string lastName,
                                             out string companyName)
        {
            firstName = null;
            lastName = null;
            companyName = null;

            string name = args.ItemDirection == ItemDirection.Incoming ? args.Phone.CallerName : args.Phone.DialName;
            if (!string.IsNullOrEmpty(name))
            {
                string[] username;
                // Everything from the first '@' is dropped before splitting, so "john.smith@host"
                // is handled as "john.smith".
                if (name.IndexOf('@') != -1) name = name.Substring(0, name.IndexOf('@')).Trim();
                if (name.IndexOf(',') != -1)
                {
                    username = Format.filterEmptyString(name.Split(new[] { ',', ' ' }));
                    if (username.Length > 1)
                    {
                        // Example: "smith, john" splits into "smith" and "john", giving the last
                        // name from "smith" and the first name from "john".
                        lastName = Format.capFirstLetter(username[0]);
                        firstName = Format.capFirstLetter(username[1]);
                    }
                    else if (username.Length == 1)
                    {
                        // With a single part, its position decides which name it fills: ", john"
                        // puts it after the comma and so fills the first name, while "smith,"
                        // fills the last name.
                        if (name.IndexOf(username[0], StringComparison.Ordinal) >= name.IndexOf(','))
                            firstName = Format.capFirstLetter(username[0]);
                        else
                            lastName = Format.capFirstLetter(username[0]);
                    }
                }
                else if (name.IndexOf('.') != -1)
                {
                    username = Format.filterEmptyString(name.Split(new[] { '.', ' ' }));
                    if (username.Length > 1)
                    {
                        firstName = Format.capFirstLetter(username[0]);
                        lastName = Format.capFirstLetter(username[1]);
                    }
                    else if (username.Length == 1)
                    {
                        // The same position rule applies with the roles swapped: ".smith" fills
                        // the last name and "john." fills the first name.
                        if (name.IndexOf(username[0], StringComparison.Ordinal) >= name.IndexOf('.'))
                            lastName = Format.capFirstLetter(username[0]);
                        else
                            firstName = Format.capFirstLetter(username[0]);
                    }
                }
                else if (name.IndexOf('_') != -1)
                {
                    username = Format.filterEmptyString(name.Split(new[] { '_', ' ' }));
                    if (username.Length > 1)
                    {
                        firstName = Format.capFirstLetter(username[0]);
                        lastName = Format.capFirstLetter(username[1]);
                    }
                    else if (username.Length == 1)
                    {
                        // The underscore and space branches follow the dot rule: a part after the
                        // separator fills the last name, and a part before it fills the first
                        // name.
                        if (name.IndexOf(username[0], StringComparison.Ordinal) >= name.IndexOf('_'))
                            lastName = Format.capFirstLetter(username[0]);
                        else
                            firstName = Format.capFirstLetter(username[0]);
                    }
                }
                else if (name.IndexOf(' ') != -1)
                {
                    username = Format.filterEmptyString(name.Split(new[] { ' ' }));
                    if (username.Length > 1)
                    {
                        firstName = Format.capFirstLetter(username[0]);
                        lastName = Format.capFirstLetter(username[1]);
                    }
                    else if (username.Length == 1)
                    {
                        if (name.IndexOf(username[0], StringComparison.Ordinal) >= name.IndexOf(' '))
                            lastName = Format.capFirstLetter(username[0]);
                        else
                            firstName = Format.capFirstLetter(username[0]);
                    }
                }
                else
                    firstName = Format.capFirstLetter(name);
            }
        }

        /// <summary>
        /// Searches the logged-in user's unknown calls with this number and links each to
        /// entityItem with ifConfirm false, so no duplicate-link check is made. Only a failed
        /// search returns false. A cancel or a failed link shows a message and returns true,
        /// leaving earlier links in place.
        /// </summary>
        private bool ScanUnknownCalls(IEntityItem entityItem, string phoneNumber)
        {
            IList<PhoneUser> phoneUserItems;
            try
            {
                phoneUserItems = ServerProvider.Server.PhoneDB.ReadAllUnknownByPhoneNumber(Global.Global.LoginUserId, phoneNumber);
            }
            catch (Exception e)
            {
                m_logger.Error("Failed to search unknown emails!", e);
                PELDEBEXMessageBox.Show(e.Message, "Search Failed",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Progress starts at 0 of the found count before any call is handled.
            OnWorkerProgress(0, phoneUserItems.Count, null);
            for (int i = 0; i < phoneUserItems.Count; i++)
            {
                NewPhoneEventArgs args =
                    new NewPhoneEventArgs(new PELDEBEX.ServerCluster.Phone.Phone(phoneUserItems[i]),
                                      phoneUserItems[i].ItemNewDirection, phoneUserItems[i].ItemNewIsKnown,
                                      phoneUserItems[i].ItemNewIsRead, phoneUserItems[i].RecordingId != Guid.Empty,
                                      phoneUserItems[i].ItemNewTimestamp);
                // The entity's name is written into the new argument object before linking, so the
                // copy that InsertCallLink adds to m_updateList carries it.
                if (args.Phone.Direction == ItemDirection.Incoming) args.Phone.CallerName = entityItem.Name;
                else args.Phone.DialName = entityItem.Name;
                // Cancel is checked before each link, so calls handled before the cancel stay
                // linked.
                if (IfCancel)
                {
                    string message = LanguageService.GetString("Common.Dialog.1");
                    string caption = LanguageService.GetString("Common.Dialog.2");
                    PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return true;
                }
                string callNumber = args.Phone.Direction == ItemDirection.Incoming
                                        ? args.Phone.CallerNumber
                                        : args.Phone.DialNumber;
                // The message counts from 1 while the progress value counts from 0. For the third
                // of five calls, the message shows 3 of 5 and the value sent is 2.
                string progressMessage = string.Format(LanguageService.GetString("Progress.Phone.3"), callNumber, i + 1, phoneUserItems.Count);
                OnWorkerProgress(i, phoneUserItems.Count, progressMessage);

                // A refused or failed link ends the scan but still returns true to Associate.
                if (!InsertCallLink(entityItem, null, args, false))
                {
                    PELDEBEXMessageBox.Show(LanguageService.GetString("Dialog.Phone.3"));
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Links the call to entity, and also to parent when parent is a case. With ifConfirm true,
        /// a call whose relations all exist already gets a warning and false. Otherwise the missing
        /// relations are inserted, an unknown call is marked known, and args is added to
        /// m_updateList. Returns true only in that last case.
        /// </summary>
        private bool InsertCallLink(IEntityItem entity, IEntityItem parent, NewPhoneEventArgs args, bool ifConfirm)
        {
            string message;
            if (m_ifConfirmLink)
            {
                // Cleared before the dialog whatever the answer, so later calls in the run are
                // never asked again.
                m_ifConfirmLink = false;
                string phoneNumber = args.Phone.Direction == ItemDirection.Incoming
                                             ? args.Phone.CallerNumber
                                             : args.Phone.DialNumber;
                string caption = LanguageService.GetString("Common.Message.15");
                // With several calls, the message is formatted with the call count instead of this
                // call's number.
                if (m_associateArgs.Phones.Count > 1)
                    message = string.Format(LanguageService.GetString("Dialog.Phone.6"), m_associateArgs.Phones.Count,
                        Library.ClientLibrary.Entity.GetCurrentEntityName(entity.EntityType, true, false), entity.Name);
                else
                    message = string.Format(LanguageService.GetString("Dialog.Phone.5"), phoneNumber,
                        Library.ClientLibrary.Entity.GetCurrentEntityName(entity.EntityType, true, false), entity.Name);
                DialogResult result = PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes)
                {
                    m_ifAssociate = false;
                    return false;
                }
                m_ifAssociate = true;
            }

            // insert relationship
            ItemRelation[] itemRelations;
            // A case parent gets its own relation to the call, so both the case and the entity are
            // linked. Any other parent is not used.
            if (parent != null && parent.EntityType == EntityType.CaseEntity)
            {
                itemRelations = new ItemRelation[]
		                        {
		                            new ItemRelation(parent.EntityType, parent.Id, ItemType.Phone, args.Phone.Id, args.ItemDirection),
		                            new ItemRelation(entity.EntityType, entity.Id, ItemType.Phone, args.Phone.Id, args.ItemDirection)
		                        };
            }
            else
            {
                itemRelations = new ItemRelation[]
		                        {
		                            new ItemRelation(entity.EntityType, entity.Id, ItemType.Phone, args.Phone.Id, args.ItemDirection),
		                        };
            }

            if (ifConfirm)
            {
                // isContained becomes false at the first missing relation. So the warning fires
                // only when every relation already exists, and a partly linked call carries on.
                bool isContained = true;
                try
                {
                   foreach (ItemRelation itemRelation in itemRelations)
                    {
                        if (!ServerProvider.Server.ItemRelationDB.Contains(itemRelation.LeftType, itemRelation.LeftId,
                                                    itemRelation.RightType, itemRelation.RightId, itemRelation.Direction))
                        {
                            isContained = false; break;
                        }
                    }
                }
                catch (Exception e)
                {
                    m_logger.Error("Failed to check item relation from database!", e);
                    string caption = LanguageService.GetString("Common.Dialog.16");
                    PELDEBEXMessageBox.Show(e.Message, caption);
                    return false;
                }
                
                if (isContained)
                {
                    string phoneNumber = args.Phone.Direction == ItemDirection.Incoming
                                             ? args.Phone.CallerNumber
                                             : args.Phone.DialNumber;
                    message = string.Format(LanguageService.GetString("Dialog.Phone.4"), phoneNumber,
                        Library.ClientLibrary.Entity.GetCurrentEntityName(entity.EntityType, true, false), entity.Name);
                    string caption = LanguageService.GetString("Common.Message.14");
                    PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            // Nothing is inserted while m_ifAssociate is false, and false is returned.
            if (m_ifAssociate)
            {
                try
                {
                    foreach (ItemRelation itemRelation in itemRelations)
                    {
                        // Each relation is checked again and only missing ones are inserted, so a
                        // partly existing link is completed without duplicates.
                        if (!ServerProvider.Server.ItemRelationDB.Contains(itemRelation.LeftType, itemRelation.LeftId,
                                                    itemRelation.RightType, itemRelation.RightId, itemRelation.Direction))
                        ServerProvider.Server.ItemRelationDB.Insert(itemRelation);
                    }
                }
                catch (Exception e)
                {
                    m_logger.Error("Failed to insert call link!", e);
                    string caption = LanguageService.GetString("Common.Dialog.9");
                    PELDEBEXMessageBox.Show(e.Message, caption);
                    return false;
                }

                if (!args.IsKnown)
                {
                    // The new-item record for the logged-in user is rewritten as known, keeping
                    // the call's read state. The in-memory flag is also set, so the listed args
                    // shows the call as known.
                    ItemNew itemNew = new ItemNew(Global.Global.LoginUserId, ItemType.Phone, args.ItemId,
                                                  args.ItemDirection, true, args.IsRead);
                    args.IsKnown = true;
                    ServerProvider.Server.ItemNewDB.Update(itemNew);
                }

                m_updateList.Add(args);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the call's raw number to entity's stored numbers unless an equal one exists,
        /// comparing the parsed forms through ToString. Returns true when the number already exists
        /// or is added, and false after a read or insert failure. phoneNumber always returns the
        /// raw call number, not the parsed form.
        /// </summary>
        private bool InsertPhoneNumber(IEntityItem entity, NewPhoneEventArgs args, out string phoneNumber)
        {
            phoneNumber = args.ItemDirection == ItemDirection.Incoming
                              ? args.Phone.CallerNumber
                              : args.Phone.DialNumber;

            IList<PhoneNumber> phoneNumbers;
            try
            {
                phoneNumbers = ServerProvider.Server.PhoneNumberDB.ReadAll(entity.Entity);
            }
            catch (Exception e)
            {
                m_logger.Error("Failed to retrieve phone number from database!", e);
                string caption = LanguageService.GetString("Common.Dialog.16");
                PELDEBEXMessageBox.Show(e.Message, caption);
                return false;
            }

            PhoneNumber newPhoneNumber = PELDEBEX.Library.ClientLibrary.PhoneNumber.ParsePhoneNumber(phoneNumber);
            if (phoneNumbers != null)
                for (int i = 0; i < phoneNumbers.Count; i++)
                    if (phoneNumbers[i].ToString() == newPhoneNumber.ToString())
                        return true;
            // The number becomes the default only when the entity had none. For example, a null or
            // empty list makes it default, and one different stored number leaves it non-default.
            newPhoneNumber.IsDefault = phoneNumbers == null || phoneNumbers.Count == 0;

            try
            {
                ServerProvider.Server.PhoneNumberDB.Insert(entity.Entity, newPhoneNumber);
            }
            catch (Exception e)
            {
                m_logger.Error("Failed to insert phone number into databse!", e);
                string caption = LanguageService.GetString("Common.Dialog.9");
                PELDEBEXMessageBox.Show(e.Message, caption);
                return false;
            }

            return true;
        }
    }
}
