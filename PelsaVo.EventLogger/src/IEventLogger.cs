/*
 * Contract for sinks that record an event type with message text.
 */
namespace PelsaVo.EventLogger
{
    public interface IEventLogger
    {
		/// <param name="event_type">EventType</param>
		void WriteEvent(EventType event_type, string msg);
    }
}
