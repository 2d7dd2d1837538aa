/*
 * Wraps an Addressables AssetReference so that one load handle is kept and reused. LoadSync and
 * LoadAsync share the same handle state, and Release frees the handle and clears it so a later
 * call loads the asset again.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Mortal.Core
{
    [Serializable]
    public class AssetReferenceCache<T> where T : UnityEngine.Object
    {
        [SerializeField] private AssetReference _reference;

        [NonSerialized]
        private AsyncOperationHandle<T> _handle;

        /// <summary>
        /// Marks that _handle holds a handle from LoadAssetAsync; Release resets both fields
        /// together.
        /// </summary>
        [NonSerialized]
        private bool _hasHandle;

        public AssetReference Reference => _reference;

        public bool IsLoaded => _hasHandle && _handle.IsValid() && _handle.Status == AsyncOperationStatus.Succeeded;

        public T Asset => IsLoaded ? _handle.Result : null;

        public T LoadSync()
        {
            // A handle that is still valid is reused instead of loading again; if it has become
            // invalid, the flag is cleared and a new load starts below.
            if (_hasHandle)
            {
                if (_handle.IsValid())
                {
                    return _handle.WaitForCompletion();
                }
                _hasHandle = false;
            }

            // Returns null without loading when no reference is set or its runtime key is not
            // valid.
            if (_reference == null || !_reference.RuntimeKeyIsValid())
            {
                return null;
            }

            _handle = _reference.LoadAssetAsync<T>();
            _hasHandle = true;
            // In both load methods a failed load releases and clears the handle before rethrowing,
            // so the next call starts a fresh load.
            try
            {
                return _handle.WaitForCompletion();
            }
            catch
            {
                Release();
                throw;
            }
        }

        public async Task<T> LoadAsync()
        {
            if (_hasHandle)
            {
                if (_handle.IsValid())
                {
                    // Callers await the same handle, so a second call made while the first is
                    // still running shares that one load.
                    return await _handle.Task;
                }
                _hasHandle = false;
            }

            if (_reference == null || !_reference.RuntimeKeyIsValid())
            {
                return null;
            }

            _handle = _reference.LoadAssetAsync<T>();
            _hasHandle = true;
            try
            {
                return await _handle.Task;
            }
            catch
            {
                Release();
                throw;
            }
        }

        public void Release()
        {
            if (!_hasHandle)
            {
                return;
            }

            if (_handle.IsValid())
            {
                Addressables.Release(_handle);
            }

            _handle = default;
            _hasHandle = false;
        }
    }
}
