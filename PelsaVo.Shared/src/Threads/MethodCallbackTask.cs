/*
 * Wraps a delegate and its argument array as a task, so any method can be queued and called later
 * on a scheduler's worker thread. The call is bound late, so it is only checked against the method
 * when the task executes.
 */
using System;

namespace PelsaVo.Shared.Threads
{
    /// <summary>
    /// Представляет задачу, выполняющую указанный вызов метода с аргументами.
    /// </summary>
    public class MethodCallbackTask : ITask
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MethodCallbackTask"/>
        /// с указанием метода и его аргументов.
        /// </summary>
        /// <param name="method">Цель обратного вызова.</param>
        /// <param name="arguments">Аргументы метода.</param>
        /// <exception cref="ArgumentNullException">
        /// Параметр <paramref name="method"/> равен null.
        /// </exception>
        public MethodCallbackTask(Delegate method, params object[] arguments)
        {
            // Only the delegate is required. The argument array may be empty, or null for a method
            // without parameters.
            if (method == null) { throw new ArgumentNullException("method"); }
            Method = method;
            MethodArguments = arguments;
        }

        /// <summary>
        /// Выполняет задачу.
        /// </summary>
        public void Execute()
        {
            // Argument count and types are matched at run time. A mismatch throws here, and so
            // does an exception from the method itself, which DynamicInvoke wraps in
            // TargetInvocationException.
            Method.DynamicInvoke(MethodArguments);
        }

        /// <summary>
        /// Получает вызываемый метод.
        /// </summary>
        public Delegate Method { get; private set; }

        /// <summary>
        /// Получает аргументы вызываемого метода.
        /// </summary>
        public object[] MethodArguments { get; private set; }
    }
}
