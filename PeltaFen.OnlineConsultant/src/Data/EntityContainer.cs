/*
 * Wraps one EntityData for display, adding a nullable Sent flag that raises PropertyChanging and
 * PropertyChanged around each real change. Exceptions from handlers are caught, tagged with the
 * property name and traced through EventTracer instead of reaching the caller. An explicit cast
 * unwraps a container to its entity. Clone copies the container with a cloned entity, and ToString
 * prints the type followed by the entity and Sent values.
 */
using System;
using System.Text;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Data
{
    public class EntityContainer : System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, ICloneable
    {
        public EntityContainer(EntityData entity)
        {
            // Null is rejected, so Entity can be used without checks; its setter is private.
            if (entity == null) throw new ArgumentNullException();
            Entity = entity;
        }

        public EntityData Entity { get; private set; }

        public bool? Sent
        {
            get
            {
                return _Sent;
            }
            set
            {
                // Equal values, including null to null, raise no events.
                if (value == _Sent) return;
                RaisePropertyChangingEvent("Sent");
                _Sent = value;
                RaisePropertyChangedEvent("Sent");
            }
        }
        private bool? _Sent = null;

        public static explicit operator EntityData(EntityContainer container)
        {
            // A null container casts to null, which lets callers cast before checking for null.
            return container != null ? container.Entity : null;
        }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        protected virtual void RaisePropertyChangingEvent(string propertyName)
        {
            if (PropertyChanging != null)
            {
                // An exception from a handler is tagged with the property name and traced. The
                // setter still completes, and the remaining handlers in the invocation list are
                // skipped.
                try
                {
                    PropertyChanging(this, new System.ComponentModel.PropertyChangingEventArgs(propertyName));
                }
                catch (Exception ex) 
                { 
                    ex.Data["PropertyName"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(propertyName);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
                catch (Exception ex)
                {
                    // Same handling as RaisePropertyChangingEvent.
                    ex.Data["PropertyName"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(propertyName);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
                }
            }
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies Sent and the event delegates, so the clone notifies the same
            // subscribers. Only Entity is replaced with its own Clone.
            var clone = (EntityContainer)MemberwiseClone();
            clone.Entity = (EntityData)Entity.Clone();
            return clone;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(GetType());
            sb.Append(" {");
            sb.Append(PropertiesToString());
            sb.Append("}");
            return sb.ToString();
        }

        protected virtual string PropertiesToString()
        {
            var sb = new StringBuilder();
            sb.Append("Entity: '");
            // Uses the entity's own ToString; each value ends with a line break.
            sb.Append(Entity);
            sb.AppendLine("'");
            sb.Append("Sent: '");
            sb.Append(_Sent);
            sb.AppendLine("'");
            return sb.ToString();
        }
    }
}
