/*
 * Test component that loads sprites through Addressables one after another when it starts. It
 * first resolves each story mapping item's value through AddressableCollectionData, honoring the
 * current language, then loads every entry's default address directly. Handles of successful loads
 * are kept and released in OnDestroy, and failed loads are released at once.
 */
using OBB.Framework.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Mortal.Core
{
    public class TestLoadAddressableController : MonoBehaviour
    {
        [SerializeField] private StoryMappingConfigItem _mapping;
        [SerializeField] private AddressableCollectionData _data;

        /// <summary>
        /// Created in Start and holds only the handles of successful loads, each of which OnDestroy
        /// releases once.
        /// </summary>
        List<AsyncOperationHandle<Sprite>> _operationList;

        private void OnDestroy()
        {
            foreach (var op in _operationList)
            {
                Addressables.Release(op);
            }
        }

        /// <summary>
        /// Running as a coroutine lets each load finish before the next one begins.
        /// </summary>
        IEnumerator Start()
        {
            _operationList = new List<AsyncOperationHandle<Sprite>>();
            foreach (var item in _mapping.Items)
            {
                var key = item.Value;
                var addressKey = _data.GetByKey(key);
                // A null result means no AddressableData has this Key, so the item is skipped
                // without loading.
                if (addressKey == null)
                {
                    Debug.LogWarning("找不到 Addressable key: " + key);
                    continue;
                }

                AsyncOperationHandle<Sprite> op = Addressables.LoadAssetAsync<Sprite>(addressKey);

                // op.IsDone 一定是 false，除非物件原本就在 cache 裡
                if (!op.IsDone)
                    yield return op;

                if (op.Status == AsyncOperationStatus.Succeeded)
                {
                    Debug.Log("success load sprite: " + op.Result.name);
                    _operationList.Add(op);
                }
                else
                {
                    Debug.LogWarning(item.name + " 找不到資源 key:" + addressKey);
                    // A failed handle is released here because it is never added to the list.
                    Addressables.Release(op);
                }
            }

            foreach (var item in _data.Data)
            {
                // Uses the default AddressKey and ignores language overrides.
                var key = item.AddressKey;
                AsyncOperationHandle<Sprite> op = Addressables.LoadAssetAsync<Sprite>(key);

                // op.IsDone 一定是 false，除非物件原本就在 cache 裡
                if (!op.IsDone)
                    yield return op;

                if (op.Status == AsyncOperationStatus.Succeeded)
                {
                    Debug.Log("success load sprite: " + op.Result.name);
                    _operationList.Add(op);

                }
                else
                {
                    Debug.LogWarning($"{item.name} 找不到資源 key:{key}");
                    Addressables.Release(op);
                }
            }

            Debug.Log("load complete");
        }
    }
}
