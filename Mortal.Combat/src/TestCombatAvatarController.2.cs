/*
 * Loads at startup, through Addressables, the four combat portrait sprites named by each level's
 * enemy avatar asset, one level and one key after another. Levels missing an enemy stat or an
 * avatar are logged and skipped. Successful handles are kept in _operationList so the sprites stay
 * loaded until OnDestroy releases them; failed handles are logged and released at once. Every load
 * is awaited before the next one starts, so the final log line marks the end of the whole pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Mortal.Combat
{
    /// <summary>
    /// Acts only as a load check: each loaded sprite is logged by name and assigned nowhere.
    /// </summary>
    public class TestCombatAvatarController : MonoBehaviour
    {
        [SerializeField] private CombatLevelConfig _config;
        /// <summary>
        /// Holds only handles whose load succeeded, so OnDestroy releases each of them once.
        /// </summary>
        private List<AsyncOperationHandle<Sprite>> _operationList;

        /// <summary>
        /// Returning IEnumerator makes Start a Unity coroutine, and each yield on a handle waits
        /// until that load ends.
        /// </summary>
        private IEnumerator Start()
        {
            _operationList = new List<AsyncOperationHandle<Sprite>>();

            foreach (var x in _config.List)
            {
                var stat = x.EnemyStat;
                if (stat == null)
                {
                    Debug.LogWarning("null empty data: " + x.name);
                    continue;
                }

                var avatar = stat.CombatAvatar;
                if (avatar == null)
                {
                    Debug.LogWarning("null avatar data: " + stat.name);
                    continue;
                }

                // 讀取
                var load = Addressables.LoadAssetAsync<Sprite>(avatar.NormalKey);
                yield return load;

                // Status is read after the yield, once the operation has finished; on success,
                // Result holds the sprite.
                if (load.Status == AsyncOperationStatus.Succeeded)
                {
                    var sprite = load.Result;
                    Debug.Log($"success load sprite: {sprite.name}");
                    _operationList.Add(load);
                }
                else
                {
                    // A failed handle is released here instead of being stored, so OnDestroy never
                    // sees it.
                    Debug.LogWarning($"圖片 {avatar.NormalKey} 未定義");
                    Addressables.Release(load);
                }

                // 讀取
                var load2 = Addressables.LoadAssetAsync<Sprite>(avatar.AttackKey);
                // The attack, hurt and defence keys repeat the same load, check and
                // keep-or-release steps.
                yield return load2;

                if (load2.Status == AsyncOperationStatus.Succeeded)
                {
                    var sprite = load2.Result;
                    Debug.Log($"success load sprite: {sprite.name}");
                    _operationList.Add(load2);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.AttackKey} 未定義");
                    Addressables.Release(load2);
                }

                // 讀取
                var load3 = Addressables.LoadAssetAsync<Sprite>(avatar.HurtKey);
                yield return load3;

                if (load3.Status == AsyncOperationStatus.Succeeded)
                {
                    var sprite = load3.Result;
                    Debug.Log($"success load sprite: {sprite.name}");
                    _operationList.Add(load3);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.HurtKey} 未定義");
                    Addressables.Release(load3);
                }

                // 讀取
                var load4 = Addressables.LoadAssetAsync<Sprite>(avatar.DefenceKey);
                yield return load4;

                if (load4.Status == AsyncOperationStatus.Succeeded)
                {
                    var sprite = load4.Result;
                    Debug.Log($"success load sprite: {sprite.name}");
                    _operationList.Add(load4);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.DefenceKey} 未定義");
                    Addressables.Release(load4);
                }
            }

            // Reached after every level has been processed, whatever the individual loads
            // returned.
            Debug.Log("load complete");
        }

        private void OnDestroy()
        {
            // After this, Addressables may unload the sprites.
            foreach (var x in _operationList)
            {
                Addressables.Release(x);
            }
        }
    }
}
