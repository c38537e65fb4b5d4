/*
 * A unit of work that a TaskScheduler runs.
 */
namespace PelsaVo.Shared.Threads
{
	public interface ITask
	{
		void Execute();
	}
}
