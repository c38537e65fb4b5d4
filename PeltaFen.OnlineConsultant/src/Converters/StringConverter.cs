/*
 * Reads enumeration values from the strings that XAML passes as converter parameters.
 */
using System;
using PeltaFen.OnlineConsultant.Communication;

namespace PeltaFen.OnlineConsultant.Converters
{
    internal static class StringConverter
    {
        /// <summary>
        /// The name of a connection state, case ignored, such as "connected".
        /// </summary>
        public static ConnectionStateType GetConnectionState(string value)
        {
            return (ConnectionStateType)Enum.Parse(typeof(ConnectionStateType), value, true);
        }
    }
}
