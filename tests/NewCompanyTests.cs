/*
 * Drives the company path of the business panel's Associate. With no entity and a contact as
 * parent, a Call Populate dialog asks for a company name, and Link Call then confirms. Accepting
 * creates a company owned by the login user and tied to the parent. It also creates a contact
 * named from the caller, tied to both and linked to the call. A name already in use, in any letter
 * case, is refused with Duplicate Company, and nothing is stored.
 */
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using Xunit;

public class NewCompanyTests : HostTest
{
    private static void TypeCompany(Form form, string name)
    {
        Box(form, "m_txtParentName").Text = name;
        Click(form, "m_cmdOK");
    }

    [Fact]
    public void NewCompanyAndContactAreCreatedFromTheDialog()
    {
        IEntityItem ann = AddContact("Ann", "Lee");
        var call = AddCall("555 010 3000", "jo_smith");
        bool readOnly = true, focused = false;

        Associate(BusinessPanel, EntityType.CompanyEntity, null, ann, new[] { call }, f =>
            {
                // Read before typing: the name box must be editable and hold the focus when the
                // dialog opens.
                readOnly = Box(f, "m_txtParentName").ReadOnly;
                focused = f.ActiveControl == Box(f, "m_txtParentName");
                TypeCompany(f, "Globex");
            }, Yes);

        Assert.Equal(new[] { "Call Populate", "Link Call" }, Dialogs);
        Assert.False(readOnly);
        Assert.True(focused);
        CompanyLong globex = Store.Companies.Single();
        Assert.Equal("Globex", globex.Company.CompanyName);
        Assert.Equal(Global.LoginUserId, globex.Company.OwnerId);
        Assert.Equal(new[] { ann.Id }, globex.BusinessEntities.Select(e => e.Id));
        ContactLong jo = Store.Contacts.Single(c => c.Contact.ToString() == "Jo Smith");
        Assert.Equal(new[] { ann.Id, globex.Company.Id }, jo.BusinessEntities.Select(e => e.Id));
        Assert.True(IsLinked(new EntityItem(EntityType.ContactEntity, jo.Contact.Id, "Jo Smith"), call));
    }

    [Fact]
    public void CompanyWithAnExistingNameIsRefused()
    {
        AddCompany("Globex");
        var call = AddCall("555 010 3000", "jo_smith");

        // The name in lower case still collides with the stored one.
        Associate(BusinessPanel, EntityType.CompanyEntity, null, AddContact("Ann", "Lee"), new[] { call },
                  f => TypeCompany(f, "globex"), Ok);

        Assert.Equal(new[] { "Call Populate", "Duplicate Company" }, Dialogs);
        Assert.Single(Store.Companies);
        Assert.Single(Store.Contacts);
        Assert.Empty(Store.ItemRelationDB.Relations);
    }
}
