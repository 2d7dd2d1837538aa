/*
 * Loads sprites through Addressables in a coroutine, in two passes. The first pass maps each
 * mapping item's value to an address through the collection data; the second uses every collection
 * entry's own address key. Loads run one at a time. Successful handles are kept until OnDestroy
 * releases them, while failed handles are released at once.
 */
using System.Collections;
using System.Collections.Generic;
using OBB.Framework.Data;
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
        /// Holds only handles whose load succeeded, so their sprites stay loaded until OnDestroy
        /// releases each one.
        /// </summary>
        private List<AsyncOperationHandle<Sprite>> _operationList;

        private void OnDestroy()
        {
            foreach (var async in _operationList)
            {
                 Addressables.Release(async);
            }
        }
        /// <summary>
        /// 1. 測試 mapping column
        /// </summary>
        private IEnumerator Start()
        {
            _operationList = new List<AsyncOperationHandle<Sprite>>();

            foreach (var item in _mapping.Items)
            {
                string key = item.Value;
                string addressKey = _data.GetByKey(key);
                // A null result means the collection has no address for this key; the item is
                // skipped with a warning and nothing is loaded.
                if (addressKey == null)
                {
                    Debug.LogWarning("找不到 Addressable key: " + key);
                    continue;
                }

                AsyncOperationHandle<Sprite> op = Addressables.LoadAssetAsync<Sprite>(addressKey);

                // A handle that is already complete is not yielded, so it is handled in the same
                // frame without waiting.
                if(!op.IsDone)
                    yield return op;

                if (op.Status == AsyncOperationStatus.Succeeded)
                {
                    Debug.Log("success load sprite: " + op.Result.name);
                    _operationList.Add(op);
                }
                else
                {
                    Debug.LogWarning(item.name +" 找不到資源 key:" + addressKey );
                    // Failed handles are released here because they never enter the list that
                    // OnDestroy releases.
                    Addressables.Release(op);
                }
            }

            // 2. 測試 addressable collection
            foreach (var item in _data.Data)
            {
                string addressKey = item.AddressKey;
                
                AsyncOperationHandle<Sprite> op = Addressables.LoadAssetAsync<Sprite>(addressKey);

                if(!op.IsDone)
                    yield return op;

                if (op.Status == AsyncOperationStatus.Succeeded)
                {
                    Debug.Log("success load sprite: " + op.Result.name);
                    _operationList.Add(op);
                }
                else
                {
                    Debug.LogWarning(item.name +" 找不到資源 key:" + addressKey );
                    Addressables.Release(op);
                }
            }
            
            // Logged only after both passes have finished every load.
            Debug.Log("load complete");
        }
    }
}
