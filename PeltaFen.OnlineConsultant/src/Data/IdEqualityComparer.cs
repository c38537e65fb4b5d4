/*
 * Compares message containers by the Id of their entities. Two nulls are equal and one null is
 * unequal; otherwise the Ids are compared with ==.
 */
using System.Collections.Generic;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Data
{
    internal class IdEqualityComparer: EqualityComparer<EntityContainer>
    {
        public override bool Equals(EntityContainer x, EntityContainer y)
        {
            EntityData x1 = (EntityData)x;
            EntityData y1 = (EntityData)y;

            if (x != null && y == null || x == null && y != null)
            {
                return false;
            }
            else if (x == null && y == null)
            {
                return true;
            }
            else
            {
                return x1.Id == y1.Id;
            }
        }

        public override int GetHashCode(EntityContainer obj)
        {
            var tmp = (EntityData)obj;
            // Containers whose entity Id is null all hash to 0.
            return tmp.Id != null ? tmp.Id.GetHashCode() : 0;
        }
    }
}
