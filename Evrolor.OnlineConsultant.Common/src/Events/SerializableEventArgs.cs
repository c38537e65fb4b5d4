/*
 * Event arguments that render themselves as JSON through the exception-catching serializer.
 */
using System;

namespace Evrolor.OnlineConsultant.Common.Events
{
	public class SerializableEventArgs : EventArgs
	{
		public override string ToString()
		{
			return SafeJsonSerializer.Serialize(this);
		}
	}
}
