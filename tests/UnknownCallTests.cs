/*
 * Tests linking unknown calls to an existing contact or case. From the log or listing panel, one
 * Link Call confirmation links the chosen call and every other call, incoming or dialled, whose
 * number has the same digits. Those calls are marked known and announced in one event. The number
 * is saved to the contact, as default if it is the first, unless the contact already has it. A
 * listing with no entity raises Associate Failed, and Cancel on the progress window leaves the
 * remaining calls unlinked.
 */
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using Xunit;

public class UnknownCallTests : HostTest
{
    [Fact]
    public void CallFromTheLogIsLinkedWithItsNumberAndTheOtherCallsFromIt()
    {
        IEntityItem ann = AddContact("Ann", "Lee");
        var call = AddCall("(555) 010-3000", "Caller");
        var earlier = AddCall("555.010.3000", "Caller");
        // Three formats of one number, one of them dialled out; other differs and must stay
        // untouched.
        var dialled = AddCall("5550103000", "Dialled", direction: ItemDirection.Outgoing);
        var other = AddCall("555 010 4000");

        Associate(LogPanel, EntityType.ContactEntity, ann, null, new[] { call }, Yes);

        Assert.Equal(new[] { "Link Call" }, Dialogs);
        Assert.True(IsLinked(ann, call) && IsLinked(ann, earlier) && IsLinked(ann, dialled));
        Assert.True(IsKnown(call) && IsKnown(earlier) && IsKnown(dialled));
        Assert.False(IsKnown(other));
        Assert.Equal(3, Store.ItemRelationDB.Relations.Count);
        var number = Store.PhoneNumberDB.ReadAll(ann.Entity).Single();
        // The saved number takes this normalized form whatever format the call had.
        Assert.Equal("(555) 0103000", number.ToString());
        Assert.True(number.IsDefault);
        var announced = Announcements.Single().Items;
        Assert.Equal(new[] { call.ItemId, earlier.ItemId, dialled.ItemId }, announced.Select(a => a.ItemId));
        // The announced copies carry the contact's name: as caller name on the incoming call and
        // as dialled name on the outgoing one.
        Assert.Equal(new[] { "Ann Lee", "Ann Lee" }, new[] { announced[1].Phone.CallerName, announced[2].Phone.DialName });
    }

    [Fact]
    public void NumberAlreadyStoredIsNotStoredAgainAndANewOneIsNoDefault()
    {
        // The stored number differs only in format from the call's, so no second copy is saved.
        IEntityItem ann = AddContact("Ann", "Lee", "555.010.3000");

        Associate(LogPanel, EntityType.ContactEntity, ann, null, new[] { AddCall("(555) 010-3000") }, Yes);
        Assert.Single(Store.PhoneNumberDB.ReadAll(ann.Entity));

        Associate(LogPanel, EntityType.ContactEntity, ann, null, new[] { AddCall("555 010 4000") }, Yes);
        var numbers = Store.PhoneNumberDB.ReadAll(ann.Entity);
        // A second, different number is appended after the first and is not made default.
        Assert.Equal("(555) 0104000", numbers[1].ToString());
        Assert.False(numbers[1].IsDefault);
    }

    [Fact]
    public void CallIsLinkedToACase()
    {
        IEntityItem renewal = new EntityItem(EntityType.CaseEntity, Store.AddCase("Renewal"), "Renewal");
        var call = AddCall("555 010 3000");

        Associate(LogPanel, EntityType.CaseEntity, renewal, null, new[] { call }, Yes);

        Assert.True(IsLinked(renewal, call));
        Assert.Single(Store.ItemRelationDB.Relations);
        Assert.True(IsKnown(call));
    }

    [Fact]
    public void CallFromTheListingIsLinkedWithItsNumberAndTheOtherCallsFromIt()
    {
        IEntityItem ann = AddContact("Ann", "Lee");
        var call = AddCall("555 010 3000");
        var earlier = AddCall("(555) 010-3000");

        Associate(ListPanel, EntityType.ContactEntity, ann, null, new[] { call }, Yes);

        Assert.True(IsLinked(ann, call) && IsLinked(ann, earlier));
        Assert.Equal("(555) 0103000", Store.PhoneNumberDB.ReadAll(ann.Entity).Single().ToString());
        Assert.Equal(2, Announcements.Single().Items.Count);
    }

    [Fact]
    public void ListingWithNoEntityShowsTheFailure()
    {
        Associate(ListPanel, EntityType.ContactEntity, null, null, new[] { AddCall("555 010 3000") }, Ok);

        Assert.Equal(new[] { "Associate Failed" }, Dialogs);
        Assert.Empty(Store.ItemRelationDB.Relations);
    }

    [Fact]
    public void CancelOnTheProgressWindowStopsTheLinking()
    {
        IEntityItem ann = AddContact("Ann", "Lee");
        var call = AddCall("555 010 3000");
        var earlier = AddCall("555 010 3000");

        // After Yes, the progress window's Cancel is queued on its own thread, so the first call
        // is linked but the earlier one is not; Ok answers the Cancelled notice.
        Associate(LogPanel, EntityType.ContactEntity, ann, null, new[] { call }, f =>
            {
                Yes(f);
                Form progress = Application.OpenForms.Cast<Form>().Single(w => w.Name == "ProgressWindow");
                progress.BeginInvoke(new MethodInvoker(() => Click(progress, "m_cmdCancel")));
            }, Ok);

        Assert.Equal(new[] { "Link Call", "Cancelled" }, Dialogs);
        Assert.True(IsLinked(ann, call));
        Assert.False(IsLinked(ann, earlier));
        Assert.False(IsKnown(earlier));
    }
}
