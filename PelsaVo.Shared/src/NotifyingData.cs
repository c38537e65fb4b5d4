/*
 * Base of the data and view-model classes that tell listeners about their property changes:
 * PropertyChanging is raised before a field is written and PropertyChanged after. Subclasses call
 * RaisePropertyChangingEvent and RaisePropertyChangedEvent from their setters. Only the subclasses'
 * data members are serialized; the events are not.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace PelsaVo.Shared
{
    [DataContract]
    public abstract class NotifyingData : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region INotifyPropertyChanging, INotifyPropertyChanged

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region methods

        protected void RaisePropertyChangingEvent(string propertyName)
        {
            // With no subscriber the event is null and nothing is raised.
            if (PropertyChanging != null)
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
