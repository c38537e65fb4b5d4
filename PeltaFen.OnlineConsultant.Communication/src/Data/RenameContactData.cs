/*
 * Carries a contact's new name as a data-contract payload.
 */
using System.Runtime.Serialization;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    [DataContract]
    public class RenameContactData: CommonData
    {
        string _ContactName;
        [DataMember]
        public string ContactName
        {
            get { return _ContactName; }
            set
            {
                // Assigning the current name again returns early, so no changing or changed
                // notification is raised for an unchanged value.
                if (value == _ContactName)
                    return;
                RaisePropertyChangingEvent("ContactName");
                _ContactName = value;
                RaisePropertyChangedEvent("ContactName");
            }
        }
    }
}
