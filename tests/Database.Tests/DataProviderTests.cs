/*
 * DataProvider stores the operator's contacts, dialogs with their items, sites and visitors, and
 * the program reads them back (ContactsManager.LoadFrom, the converters that DialogsManager.LoadFrom
 * uses); updates, deletes and ClearDb follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeltaFen.OnlineConsultant;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data.Provider;
using PeltaFen.OnlineConsultant.Db;
using PeltaFen.OnlineConsultant.Db.Model;
using PeltaFen.OnlineConsultant.Db.Model.Converters;
using Xunit;
using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;
using DialogData = PeltaFen.OnlineConsultant.Data.DialogData;

namespace Database.Tests
{
    /// <summary>
    /// The constructor runs once per test, and each instance has its own DataDirectory, so every
    /// test starts from a database freshly made from the scripts with empty tables.
    /// </summary>
    public class DataProviderTests : DatabaseTest
    {
        /// <summary>
        /// The owner under which the tests store contacts; it is stored as a contact itself before
        /// any contact is tied to it.
        /// </summary>
        private readonly ContactData _operator = new ContactData("operator@consultant.example");

        public DataProviderTests()
        {
            CreateDatabase();
        }

        [DbFact]
        public void ContactsAreStoredWithOwnerAndGroups()
        {
            // The program queues these calls on AsyncDataProvider's TaskManager; its tasks call the
            // base methods through Delegate.DynamicInvoke, which Mono sends back to the override,
            // so the tests call DataProvider itself.
            var provider = new DataProvider();
            // The operator is stored first because the contacts below name it as their owner.
            provider.InsertContact(_operator);
            // The second argument is the owner; each contact keeps its own groups, and Operator 2
            // has two of them.
            provider.InsertContact(new[]
            {
                new ContactData("visitor1@consultant.example") { Name = "Visitor 1", Groups = new List<string> { "Clients" } },
                new ContactData("operator2@consultant.example") { Name = "Operator 2", Groups = new List<string> { "Operators", "Support" } }
            }, _operator);

            // The operator's contacts come back the way the program loads them at login.
            var manager = new ContactsManager { AliasProvider = new ServerContactAliasProvider(ComManager.Instance) };
            // LoadFrom reads only the contacts owned by the operator: two come back and the
            // operator's own row is not among them.
            using (var db = new DatabaseContext())
                manager.LoadFrom(db, _operator);
            // The load order isn't asserted, so contacts are sorted by id; "operator2" sorts
            // before "visitor1", which puts Operator 2 at index 0.
            var loaded = manager.Contacts.OrderBy(c => c.Id).ToList();
            Assert.Equal(new[] { "operator2@consultant.example", "visitor1@consultant.example" }, loaded.Select(c => c.Id));
            Assert.Equal("Operator 2", loaded[0].Name);
            Assert.Equal(new[] { "Operators", "Support" }, loaded[0].Groups.OrderBy(g => g));
            // A model Contact with just the id serves as the owner: visitor1 is owned by it, while
            // the operator is not its own contact.
            var owner = new Contact { Id = _operator.Id };
            Assert.True(provider.ExistContact("visitor1@consultant.example", owner));
            Assert.False(provider.ExistContact(_operator.Id, owner));
        }

        [DbFact]
        public void ContactUpdateReplacesGroupsAndDeleteTakesOwnedRowsAlong()
        {
            var provider = new DataProvider();
            provider.InsertContact(_operator);
            var contact = new ContactData("visitor1@consultant.example") { Name = "Visitor 1", Groups = new List<string> { "A", "B" } };
            provider.InsertContact(new[] { contact }, _operator);
            provider.InsertDialog(new DialogData("dialog1", contact));

            // Groups are replaced, not merged: A and B become B and C, so A is dropped and C is
            // added.
            provider.UpdateContact(new ContactListItemData(contact.Id) { Name = "Renamed", Groups = new[] { "B", "C" } });
            // An id that isn't stored is no error.
            provider.UpdateContact(new ContactListItemData("nobody@consultant.example"));
            using (var db = new DatabaseContext())
            {
                var stored = db.Contacts.Single(c => c.Id == contact.Id);
                Assert.Equal("Renamed", stored.Name);
                Assert.Equal(new[] { "B", "C" }, stored.Groups.Select(g => g.Name).OrderBy(g => g));
            }

            // Deleting the owner also removes the contacts it owns, their groups and the dialog
            // with visitor1, as the three empty tables below show.
            provider.DeleteContact(_operator.Id);
            using (var db = new DatabaseContext())
            {
                Assert.Empty(db.Contacts);
                Assert.Empty(db.Groups);
                Assert.Empty(db.Dialogs);
            }
        }

        [DbFact]
        public void DialogIsStoredWithItsItemsAndReadBack()
        {
            var provider = new DataProvider();
            var visitor = new ContactData("visitor1@consultant.example") { Name = "Visitor 1" };
            provider.InsertContact(_operator);
            provider.InsertContact(new[] { visitor }, _operator);
            // The dialog items get Created times one minute apart after this start, from m1 at
            // minute 1 to p1 at minute 4.
            var begin = DateTime.Now.AddMinutes(-5);
            // The third argument is stored as the unread count, 1 here; the update below writes 0.
            provider.InsertDialog(new DialogData("dialog1", visitor, 1) { Begin = begin, Info = new ClientInfo { IpAddress = "127.0.0.1", PageName = "Start" } });

            var question = new MessageData("m1", begin.AddMinutes(1)) { Contact = visitor, DialogId = "dialog1", Text = "Question", Direction = DirectionType.Incoming };
            var answer = new MessageData("m2", begin.AddMinutes(2)) { Contact = _operator, DialogId = "dialog1", Text = "Answer", Direction = DirectionType.Outgoing };
            var redirect = new RedirectDialogData("r1", begin.AddMinutes(3)) { Contact = _operator, DialogId = "dialog1", Comment = "Please take over", Result = CommandResultType.Ok };
            // Only messages and redirects are stored; other entities are passed over.
            provider.InsertData(new EntityData[] { question, answer, redirect, new PresenceData("p0") { Contact = visitor } }, false);
            // The items were inserted with false; this marks only m1 as sent, which gives the
            // flags true, false, false read back below.
            provider.UpdateData(question, true);
            using (var db = new DatabaseContext())
            {
                // The presence is written through the model directly because InsertData skips
                // presences; its state is stored as an int and its Sent is left unset, which reads
                // back as null.
                db.DialogItems.Add(new Presence { Tag = "p1", Created = begin.AddMinutes(4), DialogId = "dialog1", ContactId = visitor.Id, State = (int)ContactPresenceType.Away });
                db.SaveChanges();
            }
            // The update overwrites End, Info and the unread count; Begin stays the same.
            var ended = new DialogData("dialog1", visitor, 0) { Begin = begin, End = begin.AddMinutes(10), Info = new ClientInfo { IpAddress = "127.0.0.1", PageName = "Order", Browser = "Firefox" } };
            provider.UpdateDialog(ended);

            using (var db = new DatabaseContext())
            {
                // The dialog is read back through the converter DialogsManager.LoadFrom uses, so
                // the entities come back as the program sees them.
                var dialog = DialogDataConverter.ConvertBack(db.Dialogs.Single());
                Assert.Equal(visitor.Id, dialog.Contact.Id);
                Assert.Equal(0, dialog.UnreadedMessages);
                Assert.Equal(begin.AddMinutes(10), dialog.End);
                Assert.Equal(new[] { "Order", "Firefox" }, new[] { dialog.Info.PageName, dialog.Info.Browser });

                var items = dialog.Messages.ToList();
                // p0 is absent, which shows InsertData skipped it, and the four stored items come
                // back in their Created order.
                Assert.Equal(new[] { "m1", "m2", "r1", "p1" }, items.Select(i => i.Entity.Id));
                Assert.Equal(new bool?[] { true, false, false, null }, items.Select(i => i.Sent));
                var first = Assert.IsType<MessageData>(items[0].Entity);
                Assert.Equal("Question", first.Text);
                Assert.Equal(DirectionType.Incoming, first.Direction);
                Assert.Equal(visitor.Id, first.Contact.Id);
                Assert.Equal(CommandResultType.Ok, Assert.IsType<RedirectDialogData>(items[2].Entity).Result);
                Assert.Equal(ContactPresenceType.Away, Assert.IsType<PresenceData>(items[3].Entity).State);
            }

            // Removing the dialog takes its four items with it.
            provider.DeleteDialog(new[] { "dialog1" });
            using (var db = new DatabaseContext())
            {
                Assert.Empty(db.Dialogs);
                Assert.Empty(db.DialogItems);
            }
        }

        [DbFact]
        public void SitesAndVisitorsAreSavedUpdatedAndCleared()
        {
            var provider = new DataProvider();
            // Saving the same site id twice updates the row: one site remains, holding the second
            // count of 2.
            provider.Save(new[] { new SiteData { Id = "site1", Name = "Shop", Address = "shop.example", VisitorsCount = 1 } });
            provider.Save(new[] { new SiteData { Id = "site1", Name = "Shop", Address = "shop.example", VisitorsCount = 2 } });
            // Visitors are stored in Contacts as the Visitor subtype; visitor2 has only a site and
            // no Info.
            provider.Save(new[]
            {
                new VisitorData("visitor1") { Name = "Visitor 1", SiteId = "site1", Info = new VisitorInfo { VisitsCount = 1, TimeOfPresence = TimeSpan.FromSeconds(90.7), Status = VisitorStatusType.Dialogue } },
                new VisitorData("visitor2") { SiteId = "site1" }
            });
            // A second save of visitor1 replaces its Info: 2 visits, page Cart and 120 seconds
            // take the place of 1 visit and 90.7 seconds.
            provider.Save(new[] { new VisitorData("visitor1") { Name = "Visitor 1", SiteId = "site1", Info = new VisitorInfo { VisitsCount = 2, TimeOfPresence = TimeSpan.FromSeconds(120), PageName = "Cart" } } });

            using (var db = new DatabaseContext())
            {
                var site = SiteDataConverter.ConvertBack(db.Sites.Single());
                Assert.Equal(2, site.VisitorsCount);
                var visitors = db.Contacts.OfType<Visitor>().OrderBy(v => v.Id).ToList();
                Assert.Equal(new[] { "visitor1", "visitor2" }, visitors.Select(v => v.Id));
                var first = VisitorDataConverter.ConvertBack(visitors[0]);
                Assert.Equal("Visitor 1", first.Name);
                Assert.Equal(2, first.Info.VisitsCount);
                Assert.Equal("Cart", first.Info.PageName);
                Assert.Equal(TimeSpan.FromSeconds(120), first.Info.TimeOfPresence);
                // The Site navigation resolves from SiteId to the site saved above.
                Assert.Equal("Shop", visitors[0].Site.Name);
                // visitor2 was saved without Info, so its visit count is stored as 0.
                Assert.Equal(0, visitors[1].VisitsCount);
            }

            // ClearVisitors removes only Visitor rows and leaves the site; ClearSites then empties
            // Sites.
            provider.ClearVisitors();
            using (var db = new DatabaseContext())
            {
                Assert.Empty(db.Contacts.OfType<Visitor>());
                Assert.Single(db.Sites);
            }
            provider.ClearSites();
            using (var db = new DatabaseContext())
                Assert.Empty(db.Sites);
        }

        [DbFact]
        public void ClearDbEmptiesEveryTable()
        {
            var provider = new DataProvider();
            var visitor = new ContactData("visitor1@consultant.example");
            provider.InsertContact(_operator);
            // Operator 2's group gives the Groups table a row, so ClearDb has something to empty
            // there.
            provider.InsertContact(new[] { visitor, new ContactData("operator2@consultant.example") { Groups = new List<string> { "Operators" } } }, _operator);
            provider.InsertDialog(new DialogData("dialog1", visitor));
            // The message is stored through the one-argument InsertData into the dialog stored
            // just above.
            provider.InsertData(new EntityData[] { new MessageData("m1") { Contact = visitor, DialogId = "dialog1", Text = "Hello" } });
            provider.Save(new[] { new SiteData { Id = "site1" } });
            provider.Save(new[] { new VisitorData("visitor2") { SiteId = "site1" } });

            // ClearDb empties the contact, group, dialog, item and site tables; Parameters keeps a
            // single row, as the last assert shows.
            provider.ClearDb();

            using (var db = new DatabaseContext())
            {
                Assert.Empty(db.Contacts);
                Assert.Empty(db.Groups);
                Assert.Empty(db.Dialogs);
                Assert.Empty(db.DialogItems);
                Assert.Empty(db.Sites);
                Assert.Single(db.Parameters);
            }
        }
    }
}
