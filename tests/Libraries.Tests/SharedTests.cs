/*
 * Tests of the shared threading helpers (PelsaVo.Shared): the task scheduler and the reader/writer
 * protector.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using PelsaVo.Shared;
using PelsaVo.Shared.Threads;
using Xunit;

namespace Libraries.Tests
{
	public class SharedTests
	{
		/// <summary>
		/// Adds every task to a new scheduler and collects the TaskCompleted arguments. When the
		/// count reaches the number of tasks, allDone is set. The wait fails after five seconds,
		/// and the scheduler is disposed before the list is returned.
		/// </summary>
		private static List<TaskCompletedEventArgs> RunTasks(params ITask[] tasks)
		{
			var completed = new List<TaskCompletedEventArgs>();
			var allDone = new ManualResetEvent(false);
			using (var scheduler = new ThreadingTaskScheduler())
			{
				scheduler.TaskCompleted += (sender, e) =>
				{
					completed.Add((TaskCompletedEventArgs)e);
					if (completed.Count == tasks.Length)
						allDone.Set();
				};
				foreach (var task in tasks)
					scheduler.Add(task);
				Assert.True(allDone.WaitOne(5000));
			}
			return completed;
		}

		[Fact]
		public void SchedulerRunsQueuedTasksInOrderAndReportsThem()
		{
			var ran = new List<int>();
			Action<int> run = n => ran.Add(n);
			var tasks = new ITask[] { new MethodCallbackTask(run, 1), new MethodCallbackTask(run, 2), new MethodCallbackTask(run, 3) };

			var completed = RunTasks(tasks);
			Assert.Equal(new[] { 1, 2, 3 }, ran);
			// Completions arrive in the order the tasks were queued, each naming its own task.
			Assert.Equal(tasks, completed.ConvertAll(e => e.Task));
			Assert.All(completed, e => Assert.False(e.IsFaulted));
		}

		[Fact]
		public void FailedTaskIsReportedWithItsException()
		{
			var completed = RunTasks(new MethodCallbackTask(new Action(() => { throw new InvalidOperationException("failed"); })));
			Assert.True(completed[0].IsFaulted);
			// The reported exception is a TargetInvocationException whose inner exception is the
			// one the delegate threw.
			Assert.IsType<InvalidOperationException>(((TargetInvocationException)completed[0].Exception).InnerException);
		}

		[Fact]
		public void ProtectorHandlesHoldTheirLockUntilDisposed()
		{
			var first = new object();
			var second = new object();
			using (var protector = new Protector<object>(first))
			{
				var read = protector.EnterReadLock();
				Assert.Same(first, read.ProtectedObject);
				Assert.True(protector.IsReadLockHeld);
				// Disposing the handle releases its read lock, and afterwards the handle refuses
				// any access to the object.
				read.Dispose();
				Assert.False(protector.IsReadLockHeld);
				Assert.Throws<ObjectDisposedException>(() => read.ProtectedObject);

				using (var write = protector.EnterWriteLock())
				{
					Assert.True(protector.IsWriteLockHeld);
					// The object is replaced while the write lock is held, and the open handle
					// already returns the new object.
					protector.ChangeProtectedObject(second);
					Assert.Same(second, write.ProtectedObject);
				}
				Assert.False(protector.IsWriteLockHeld);
			}
		}
	}
}
