using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant
{
	/// <summary>
	/// Contacts indexed by Id; contacts without an Id are not mapped.
	/// </summary>
	public class ObservableCollectionWithMappingOfContacts : ObservableCollectionWithMappingOfItems<string, Data.ContactData>
	{
		public ObservableCollectionWithMappingOfContacts()
		{
		}

        public ObservableCollectionWithMappingOfContacts(IEnumerable<Data.ContactData> collection)
            : base(collection)
		{
		}

		protected override string GetKey(Data.ContactData item)
		{
			return item.Id;
		}

	    ///  <summary>
        ///  Checks a key value
	    /// </summary>
	    /// <param name="key">Key to check</param>
	    /// <returns>is key correct or not</returns>
	    protected override bool CheckKey(string key)
		{
			// Null or empty ids stay unmapped, so they can never collide with each other.
			return !string.IsNullOrEmpty(key);
		}

	}
}
