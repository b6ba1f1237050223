// Stand-in for the WinRT async plumbing the Windows services use: Windows.Foundation.IAsyncOperation<T>,
// IAsyncAction and TypedEventHandler<TSender, TResult>, plus the AsTask()/await support that
// System.WindowsRuntimeSystemExtensions gives them on Windows. Each operation wraps a Task.
using System.Runtime.CompilerServices;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
    }

    public interface IAsyncAction
    {
    }

    internal sealed class TaskAsyncOperation<TResult>(Task<TResult> task) : IAsyncOperation<TResult>
    {
        public Task<TResult> Task { get; } = task;
    }

    internal sealed class TaskAsyncAction(Task task) : IAsyncAction
    {
        public Task Task { get; } = task;
    }

    internal static class AsyncInfo
    {
        public static IAsyncOperation<TResult> Run<TResult>(Func<Task<TResult>> work) => new TaskAsyncOperation<TResult>(global::System.Threading.Tasks.Task.Run(work));
        public static IAsyncAction Run(Func<Task> work) => new TaskAsyncAction(global::System.Threading.Tasks.Task.Run(work));
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// AsTask works in this stub only on operations made by AsyncInfo.Run. Any other
        /// IAsyncOperation fails the cast with InvalidCastException, while the real extension
        /// adapts any implementation.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> operation) =>
            ((global::Windows.Foundation.TaskAsyncOperation<TResult>)operation).Task;

        public static Task AsTask(this global::Windows.Foundation.IAsyncAction action) =>
            ((global::Windows.Foundation.TaskAsyncAction)action).Task;

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> operation) =>
            operation.AsTask().GetAwaiter();

        public static TaskAwaiter GetAwaiter(this global::Windows.Foundation.IAsyncAction action) =>
            action.AsTask().GetAwaiter();
    }
}
