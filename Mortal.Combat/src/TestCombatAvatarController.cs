/*
 * Loads every enemy portrait sprite named by a level config through Addressables, one after
 * another, to check that each key resolves. Start walks the config's levels and skips those
 * without enemy stats or avatar data. For each of the four keys it waits for the load, then either
 * logs the sprite name and keeps the handle, or logs a warning and releases the handle at once.
 * Kept handles stay in _operationList until OnDestroy releases them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Mortal.Combat
{
    public class TestCombatAvatarController : MonoBehaviour
    {
        [SerializeField] private CombatLevelConfig _config;

        private List<AsyncOperationHandle<Sprite>> _operationList;
        
        /// <summary>
        /// Runs as a coroutine, so each yield waits for one load to finish before the next starts.
        /// The list is created here and read by OnDestroy.
        /// </summary>
        private IEnumerator Start()
        {
            _operationList = new List<AsyncOperationHandle<Sprite>>();

            // Levels are handled in config order; a missing stat or avatar only logs a warning and
            // moves on to the next level.
            foreach (var level in _config.List)
            {
                var stat = level.EnemyStat;
                if (stat == null)
                {
                    Debug.LogWarning("null empty data: " + level.name);
                    continue;
                }

                var avatar = stat.CombatAvatar;
                if (avatar == null)
                {
                    Debug.LogWarning("null avatar data: " + stat.name);
                    continue;
                }

                var loadNormalSpriteHandle = Addressables.LoadAssetAsync<Sprite>(avatar.NormalKey);
                yield return loadNormalSpriteHandle;

                if (loadNormalSpriteHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    var result = loadNormalSpriteHandle.Result;
                    Debug.Log("success load sprite: " + result.name);
                    _operationList.Add(loadNormalSpriteHandle);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.NormalKey} 未定義");

                    // A failed handle is released at once and never enters the list, so OnDestroy
                    // releases each kept handle exactly once.
                    Addressables.Release(loadNormalSpriteHandle);
                }

                //攻擊
                var loadAtkSpriteHandle = Addressables.LoadAssetAsync<Sprite>(avatar.AttackKey);
                yield return loadAtkSpriteHandle;

                if (loadAtkSpriteHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    var result = loadAtkSpriteHandle.Result;
                    Debug.Log("success load sprite: " + result.name);
                    _operationList.Add(loadAtkSpriteHandle);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.AttackKey} 未定義");

                    Addressables.Release(loadAtkSpriteHandle);
                }

                //受傷
                var loadHurtSpriteHandle = Addressables.LoadAssetAsync<Sprite>(avatar.HurtKey);
                yield return loadHurtSpriteHandle;

                if (loadHurtSpriteHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    var result = loadHurtSpriteHandle.Result;
                    Debug.Log("success load sprite: " + result.name);
                    _operationList.Add(loadHurtSpriteHandle);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.HurtKey} 未定義");

                    Addressables.Release(loadHurtSpriteHandle);
                }

                //防禦
                var loadDefSpriteHandle = Addressables.LoadAssetAsync<Sprite>(avatar.DefenceKey);
                yield return loadDefSpriteHandle;

                if (loadDefSpriteHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    var result = loadDefSpriteHandle.Result;
                    Debug.Log("success load sprite: " + result.name);
                    _operationList.Add(loadDefSpriteHandle);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.DefenceKey} 未定義");

                    Addressables.Release(loadDefSpriteHandle);
                }
            }
            
            // Reached after every level has been tried, whether or not its loads succeeded.
            Debug.Log("load complete");
        }

        /// <summary>
        /// Releases every successful load from Start, freeing the sprites it kept.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var handle in _operationList)
            {
                Addressables.Release(handle);
            }
        }
    }
}
