/*
 * Event data for a finished task, holding the exception it failed with, if any.
 */
using System;

namespace PelsaVo.Shared.Threads
{
	public class TaskCompletedEventArgs : TaskEventArgs
	{
		public TaskCompletedEventArgs(ITask task)
			: this(task, null)
		{
		}

		public TaskCompletedEventArgs(ITask task,Exception exception)
			: base(task)
		{
			this.Exception = exception;
		}

		public bool IsFaulted
		{
			// A null exception means success, so the one-argument constructor always gives false.
			get { return this.Exception != null; }
		}

		public Exception Exception { get; private set; }
	}
}
