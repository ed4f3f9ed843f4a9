// Part of the plain stand-in of the Windows Runtime: the asynchronous operation types of Windows.Foundation.
namespace Windows.Foundation
{
    public enum AsyncStatus { Started, Completed, Canceled, Error }

    public interface IAsyncInfo
    {
        void Cancel();
    }

    public delegate void AsyncActionCompletedHandler(IAsyncAction asyncInfo, AsyncStatus asyncStatus);
    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncAction : IAsyncInfo
    {
        AsyncActionCompletedHandler Completed { get; set; }
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    /// <summary>
    /// Empty in this stub, unlike the Windows Runtime interface, which has Progress, Completed and
    /// GetResults.
    /// </summary>
    public interface IAsyncOperationWithProgress<TResult, TProgress> : IAsyncInfo
    {
    }
}
