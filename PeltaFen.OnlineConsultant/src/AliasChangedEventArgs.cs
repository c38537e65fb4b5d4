/*
 * Serializable event arguments that carry an object together with its new string alias, both
 * marked as data members.
 */
using System;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;


namespace PeltaFen.OnlineConsultant
{
    [DataContract]
    public class AliasChangedEventArgs<TObject> : SerializableEventArgs
    {
        public AliasChangedEventArgs(TObject obj, string alias)
        {
            // Only the object is checked; a null alias is accepted and stored unchanged.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            Object = obj;
            Alias = alias;
        }


        #region Properties

        [DataMember]
        public TObject Object { get; private set; }

        [DataMember]
        public string Alias { get; private set; }

        #endregion        
    }

}
