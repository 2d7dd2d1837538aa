// Stands in for Unity Addressables (UnityEngine.AddressableAssets): assets loaded by key through asynchronous,
// reference-counted operations. There are no content catalogs here: the host or a test registers each asset under
// its key with Addressables.RegisterAsset. A load finishes at the start of the next frame (or at once when the key
// is already loaded and not yet released, or on WaitForCompletion); an unknown key, or an asset of another type,
// fails.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<object, object> registry = new Dictionary<object, object>();
        static readonly Dictionary<(object, Type), LoadOperation> loaded = new Dictionary<(object, Type), LoadOperation>();

        static Addressables()
        {
            HostLoop.Resetting += () =>
            {
                registry.Clear();
                loaded.Clear();
            };
        }

        // Host-facing: makes `asset` loadable under `key`.
        public static void RegisterAsset(object key, object asset) => registry[key] = asset;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (key is AssetReference reference) key = reference.RuntimeKey;
            var id = (key, typeof(TObject));
            if (key == null || !loaded.TryGetValue(id, out LoadOperation op))
            {
                op = new LoadOperation(key, typeof(TObject), () => loaded.Remove(id));
                if (key != null) loaded[id] = op;
                LoadOperation started = op;
                HostLoop.AtNextFrame(() => Complete(started));
            }
            op.ReferenceCount++;
            return new AsyncOperationHandle<TObject>(op);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Attempting to release an invalid operation handle.");
                return;
            }
            handle.Operation.Release();
        }

        internal static void Complete(LoadOperation op)
        {
            if (op.IsDone || op.Released) return;
            if (op.Key != null && registry.TryGetValue(op.Key, out object asset) && op.AssetType.IsInstanceOfType(asset))
                op.Finish(asset, null);
            else
                op.Finish(null, new InvalidKeyException("No asset of type " + op.AssetType.Name + " is registered under key '" + op.Key + "'."));
        }
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(string message) : base(message) { }
    }

    // A reference to an addressable asset by its key, set in the inspector (or by the host through the constructor).
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        LoadOperation operation;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }

        public virtual object RuntimeKey => m_AssetGUID;

        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            operation = handle.Operation;
            return handle;
        }

        public virtual void ReleaseAsset()
        {
            if (operation == null || operation.Released) return;
            operation.Release();
            operation = null;
        }
    }
}
