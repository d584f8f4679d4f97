// Stand-in for the server behind the client (PELDEBEX.ServerCluster.*, Client.Access.*), which is
// not available: its entities and one in-memory store that the server proxy and the client cache
// both read and write.
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Phone;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Business;
using PhoneNumber = PELDEBEX.ServerCluster.Property.PhoneNumber;

namespace PELDEBEX.ServerCluster.Common
{
    public enum EntityType { ContactEntity, CompanyEntity, CaseEntity, UserEntity, Account, Company, AccountSub }

    public enum ItemType { Phone }

    public enum ItemDirection { Incoming, Outgoing }
}

namespace PELDEBEX.ServerCluster.Entity
{
    public class EntityBase
    {
        public EntityBase(EntityType entityType, Guid id)
        {
            EntityType = entityType;
            Id = id;
        }

        public EntityType EntityType { get; private set; }
        public Guid Id { get; private set; }
    }

    public class Company
    {
        public Guid Id { get; set; }
        public string CompanyName { get; set; }
        public Guid OwnerId { get; set; }
    }

    public class CompanyLong
    {
        public Company Company { get; set; }
        public EntityBase OwnerEntity { get; set; }
        public EntityBase[] BusinessEntities { get; set; }
    }

    public class Contact
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Guid OwnerId { get; set; }

        /// <summary>
        /// The display name: first and last name, either of which may be missing.
        /// </summary>
        public override string ToString()
        {
            return (FirstName + " " + LastName).Trim();
        }
    }

    public class ContactLong
    {
        public Contact Contact { get; set; }
        public EntityBase OwnerEntity { get; set; }
        public PhoneNumber[] PhoneNumbers { get; set; }
        public EntityBase[] BusinessEntities { get; set; }
    }

    /// <summary>
    /// Links an entity (left) to an item such as a call (right).
    /// </summary>
    public class ItemRelation
    {
        public ItemRelation(EntityType leftType, Guid leftId, ItemType rightType, Guid rightId, ItemDirection direction)
        {
            LeftType = leftType;
            LeftId = leftId;
            RightType = rightType;
            RightId = rightId;
            Direction = direction;
        }

        public EntityType LeftType { get; private set; }
        public Guid LeftId { get; private set; }
        public ItemType RightType { get; private set; }
        public Guid RightId { get; private set; }
        public ItemDirection Direction { get; private set; }
    }

    /// <summary>
    /// One user's known and read state of an item.
    /// </summary>
    public class ItemNew
    {
        public ItemNew(Guid userId, ItemType itemType, Guid itemId, ItemDirection direction, bool isKnown, bool isRead)
        {
            UserId = userId;
            ItemType = itemType;
            ItemId = itemId;
            Direction = direction;
            IsKnown = isKnown;
            IsRead = isRead;
        }

        public Guid UserId { get; private set; }
        public ItemType ItemType { get; private set; }
        public Guid ItemId { get; private set; }
        public ItemDirection Direction { get; private set; }
        public bool IsKnown { get; private set; }
        public bool IsRead { get; private set; }
    }
}

namespace PELDEBEX.ServerCluster.Phone
{
    public class Phone
    {
        public Phone()
        {
        }

        public Phone(PhoneUser phoneUser)
        {
            Id = phoneUser.Id;
            Direction = phoneUser.Direction;
            CallerNumber = phoneUser.CallerNumber;
            CallerName = phoneUser.CallerName;
            DialNumber = phoneUser.DialNumber;
            DialName = phoneUser.DialName;
        }

        public Guid Id { get; set; }
        public ItemDirection Direction { get; set; }
        public string CallerNumber { get; set; }
        public string CallerName { get; set; }
        public string DialNumber { get; set; }
        public string DialName { get; set; }
    }

    /// <summary>
    /// A call as one user sees it.
    /// </summary>
    public class PhoneUser : Phone
    {
        public ItemDirection ItemNewDirection { get; set; }
        public bool ItemNewIsKnown { get; set; }
        public bool ItemNewIsRead { get; set; }
        public DateTime ItemNewTimestamp { get; set; }
        public Guid RecordingId { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.Property
{
    public class PhoneNumber
    {
        public string AreaCode { get; set; }
        public string Number { get; set; }
        public bool IsDefault { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(AreaCode) ? Number : "(" + AreaCode + ") " + Number;
        }
    }
}

namespace PELDEBEX.ServerCluster.Client
{
    public interface IEntityItem
    {
        string Name { get; }
        EntityType EntityType { get; }
        EntityBase Entity { get; }
        Guid Id { get; }
    }

    /// <summary>
    /// An entity as the client lists it: its type, id and display name.
    /// </summary>
    public class EntityItem : IEntityItem
    {
        public EntityItem(EntityType entityType, Guid id, string name)
        {
            EntityType = entityType;
            Id = id;
            Name = name;
        }

        public string Name { get; private set; }
        public EntityType EntityType { get; private set; }
        public Guid Id { get; private set; }

        public EntityBase Entity
        {
            get { return new EntityBase(EntityType, Id); }
        }
    }
}

namespace PELDEBEX.Client.Access.Proxy
{
    public static class ServerProvider
    {
        /// <summary>
        /// The server the client talks to; the host sets it at start.
        /// </summary>
        public static Server Server = new Server();
    }

    /// <summary>
    /// The server's tables, held in memory.
    /// </summary>
    public class Server
    {
        public readonly List<ContactLong> Contacts = new List<ContactLong>();
        public readonly List<CompanyLong> Companies = new List<CompanyLong>();
        public readonly Dictionary<Guid, string> Cases = new Dictionary<Guid, string>();
        public readonly ItemRelationDB ItemRelationDB = new ItemRelationDB();
        public readonly ItemNewDB ItemNewDB = new ItemNewDB();
        public readonly PhoneNumberDB PhoneNumberDB = new PhoneNumberDB();
        public readonly PhoneDB PhoneDB;

        public Server()
        {
            PhoneDB = new PhoneDB(ItemNewDB);
        }

        /// <summary>
        /// Stores a call under a new id; who sees it, and whether it is known, is ItemNewDB's.
        /// </summary>
        public Guid AddCall(PELDEBEX.ServerCluster.Phone.Phone call)
        {
            call.Id = Guid.NewGuid();
            PhoneDB.Calls.Add(call);
            return call.Id;
        }

        public Guid AddCase(string name)
        {
            Guid id = Guid.NewGuid();
            Cases.Add(id, name);
            return id;
        }
    }

    public class PhoneDB
    {
        public readonly List<PELDEBEX.ServerCluster.Phone.Phone> Calls = new List<PELDEBEX.ServerCluster.Phone.Phone>();
        private readonly ItemNewDB m_itemNewDB;

        public PhoneDB(ItemNewDB itemNewDB)
        {
            m_itemNewDB = itemNewDB;
        }

        /// <summary>
        /// The user's calls still unknown whose other party's number (the caller on incoming calls,
        /// the dialled number on outgoing ones) has the same digits.
        /// </summary>
        public IList<PhoneUser> ReadAllUnknownByPhoneNumber(Guid userId, string phoneNumber)
        {
            string digits = PELDEBEX.Library.ClientLibrary.PhoneNumber.Digits(phoneNumber);
            return (from itemNew in m_itemNewDB.Items
                    where itemNew.UserId == userId && itemNew.ItemType == ItemType.Phone && !itemNew.IsKnown
                    join call in Calls on itemNew.ItemId equals call.Id
                    let number = call.Direction == ItemDirection.Incoming ? call.CallerNumber : call.DialNumber
                    where PELDEBEX.Library.ClientLibrary.PhoneNumber.Digits(number) == digits
                    select new PhoneUser
                               {
                                   Id = call.Id,
                                   Direction = call.Direction,
                                   CallerNumber = call.CallerNumber,
                                   CallerName = call.CallerName,
                                   DialNumber = call.DialNumber,
                                   DialName = call.DialName,
                                   ItemNewDirection = itemNew.Direction,
                                   ItemNewIsKnown = itemNew.IsKnown,
                                   ItemNewIsRead = itemNew.IsRead
                               }).ToList();
        }
    }

    public class ItemRelationDB
    {
        public readonly List<ItemRelation> Relations = new List<ItemRelation>();

        public bool Contains(EntityType leftType, Guid leftId, ItemType rightType, Guid rightId, ItemDirection direction)
        {
            return Relations.Exists(r => r.LeftType == leftType && r.LeftId == leftId && r.RightType == rightType &&
                                         r.RightId == rightId && r.Direction == direction);
        }

        public void Insert(ItemRelation itemRelation)
        {
            Relations.Add(itemRelation);
        }
    }

    public class ItemNewDB
    {
        public readonly List<ItemNew> Items = new List<ItemNew>();

        /// <summary>
        /// Stores a user's state of an item, in place of the one stored before.
        /// </summary>
        public void Update(ItemNew itemNew)
        {
            Items.RemoveAll(i => i.UserId == itemNew.UserId && i.ItemType == itemNew.ItemType && i.ItemId == itemNew.ItemId);
            Items.Add(itemNew);
        }
    }

    public class PhoneNumberDB
    {
        private readonly Dictionary<Tuple<EntityType, Guid>, List<PhoneNumber>> m_numbers =
            new Dictionary<Tuple<EntityType, Guid>, List<PhoneNumber>>();

        public IList<PhoneNumber> ReadAll(EntityBase entity)
        {
            List<PhoneNumber> numbers;
            return m_numbers.TryGetValue(Tuple.Create(entity.EntityType, entity.Id), out numbers)
                       ? new List<PhoneNumber>(numbers)
                       : new List<PhoneNumber>();
        }

        public void Insert(EntityBase entity, PhoneNumber phoneNumber)
        {
            Tuple<EntityType, Guid> key = Tuple.Create(entity.EntityType, entity.Id);
            List<PhoneNumber> numbers;
            if (!m_numbers.TryGetValue(key, out numbers)) m_numbers[key] = numbers = new List<PhoneNumber>();
            numbers.Add(phoneNumber);
        }
    }
}

namespace PELDEBEX.Client.Access.Cache.Shared
{
    /// <summary>
    /// The client's cache of companies, kept in the server's store.
    /// </summary>
    public static class CompanyDB
    {
        public static bool IsDuplicate(Guid id, string name)
        {
            return ServerProvider.Server.Companies.Exists(
                c => c.Company.Id != id && string.Equals(c.Company.CompanyName, name, StringComparison.OrdinalIgnoreCase));
        }

        public static Guid Insert(object sender, CompanyLong company)
        {
            company.Company.Id = Guid.NewGuid();
            ServerProvider.Server.Companies.Add(company);
            return company.Company.Id;
        }
    }

    /// <summary>
    /// The client's cache of contacts, kept in the server's store with their numbers.
    /// </summary>
    public static class ContactDB
    {
        public static bool IsDuplicate(Guid id, string displayName)
        {
            return ServerProvider.Server.Contacts.Exists(
                c => c.Contact.Id != id && string.Equals(c.Contact.ToString(), displayName, StringComparison.OrdinalIgnoreCase));
        }

        public static Guid Insert(object sender, ContactLong contact)
        {
            contact.Contact.Id = Guid.NewGuid();
            ServerProvider.Server.Contacts.Add(contact);
            if (contact.PhoneNumbers != null)
                foreach (PhoneNumber phoneNumber in contact.PhoneNumbers)
                    ServerProvider.Server.PhoneNumberDB.Insert(new EntityBase(EntityType.ContactEntity, contact.Contact.Id), phoneNumber);
            return contact.Contact.Id;
        }
    }

    public static class CommonDB
    {
        /// <summary>
        /// The stored entity, named as stored, or null when none is stored.
        /// </summary>
        public static IEntityItem GetEntityItem(EntityBase entity)
        {
            Server server = ServerProvider.Server;
            switch (entity.EntityType)
            {
                case EntityType.ContactEntity:
                    ContactLong contact = server.Contacts.Find(c => c.Contact.Id == entity.Id);
                    return contact == null ? null : new ContactItem(entity.Id, contact.Contact.ToString());
                case EntityType.CompanyEntity:
                    CompanyLong company = server.Companies.Find(c => c.Company.Id == entity.Id);
                    return company == null ? null : new CompanyItem(entity.Id, company.Company.CompanyName);
                case EntityType.CaseEntity:
                    string name;
                    return server.Cases.TryGetValue(entity.Id, out name) ? new EntityItem(entity.EntityType, entity.Id, name) : null;
                default:
                    return null;
            }
        }
    }
}
