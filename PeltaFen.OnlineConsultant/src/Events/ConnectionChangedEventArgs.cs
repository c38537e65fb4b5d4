/*
 * Carries a new connection state and an optional reason as event data, with data contract
 * attributes so both values can be serialized despite their private setters.
 */
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;
using PeltaFen.OnlineConsultant.Communication;

namespace PeltaFen.OnlineConsultant.Events
{
    [DataContract]
    public class ConnectionChangedEventArgs : SerializableEventArgs
    {
        // Constructor
        public ConnectionChangedEventArgs(ConnectionStateType state, string reason = null)
        {
            ConnectionState = state;
            // Reason stays null when the caller omits it.
            Reason = reason;
        }

        // Properties
        [DataMember]
        public ConnectionStateType ConnectionState { get; private set; }
        [DataMember]
        public string Reason { get; private set; }
    }
}
