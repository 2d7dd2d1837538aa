// Stands in for Addressables' operation handles (UnityEngine.ResourceManagement.AsyncOperations): a handle is a view
// of a shared load operation, valid until the operation's last reference is released. A handle is an IEnumerator
// that runs while the load is pending, so a coroutine can yield it.
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal sealed class LoadOperation
    {
        readonly Action onReleased;
        TaskCompletionSource<object> completion;

        internal LoadOperation(object key, Type assetType, Action onReleased)
        {
            Key = key;
            AssetType = assetType;
            this.onReleased = onReleased;
        }

        internal object Key { get; }
        internal Type AssetType { get; }
        internal int ReferenceCount;
        // Set when the last reference is released: handles to it become invalid.
        internal bool Released;
        internal bool IsDone;
        internal AsyncOperationStatus Status;
        internal object Result;
        internal Exception OperationException;

        internal void Finish(object result, Exception exception)
        {
            IsDone = true;
            Result = result;
            OperationException = exception;
            Status = exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            if (exception != null) Debug.LogError(exception.Message);
            if (completion == null) return;
            if (exception == null) completion.SetResult(result);
            else completion.SetException(exception);
        }

        internal Task<object> Task
        {
            get
            {
                if (completion == null)
                {
                    completion = new TaskCompletionSource<object>();
                    if (IsDone && OperationException == null) completion.SetResult(Result);
                    else if (IsDone) completion.SetException(OperationException);
                }
                return completion.Task;
            }
        }

        internal void Release()
        {
            if (--ReferenceCount > 0) return;
            Released = true;
            onReleased();
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly LoadOperation Operation;

        internal AsyncOperationHandle(LoadOperation operation) { Operation = operation; }

        public bool IsValid() => Operation != null && !Operation.Released;
        public bool IsDone => IsValid() && Operation.IsDone;
        public AsyncOperationStatus Status => IsValid() ? Operation.Status : AsyncOperationStatus.None;
        public TObject Result => IsValid() && Operation.Result is TObject result ? result : default;

        public Task<TObject> Task
        {
            get
            {
                if (!IsValid()) throw new InvalidOperationException("Attempting to use an invalid operation handle.");
                return Operation.Task.ContinueWith(t => (TObject)t.GetAwaiter().GetResult(), TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        // Finishes the load now and returns its asset (null when it failed).
        public TObject WaitForCompletion()
        {
            if (!IsValid()) throw new InvalidOperationException("Attempting to use an invalid operation handle.");
            Addressables.Complete(Operation);
            return Result;
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => IsValid() && !Operation.IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    // The result of loading a scene through Addressables. Nothing loads scenes this way here; the game only imports
    // the namespace.
    public struct SceneInstance { }
}
