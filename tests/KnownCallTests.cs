/*
 * Checks linking of calls already marked known from the log panel: one Link Call confirmation
 * covers all the given calls. Yes stores a relation and raises a single ItemUpdated announcement
 * of type Associated carrying the passed call object, while No stores and announces nothing.
 * Linking the same call again brings an Already Linked notice instead of a second relation. A case
 * given as parent gets its own relation, and a reused AssociateWorker returns only the calls of
 * its latest run.
 */
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Phone.Action.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Phone.Action;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using Xunit;

public class KnownCallTests : HostTest
{
    [Fact]
    public void KnownCallIsLinkedAfterOneConfirmationAndOnlyOnce()
    {
        IEntityItem ann = AddContact("Ann", "Lee");
        var call = AddCall("555 010 2000", "Ann", isKnown: true);

        Associate(LogPanel, EntityType.ContactEntity, ann, null, new[] { call }, Yes);

        Assert.Equal(new[] { "Link Call" }, Dialogs);
        Assert.True(IsLinked(ann, call));
        Assert.Single(Store.ItemRelationDB.Relations);
        Assert.Equal(ItemUpdatedType.Associated, Announcements.Single().UpdatedType);
        Assert.Same(call, Announcements.Single().Items.Single());

        // Asked again, the call is confirmed with Yes and then refused with Already Linked,
        // answered Ok; the relation and announcement counts stay at one.
        Associate(LogPanel, EntityType.ContactEntity, ann, null, new[] { call }, Yes, Ok);

        Assert.Equal(new[] { "Link Call", "Link Call", "Already Linked" }, Dialogs);
        Assert.Single(Store.ItemRelationDB.Relations);
        Assert.Single(Announcements);
    }

    [Fact]
    public void AnsweringNoStoresAndAnnouncesNothing()
    {
        IEntityItem ann = AddContact("Ann", "Lee");

        // Two known calls but only one dialog: the single No answers for both.
        Associate(LogPanel, EntityType.ContactEntity, ann, null,
                  new[] { AddCall("555 010 2000", isKnown: true), AddCall("555 010 2001", isKnown: true) }, No);

        Assert.Equal(new[] { "Link Call" }, Dialogs);
        Assert.Empty(Store.ItemRelationDB.Relations);
        Assert.Empty(Announcements);
    }

    [Fact]
    public void CallUnderACaseIsLinkedToTheCaseToo()
    {
        IEntityItem ann = AddContact("Ann", "Lee");
        IEntityItem renewal = new EntityItem(EntityType.CaseEntity, Store.AddCase("Renewal"), "Renewal");
        var call = AddCall("555 010 2000", isKnown: true);

        Associate(LogPanel, EntityType.ContactEntity, ann, renewal, new[] { call }, Yes);

        Assert.True(IsLinked(ann, call));
        Assert.True(IsLinked(renewal, call));
        // One relation for the contact and one for the case.
        Assert.Equal(2, Store.ItemRelationDB.Relations.Count);
    }

    [Fact]
    public void WorkerRunAgainReturnsAndAnnouncesOnlyTheCallsOfThatRun()
    {
        IEntityItem ann = AddContact("Ann", "Lee");
        var first = AddCall("555 010 2000", isKnown: true);
        var second = AddCall("555 010 2001", isKnown: true);
        AssociateWorker worker = new AssociateWorker(this);
        // A local function that reuses the same worker for each run, with one call per run.
        IList<NewPhoneEventArgs> Run(NewPhoneEventArgs call)
        {
            IList<NewPhoneEventArgs> result = null;
            Answering(() => result = worker.Run(new AssociateEventArgs
                {
                    ModuleName = LogPanel, EntityType = EntityType.ContactEntity, Entity = ann, Phones = new[] { call }
                }, true, true, Global.FrmMain), Yes);
            return result;
        }

        IList<NewPhoneEventArgs> firstRun = Run(first), secondRun = Run(second);

        Assert.Equal(new[] { "Link Call", "Link Call" }, Dialogs);
        Assert.Same(first, firstRun.Single());
        Assert.Same(second, secondRun.Single());
        // The second announcement names only the second call.
        Assert.Same(second, Announcements[1].Items.Single());
    }
}
