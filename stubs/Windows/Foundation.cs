// Stand-in for the Windows Runtime (Windows.Foundation): asynchronous operations over .NET tasks,
// the metadata attributes and the collection interfaces that the library names.
using global::System.Collections.Generic;
using global::System.Runtime.CompilerServices;
using global::System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started,
        Completed,
        Canceled,
        Error
    }

    /// <summary>
    /// Only Status and GetResults are declared. The Windows Runtime interface also has a Completed
    /// handler and, through IAsyncInfo, Id, ErrorCode, Cancel and Close.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }
        TResult GetResults();
    }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> m_Task;

        internal TaskAsyncOperation(Task<TResult> task)
        {
            m_Task = task;
        }

        public AsyncStatus Status
        {
            get
            {
                if (m_Task.IsCanceled) return AsyncStatus.Canceled;
                if (m_Task.IsFaulted) return AsyncStatus.Error;
                return m_Task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;
            }
        }

        public TResult GetResults()
        {
            return m_Task.GetAwaiter().GetResult();
        }

        internal Task<TResult> Task
        {
            get { return m_Task; }
        }
    }
}

namespace Windows.Foundation.Collections
{
    public interface IVector<T> : IList<T>
    {
    }

    public interface IPropertySet : IDictionary<string, object>
    {
    }
}

namespace Windows.Foundation.Metadata
{
    [global::System.AttributeUsage(global::System.AttributeTargets.All)]
    public sealed class VersionAttribute : global::System.Attribute
    {
        public VersionAttribute(uint version) { }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ActivatableAttribute : global::System.Attribute
    {
        public ActivatableAttribute(uint version) { }
        public ActivatableAttribute(global::System.Type type, uint version) { }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StaticAttribute : global::System.Attribute
    {
        public StaticAttribute(global::System.Type type, uint version) { }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Interface)]
    public sealed class ExclusiveToAttribute : global::System.Attribute
    {
        public ExclusiveToAttribute(global::System.Type typeName) { }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    public sealed class GuidAttribute : global::System.Attribute
    {
        public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) { }
    }
}

namespace System
{
    /// <summary>
    /// Stand-in for the Windows Runtime's task interop: a task becomes an IAsyncOperation, and an
    /// IAsyncOperation can be awaited.
    /// </summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static global::Windows.Foundation.IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source)
        {
            return new global::Windows.Foundation.TaskAsyncOperation<TResult>(source);
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
        {
            // The cast means that only operations made by AsAsyncOperation can be awaited; any
            // other IAsyncOperation implementation throws InvalidCastException here, whereas the
            // Windows Runtime interop awaits any IAsyncOperation.
            return ((global::Windows.Foundation.TaskAsyncOperation<TResult>)source).Task.GetAwaiter();
        }
    }
}
