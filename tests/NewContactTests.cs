/*
 * Covers the contact path of the business panel's Associate. With no entity and a parent given,
 * Call Populate offers first and last names split from the caller's name, plus the call's number.
 * OK creates a contact owned by the login user under that parent. The new contact gets the number
 * as its default and is linked to every call from that number, with one announcement for them all.
 * Cancel, closing the dialog or an existing contact name stores nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.Client.Global;
using Xunit;

public class NewContactTests : HostTest
{
    [Fact]
    public void NewContactIsCreatedUnderTheParentAndItsCallsLinked()
    {
        IEntityItem acme = AddCompany("Acme");
        // The caller name is in last, first order; earlier shares the number in another format and
        // has no name.
        var call = AddCall("(555) 010-3000", "smith, jo");
        var earlier = AddCall("555 010 3000");
        string parentName = null;
        bool parentReadOnly = false;

        Associate(BusinessPanel, EntityType.ContactEntity, null, acme, new[] { call }, f =>
            {
                parentName = Box(f, "m_txtParentName").Text;
                parentReadOnly = Box(f, "m_txtParentName").ReadOnly;
                Click(f, "m_cmdOK");
            }, Yes);

        Assert.Equal(new[] { "Call Populate", "Link Call" }, Dialogs);
        Assert.Equal("Acme", parentName);
        // A company parent is shown by name but cannot be edited here.
        Assert.True(parentReadOnly);
        ContactLong jo = Store.Contacts.Single();
        Assert.Equal("Jo Smith", jo.Contact.ToString());
        Assert.Equal(Global.LoginUserId, jo.Contact.OwnerId);
        Assert.Equal(acme.Id, jo.BusinessEntities.Single().Id);
        var number = Store.PhoneNumberDB.ReadAll(new EntityBase(EntityType.ContactEntity, jo.Contact.Id)).Single();
        Assert.Equal("(555) 0103000", number.ToString());
        Assert.True(number.IsDefault);
        IEntityItem joItem = new EntityItem(EntityType.ContactEntity, jo.Contact.Id, "Jo Smith");
        Assert.True(IsLinked(joItem, call) && IsLinked(joItem, earlier));
        Assert.True(IsKnown(call) && IsKnown(earlier));
        // Both calls come in one announcement.
        Assert.Equal(2, Announcements.Single().Items.Count);
    }

    /// <summary>
    /// The rows cover comma order reversed, the part before @ split at its dot, an underscore
    /// split, and a lone word that becomes only the first name.
    /// </summary>
    [Theory]
    [InlineData("smith, jo", "Jo", "Smith")]
    [InlineData("jo.smith@host", "Jo", "Smith")]
    [InlineData("jo_smith", "Jo", "Smith")]
    [InlineData("jo", "Jo", "")]
    public void DialogOpensWithTheCallersNameAndCancelStoresNothing(string callerName, string firstName, string lastName)
    {
        string[] shown = null;

        Associate(BusinessPanel, EntityType.ContactEntity, null, AddCompany("Acme"),
                  new[] { AddCall("555 010 3000", callerName) }, f =>
            {
                shown = new[] { "m_txtFirstName", "m_txtLastName", "m_txtPhoneNumber" }.Select(n => Box(f, n).Text).ToArray();
                Click(f, "m_cmdCancel");
            });

        // The number box shows the number as the call gave it, not reformatted.
        Assert.Equal(new[] { firstName, lastName, "555 010 3000" }, shown);
        Assert.Equal(new[] { "Call Populate" }, Dialogs);
        Assert.Empty(Store.Contacts);
        Assert.Empty(Store.ItemRelationDB.Relations);
    }

    [Fact]
    public void DialogNeedsAFirstOrLastNameAndGivesThemTrimmed()
    {
        // An AccountSub parent leaves the parent box hidden.
        IEntityItem branch = new EntityItem(EntityType.AccountSub, Guid.NewGuid(), "Branch");
        var okEnabled = new List<bool>();
        bool parentShown = true;

        Associate(BusinessPanel, EntityType.ContactEntity, null, branch, new[] { AddCall("555 010 3000") }, f =>
            {
                Control ok = f.Controls.Find("m_cmdOK", true).Single();
                TextBox first = Box(f, "m_txtFirstName"), last = Box(f, "m_txtLastName");
                parentShown = Box(f, "m_txtParentName").Visible;
                okEnabled.Add(ok.Enabled);
                // Whitespace alone in both boxes keeps OK disabled, as the second recorded value
                // shows.
                first.Text = "  ";
                last.Text = " ";
                okEnabled.Add(ok.Enabled);
                // A padded first name is enough to enable OK, and so is a padded last name with
                // the first name cleared.
                first.Text = " Jo ";
                okEnabled.Add(ok.Enabled);
                first.Text = "";
                last.Text = " Lee ";
                okEnabled.Add(ok.Enabled);
                Click(f, "m_cmdOK");
            }, Yes);

        Assert.False(parentShown);
        Assert.Equal(new[] { false, false, true, true }, okEnabled);
        Contact lee = Store.Contacts.Single().Contact;
        // The cleared first name is stored as null, and the last name is stored trimmed.
        Assert.Null(lee.FirstName);
        Assert.Equal("Lee", lee.LastName);
    }

    [Fact]
    public void ClosingTheDialogStoresNothing()
    {
        Associate(BusinessPanel, EntityType.ContactEntity, null, AddCompany("Acme"),
                  new[] { AddCall("555 010 3000", "jo smith") }, f => f.Close());

        Assert.Equal(new[] { "Call Populate" }, Dialogs);
        Assert.Empty(Store.Contacts);
    }

    [Fact]
    public void ContactWithAnExistingNameIsRefused()
    {
        AddContact("Jo", "Smith");
        // The caller name matches the stored contact's name, so OK is refused with Duplicate
        // Contact and the call stays unknown.
        var call = AddCall("555 010 3000", "Jo Smith");

        Associate(BusinessPanel, EntityType.ContactEntity, null, AddCompany("Acme"), new[] { call },
                  f => Click(f, "m_cmdOK"), Ok);

        Assert.Equal(new[] { "Call Populate", "Duplicate Contact" }, Dialogs);
        Assert.Single(Store.Contacts);
        Assert.Empty(Store.ItemRelationDB.Relations);
        Assert.False(IsKnown(call));
    }
}
