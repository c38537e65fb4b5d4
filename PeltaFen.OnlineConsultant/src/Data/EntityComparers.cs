/*
 * Exposes one shared IdEqualityComparer that matches message containers by their entity Id.
 */
using System.Collections.Generic;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Data
{
    static class EntityComparers
    {
        public static IEqualityComparer<EntityContainer> IdComparer
        {
            get { return _IdComparer; }
        }

        private static IdEqualityComparer _IdComparer = new IdEqualityComparer();
    }
}
