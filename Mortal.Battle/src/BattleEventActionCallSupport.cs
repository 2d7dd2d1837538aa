/*
 * Runs a scripted support attack as a coroutine. It spawns a support actor, aims it at the nearest
 * valid target or at a configured position, and can line enemies up along the throw path. It then
 * waits for the actor's OnThrow event, or a timeout, before launching a projectile weapon. The
 * camera focuses on the actor, follows the projectile until the projectile goes inactive or the
 * follow time runs out, and then either returns to the actor or is released. Every exit after
 * BeginEventLock calls EndEventLock, except the _keepFocus exit, which leaves the camera and the
 * lock for a later action.
 */
using System.Collections;
using DG.Tweening;
using Mortal.Core;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Battle
{
    // 呼叫支援角色：生成支援角色跑到指定位置 -> 攝影機對戶支援角色 -> 拋射武器飛刀 -> 支援角色消失
    // 丟擲動畫需呼叫 CharacterAttack 動畫事件，通知出手
    [CreateAssetMenu(menuName = "Mortal/戰役/事件/動作/呼叫支援角色", fileName = "CallSupport")]
    public class BattleEventActionCallSupport : BattleEventActionData
    {
        [Header("支援角色")]
        [SerializeField, Label("支援角色 Prefab")] private BattleSupportActor _actorPrefab;
        [SerializeField, Label("入場位置")] private BattleEventPosition _spawnPosition = new BattleEventPosition();
        [SerializeField, Label("演出結束後消失")] private bool _removeActor = true;
        /// <summary>
        /// Passed to actor.Leave both after refocusing and at the normal end.
        /// </summary>
        [SerializeField, ShowIf(nameof(_removeActor)), AllowNesting, Label("消失前等待秒數")] private float _removeDelay = 0.5f;

        [Header("拋射物")]
        [SerializeField, Label("拋射物 Prefab(飛刀/暗器類，不支援近戰武器)")] private Weapon _weaponPrefab;
        [SerializeField, Label("攻擊對象")] private WeaponTarget _weaponTarget = WeaponTarget.Enemy;
        [SerializeField, Label("傷害倍率")] private float _damageMultiplier = 1f;
        [SerializeField, Label("投擲目標")] private BattleSupportTargetType _targetType;
        /// <summary>
        /// Used when _targetType is not Nearest, or when no living targetable entity of the right
        /// team exists.
        /// </summary>
        [SerializeField, Label("指定位置(找不到攻擊目標時也會使用)")] private BattleEventPosition _targetPosition = new BattleEventPosition();

        [Header("敵人定位")]
        [SerializeField, Label("將範圍內敵人定位到拋射物路徑")] private bool _lineUpEnemies;
        [SerializeField, ShowIf(nameof(_lineUpEnemies)), Label("定位設定")] private BattleEnemyLineUpSettings _lineUpSettings = new BattleEnemyLineUpSettings();

        [Header("鏡頭")]
        [SerializeField, Label("鏡頭距離(0 = 沿用玩家鏡頭)")] private float _cameraDistance;
        /// <summary>
        /// Applied only through GetActorFocusOffset; projectile focus always uses Vector3.zero.
        /// </summary>
        [SerializeField, Label("角色焦點偏移(世界座標，拋射物焦點不套用)")] private Vector3 _actorFocusOffset = Vector3.zero;
        [SerializeField, Label("偏移 X 隨角色面向翻轉(以面向右為準)")] private bool _flipOffsetWithFacing = true;
        /// <summary>
        /// Counted from the first actor focus, and shortened by the enemy line-up move time when
        /// line-up is enabled.
        /// </summary>
        [SerializeField, Label("對焦角色後等待秒數")] private float _focusDelay = 1f;
        [SerializeField, Label("等待出手最長秒數")] private float _throwTimeout = 5f;
        [SerializeField, Label("追隨拋射物最長秒數")] private float _followDuration = 3f;
        [SerializeField, Label("拋射物結束後停留秒數")] private float _afterDelay = 0.5f;
        [SerializeField, Label("結束後鏡頭回到支援角色")] private bool _refocusActor;
        /// <summary>
        /// Shown only when refocusing without keeping focus, because the _keepFocus path exits
        /// before this wait.
        /// </summary>
        [SerializeField, ShowIf(EConditionOperator.And, nameof(_refocusActor), nameof(IsReleaseFocus)), AllowNesting, Label("回到支援角色後停留秒數")] private float _refocusDuration = 1.5f;
        [SerializeField, ShowIf(nameof(_refocusActor)), AllowNesting, Label("保持焦點不交還(玩家維持鎖定，需接續飛白結算等動作)")] private bool _keepFocus;

        /// <summary>
        /// Condition for NaughtyAttributes ShowIf on _refocusDuration.
        /// </summary>
        private bool IsReleaseFocus()
        {
            return !_keepFocus;
        }

        public override IEnumerator ExecuteRoutine()
        {
            // Checked before BeginEventLock, so this early exit leaves no lock or camera state to
            // undo.
            if (_actorPrefab == null || _weaponPrefab == null)
            {
                Debug.LogError($"[CallSupport] {name} 未設定支援角色或拋射物 Prefab");
                yield break;
            }

            GameLevelManager levelManager = GameLevelManager.Instance;
            if (levelManager.IsGameOver) yield break;

            BattleCameraDirector camera = BattleCameraDirector.Instance;
            // From here on, each exit path must call camera.Release and EndEventLock, or
            // deliberately hand them to a later action.
            levelManager.BeginEventLock();

            // 1. 生成支援角色
            Vector3 spawnPosition = _spawnPosition.Resolve();
            BattleSupportActor actor = Instantiate(_actorPrefab, spawnPosition, Quaternion.identity);
            UtilsClass.MoveToBattleScene(actor.gameObject);

            // 目標位置：投擲目標為最近敵人時就近尋找，找不到則使用指定位置
            Vector3 targetPosition = GetTargetPosition(actor.transform.position);
            actor.FaceTo(targetPosition);

            // 2. 攝影機先對焦到支援角色
            camera.Focus(actor.FocusPoint, _cameraDistance, GetActorFocusOffset(actor));

            // 3. 敵人定位：將範圍內的敵人歸位到拋射物路徑
            BattleEnemyLineUp lineUp = null;
            float lineUpOffset = 0f;
            if (_lineUpEnemies)
            {
                lineUp = new BattleEnemyLineUp(_lineUpSettings);
                lineUp.Collect(actor.transform.position);
                // The arrange coroutine runs to completion before the focus wait; the path length
                // comes from GetWeaponMaxDistance.
                yield return lineUp.Arrange(actor.LaunchPoint.position, targetPosition, GetWeaponMaxDistance(actor.LaunchPoint.position, targetPosition));
                // Assumes Arrange took MoveDuration. For example, with _focusDelay 1 and
                // MoveDuration 0.4 the next wait is 0.6 seconds; with MoveDuration 1.5, Mathf.Max
                // clamps the wait to 0.
                lineUpOffset = _lineUpSettings.MoveDuration;
            }

            // 對焦角色後等待(先扣除敵人定位已等待的時間)
            yield return new WaitForSeconds(Mathf.Max(0f, _focusDelay - lineUpOffset));

            // 4. 支援角色演出：丟擲動畫 -> 等待動畫事件通知出手
            bool thrown = false;
            // Kept in a variable so the same delegate instance can be unsubscribed afterwards.
            System.Action onThrow = () => thrown = true;
            actor.OnThrow += onThrow;
            actor.PlayThrow();

            float waited = 0f;
            // actor != null uses Unity's destroyed-object check, so the loop also stops if the
            // actor is destroyed during the throw animation.
            while (!thrown && waited < _throwTimeout && actor != null)
            {
                waited += Time.deltaTime;
                yield return null;
            }

            // Cleanup mirrors the normal ending, minus the projectile, when the actor disappeared
            // before throwing.
            if (actor == null)
            {
                lineUp?.ReleaseAll();
                camera.Release();
                levelManager.EndEventLock();
                yield break;
            }

            actor.OnThrow -= onThrow;
            // After a timeout the projectile is still launched; only a warning is logged.
            if (!thrown) Debug.LogWarning($"[CallSupport] {name} 等待出手逾時，請確認丟擲動畫有呼叫 CharacterAttack 動畫事件");

            // 5. 生成拋射物
            Weapon weapon = Launch(actor.LaunchPoint.position, targetPosition);

            // 6. 跟拍拋射物
            camera.Focus(weapon.transform, _cameraDistance, Vector3.zero);
            waited = 0f;
            // Follow ends as soon as the weapon object becomes inactive in the hierarchy, or after
            // _followDuration seconds, whichever comes first.
            while (weapon.gameObject.activeInHierarchy && waited < _followDuration)
            {
                waited += Time.deltaTime;
                yield return null;
            }

            // Lined-up enemies are released only after the projectile phase, so they hold position
            // while it flies.
            lineUp?.ReleaseAll();

            // 7. 停留片刻後結束；指定鏡頭焦點則交還玩家或停留
            yield return new WaitForSeconds(_afterDelay);

            // Refocus is skipped if the actor was destroyed during the projectile phase.
            if (_refocusActor && actor != null)
            {
                camera.Focus(actor.FocusPoint, _cameraDistance, GetActorFocusOffset(actor));
                // Leave starts before the refocus wait, so the actor may vanish while the camera
                // still holds on its focus point.
                if (_removeActor) actor.Leave(_removeDelay);

                // Exits with the camera still focused and the event lock still held.
                if (_keepFocus) yield break; // 飛白結算等下一個動作接手鏡頭與解鎖

                yield return new WaitForSeconds(_refocusDuration);
                camera.Release();
                levelManager.EndEventLock();
                yield break;
            }

            camera.Release();
            levelManager.EndEventLock();

            if (_removeActor && actor != null) actor.Leave(_removeDelay);
        }

        /// <summary>
        /// Flattens the target to launch height, creates the weapon through WeaponManager,
        /// activates and configures it, then calls Attack. For example, launch y 1.2 and target (5,
        /// 0, 3) aim at (5, 1.2, 3).
        /// </summary>
        private Weapon Launch(Vector3 launchPosition, Vector3 targetPosition)
        {
            // 飛刀必須保持在射出高度，否則會墜地消失
            targetPosition.y = launchPosition.y;

            GameObject weaponObj = WeaponManager.Instance.CreateWeapon(_weaponPrefab.gameObject, launchPosition);
            weaponObj.SetActive(true);
            Weapon weapon = weaponObj.GetComponent<Weapon>();
            weapon.DamageMultiplier = _damageMultiplier;
            weapon.WeaponTarget = _weaponTarget;
            // Leaves the weapon with no owning Character.
            weapon.Character = null;
            weapon.Attack(targetPosition);
            return weapon;
        }

        /// <summary>
        /// Mirrors the offset's X for a left-facing actor, so (0.5, 1, 0) becomes (-0.5, 1, 0).
        /// </summary>
        private Vector3 GetActorFocusOffset(BattleSupportActor actor)
        {
            Vector3 offset = _actorFocusOffset;
            if (_flipOffsetWithFacing && !actor.IsFacingRight) offset.x = -offset.x;
            return offset;
        }

        /// <summary>
        /// A KnifeWeapon prefab uses its own MaxDistance. Other weapons use the horizontal
        /// distance: launch (0, 2, 0) to target (3, 0, 4) gives 5.
        /// </summary>
        private float GetWeaponMaxDistance(Vector3 launchPosition, Vector3 targetPosition)
        {
            if (_weaponPrefab is KnifeWeapon knifeWeapon) return knifeWeapon.MaxDistance;

            launchPosition.y = targetPosition.y;
            return Vector3.Distance(launchPosition, targetPosition);
        }

        private Vector3 GetTargetPosition(Vector3 origin)
        {
            // Falls back to the fixed position when the type is not Nearest or no valid
            // target exists.
            if (_targetType == BattleSupportTargetType.Nearest && TryFindNearestTarget(origin, out Vector3 position)) return position;
            return _targetPosition.Resolve();
        }

        /// <summary>
        /// Scans all entities, skipping null, untargetable, wrong-team, non-Character or dead ones.
        /// Squared distances keep the ordering without a square root, and on ties the first entity
        /// found is kept.
        /// </summary>
        private bool TryFindNearestTarget(Vector3 origin, out Vector3 position)
        {
            // Left at zero when nothing matches; callers rely on the bool result instead.
            position = Vector3.zero;
            float nearestSqrDistance = float.MaxValue;
            bool found = false;

            foreach (Entity entity in EntityManager.Instance.AllEntities)
            {
                if (entity == null || !entity.CanTargeted || !IsTargetType(entity.CurrentType)) continue;

                Character character = entity.GetComponent<Character>();
                if (character == null || character.IsDead) continue;

                float sqrDistance = (entity.transform.position - origin).sqrMagnitude;
                if (sqrDistance >= nearestSqrDistance) continue;

                nearestSqrDistance = sqrDistance;
                position = entity.transform.position;
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Any WeaponTarget other than Enemy, Friend or Player matches both enemies and friends.
        /// </summary>
        private bool IsTargetType(EntityType type)
        {
            return _weaponTarget switch
            {
                WeaponTarget.Enemy => type == EntityType.Enemy,
                WeaponTarget.Friend => type == EntityType.Friend,
                WeaponTarget.Player => type == EntityType.Player,
                _ => type == EntityType.Enemy || type == EntityType.Friend,
            };
        }
    }
}
