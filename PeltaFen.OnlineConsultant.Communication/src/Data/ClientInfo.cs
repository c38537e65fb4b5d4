/*
 * Extends the visitor record with a client name that raises change events around each real change.
 * Copy also takes the name when the source is a client. Clone returns a shallow copy.
 */
using System;
using System.Runtime.Serialization;
using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// Информация о клиенте (не госте).
    /// </summary>
    [DataContract]
    public class ClientInfo : VisitorInfo, ICloneable
    {
        private string _Name;

        /// <summary>
        /// Имя клиента.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                // Assigning the value already held raises neither event. Strings compare
                // ordinally, so null to null is no change but null to "" is a change.
                if (value == _Name)
                {
                    return;
                }
                RaisePropertyChangingEvent("Name");
                _Name = value;
                RaisePropertyChangedEvent("Name");
            }
        }

        public override void Copy(VisitorInfo other)
        {
            base.Copy(other);
            var otherClient = other as ClientInfo;
            if (otherClient != null)
            {
                // This writes the field directly, so no Name events fire. When other is a plain
                // VisitorInfo, this client's name is left as it was.
                _Name = otherClient._Name;
            }
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // MemberwiseClone copies every field, inherited ones included. The strings are
            // immutable, so sharing them does not couple the two objects.
            var newInstance = (ClientInfo)MemberwiseClone();
            return newInstance;
        }
        #endregion

    }
}
