/*
 * The map from contact id to contact that ContactsManager's indexer reads
 * (ObservableCollectionWithMappingOfContacts): a contact replaced in place, removed or cleared is
 * no longer found under its id, and a second contact added under an id is what the id finds.
 */
using System.Collections.Generic;
using PeltaFen.OnlineConsultant;
using Xunit;

using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;

namespace Core.Tests
{
    public class ContactMapTests
    {
        [Fact]
        public void FindsTheCurrentContactById()
        {
            var first = new ContactData("visitor@consultant.example");
            var other = new ContactData("operator2@consultant.example");
            var contacts = new ObservableCollectionWithMappingOfContacts { first, other };
            Assert.Same(first, contacts["visitor@consultant.example"]);

            // ContactsManager replaces a contact with a new one of the same id in place.
            var replacement = new ContactData("visitor@consultant.example");
            contacts[0] = replacement;
            Assert.Same(replacement, contacts["visitor@consultant.example"]);

            // A second contact with an id already in the list (a batch load) is what the id finds.
            var added = new ContactData("visitor@consultant.example");
            contacts.Add(added);
            Assert.Same(added, contacts["visitor@consultant.example"]);
            contacts.Remove(added);

            contacts.Remove(replacement);
            Assert.Throws<KeyNotFoundException>(() => contacts["visitor@consultant.example"]);
            Assert.Same(other, contacts["operator2@consultant.example"]);
            contacts.Clear();
            Assert.Throws<KeyNotFoundException>(() => contacts["operator2@consultant.example"]);
        }
    }
}
