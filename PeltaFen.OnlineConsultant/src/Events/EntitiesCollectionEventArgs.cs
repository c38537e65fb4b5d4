/*
 * Event data carrying a collection of entities for data-contract serialization. The constructor
 * rejects null but accepts an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PeltaFen.OnlineConsultant.Communication.Data;
using Evrolor.OnlineConsultant.Common.Events;

namespace PeltaFen.OnlineConsultant.Events
{

	[DataContract]
	public class EntitiesCollectionEventArgs : SerializableEventArgs
	{
		public EntitiesCollectionEventArgs(IEnumerable<EntityData> collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException();
			}

			Collection = collection;
		}

		[DataMember]
		public IEnumerable<EntityData> Collection { get; private set; }
	}
}
