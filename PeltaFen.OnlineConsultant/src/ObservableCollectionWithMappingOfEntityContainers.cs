/*
 * Observable list of entity containers keyed by the Id of each wrapped entity; a container whose
 * entity Id is null or empty is listed but gets no key mapping.
 */
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant
{
	public class ObservableCollectionWithMappingOfEntityContainers:ObservableCollectionWithMappingOfItems<string, Data.EntityContainer>
    {
		public ObservableCollectionWithMappingOfEntityContainers()
		{
		}

        public ObservableCollectionWithMappingOfEntityContainers(IEnumerable<Data.EntityContainer> collection)
            : base(collection)
		{
		}

		protected override string GetKey(Data.EntityContainer item)
		{
			return item.Entity.Id;
		}

		protected override bool CheckKey(string key)
		{
			return !string.IsNullOrEmpty(key);
		}
    }
}
