/*
 * Pairs a data type with a sending behavior in a mutable value type that can be compared with
 * other rules.
 */
using System;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Serialization.Formatters;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Communication
{
    public struct SendingRule : IComparable<SendingRule>
    {
        private Type _DataType;
        private SendingBehaviorType _Behaviour;

        public SendingRule(Type data_type, SendingBehaviorType behavior) {
            _DataType = data_type;
            _Behaviour = behavior;
        }

        public Type DataType {
            get { return _DataType; }
            set { _DataType = value; }
        }

        public SendingBehaviorType Behaviour {
            get { return _Behaviour; }
            set { _Behaviour = value; }
        }

        /// <summary>
        /// Returns the default struct, with a null DataType and a Behaviour whose numeric value is
        /// zero.
        /// </summary>
        public static SendingRule Empty {
            get { return new SendingRule(); }
        }

        /// <summary>
        /// Sums the difference of the types' hash codes and the difference of the behaviours'
        /// numeric values; for equal types with behaviours 2 and 0 the result is 2.
        /// </summary>
        public int CompareTo(SendingRule other) {
            int compare_result = _DataType.GetHashCode() - other._DataType.GetHashCode();
            compare_result += ((int) _Behaviour - (int) other._Behaviour);
            return compare_result;
        }

    }
}
