/*
 * An enemy combat character that loads its sprites through Addressables keys taken from its stat
 * and plays each action by switching Animator states. SetData runs after Setup: it loads four
 * sprites one after another, keeps the successful handles to release in OnDestroy, and copies the
 * VFX references from the stat into base-class fields. Each action calls SetAnimationStart, plays
 * a state and waits for the processing flag to clear. Attack, weapon, ultimate and die then also
 * drain the take-damage wait, and the first three return to Idle. Inspector buttons start some
 * actions directly.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;

namespace Mortal.Combat
{
    public class CombatEnemyController : CombatCharacterController
    {
        /// <summary>
        /// Passed to Animator.Play by name, so they must match state names in the assigned
        /// controller.
        /// </summary>
        private const string IDLE_STATE = "Idle";
        private const string AGAIN_STATE = "Again";
        private const string HURT_STATE = "Hurt";
        private const string ATTACK_STATE = "Attack";
        private const string WEAPON_STATE = "Weapon";
        private const string ULTIMATE_STATE = "Ultimate";
        private const string BLOCK_STATE = "Block";
        private const string DIE_STATE = "Die";
        private const string DODGE_STATE = "Dodge";

        private const string ULTIMATECOMP_STATE = "UltimateComp";



        /// <summary>
        /// Renderers filled by SetData; idle and charge share the normal sprite.
        /// </summary>
        [SerializeField]
        private SpriteRenderer _idleSprite;
        [SerializeField]
        private SpriteRenderer _attackSprite;
        [SerializeField]
        private SpriteRenderer _hurtSprite;
        [SerializeField]
        private SpriteRenderer _defenceSprite;
        [SerializeField]
        private SpriteRenderer _chargeSprite;
        [SerializeField]
        private Transform _ultimateVFXObject;
      
     
        /// <summary>
        /// Holds only handles whose load succeeded; failed handles are released at once.
        /// </summary>
        private List<AsyncOperationHandle<Sprite>> _operationList;

        [Button("Test - Die")]
        private void TestDie()
        {
            StartCoroutine(Die(1));
        }

        [Button("Test - Attack")]
        private void TestAttack()
        {
            // Runs an attack that lands with one 0-damage hit and no override animation.
            StartCoroutine(Attack(new int[] { 0 }, true,string.Empty));
        }

        [Button("Test - Weapon")]
        private void TestWeapon()
        {
            StartCoroutine(Weapon(0, true, string.Empty));
        }


        [Button("Test - Ultimate")]
        private void TestUltimate()
        {
            StartCoroutine(Ultimate(new int[] { 0 }, true, string.Empty));
        }


        #region 生命週期
        private void OnEnable()
        {
        }

        /// <summary>
        /// The null check covers a destroy before SetData created the list. Sprite references are
        /// cleared after their handles are released.
        /// </summary>
        private void OnDestroy()
        {
            if (_operationList is not null)
            {
                foreach (var item in _operationList)
                {
                    Addressables.Release(item);
                }
            }
            _idleSprite.sprite = null;
            _attackSprite.sprite = null;
            _hurtSprite.sprite = null;
            _defenceSprite.sprite = null;
            _chargeSprite.sprite = null;
        }

        public override void Setup(CombatActionController sourceAction, CombatActionController targetAction, CombatStat stat)
        {
            base.Setup(sourceAction, targetAction, stat);
        }

        public override IEnumerator SetData()
        {
            // With a null stat, nothing loads and the inspector values stay.
            if (_combatStat != null)
            {
                // New lists replace the inspector lists, so after SetData each holds one entry
                // from the stat. That makes 0 the only valid index for CreateIndexWeaponVFX and
                // CreateIndexUltimateVFX.
                _weaponEffectItem = new();
                _ultimateEffectItem = new();


                var avatar = _combatStat.CombatAvatar;
                _operationList = new();

                // Yields only when the load is not already done, so an asset that is ready
                // continues in the same frame.
                var op1 = Addressables.LoadAssetAsync<Sprite>(avatar.NormalKey);
                if (!op1.IsDone)
                {
                    yield return op1;
                }
                // On failure, it logs the key, releases the handle and leaves the renderer's
                // current sprite unchanged.
                if (op1.Status == AsyncOperationStatus.Succeeded)
                {
                    var sprite = op1.Result;
                    _idleSprite.sprite = sprite;
                    // One handle serves both renderers, so it is added to the list once.
                    _chargeSprite.sprite = sprite;
                    _operationList.Add(op1);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.NormalKey} 未定義");
                    Addressables.Release(op1);
                }

                var op2 = Addressables.LoadAssetAsync<Sprite>(avatar.AttackKey);
                if (!op2.IsDone)
                {
                    yield return op2;
                }
                if (op2.Status == AsyncOperationStatus.Succeeded)
                {
                    var sprite = op2.Result;
                    _attackSprite.sprite = sprite;
                    _operationList.Add(op2);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.AttackKey} 未定義");
                    Addressables.Release(op2);
                }

                var op3 = Addressables.LoadAssetAsync<Sprite>(avatar.HurtKey);
                if (!op3.IsDone)
                {
                    yield return op3;
                }
                if (op3.Status == AsyncOperationStatus.Succeeded)
                {
                    var sprite = op3.Result;
                    _hurtSprite.sprite = sprite;
                    _operationList.Add(op3);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.HurtKey} 未定義");
                    Addressables.Release(op3);
                }


                var op4 = Addressables.LoadAssetAsync<Sprite>(avatar.DefenceKey);
                if (!op4.IsDone)
                {
                    yield return op4;
                }
                if (op4.Status == AsyncOperationStatus.Succeeded)
                {
                    var sprite = op4.Result;
                    _defenceSprite.sprite = sprite;
                    _operationList.Add(op4);
                }
                else
                {
                    Debug.LogWarning($"圖片 {avatar.DefenceKey} 未定義");
                    Addressables.Release(op4);
                }

                _blockEffectPrefab = _combatStat.BlockVFX;
                _attackEffectItem = _combatStat.AttackEffectItem;
                _weaponEffectItem.Add(_combatStat.WeaponEffectItem);
                _ultimateEffectItem.Add(_combatStat.UltimateEffectItem);
      

                // Old children are removed only when the stat provides an effect; otherwise
                // existing children stay. Instantiate with false keeps the prefab's local
                // transform under the parent.
                if (_combatStat.CastUltimateVFX != null)
                {
                    foreach (Transform item in _ultimateVFXObject)
                    {
                        Destroy(item.gameObject);
                    }
                    Instantiate(_combatStat.CastUltimateVFX, _ultimateVFXObject, false);
                }
            }
        }
        #endregion



        #region 動畫
        public override IEnumerator Attack(int[] damage, bool isHit, string overrideAnim)
        {
            // Stored before the animation starts so TakeDamage and HandleDamage see this attack's
            // values while it plays.
            _isHit = isHit;
            _damageArray = damage;
       
            SetAnimationStart();
            ChangeAnimationState(ATTACK_STATE);
            // After the animation ends, it still drains _takeDamageTime before going back to Idle.
            yield return new WaitUntil(() => !_animationProcessing);
            yield return WaitForTakeDamageTime();
            ChangeAnimationState(IDLE_STATE);
        }

        public override IEnumerator Weapon(int damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            // A single hit is wrapped in a one-entry array so the shared damage code handles it
            // like the others.
            _damageArray = new int[] { damage };

            SetAnimationStart();
            ChangeAnimationState(WEAPON_STATE);
            yield return new WaitUntil(() => !_animationProcessing);
            yield return WaitForTakeDamageTime();
            ChangeAnimationState(IDLE_STATE);
        }

        public override IEnumerator Ultimate(int[] damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            _damageArray = damage;
          
            SetAnimationStart();
            ChangeAnimationState(ULTIMATE_STATE);
            yield return new WaitUntil(() => !_animationProcessing);
            yield return WaitForTakeDamageTime();
            ChangeAnimationState(IDLE_STATE);
        }


        /// <summary>
        /// Does not return to Idle, so the Die state stays as the final pose.
        /// </summary>
        public override IEnumerator Die(int index)
        {
            SetAnimationStart();
            ChangeAnimationState(DIE_STATE);
            yield return new WaitUntil(() => !_animationProcessing);
            yield return WaitForTakeDamageTime();
        }

        /// <summary>
        /// Unlike the attacks, it skips the take-damage wait.
        /// </summary>
        public override IEnumerator Again()
        {
            SetAnimationStart();
            ChangeAnimationState(AGAIN_STATE);
            yield return new WaitUntil(() => !_animationProcessing);
            ChangeAnimationState(IDLE_STATE);
        }

        public override IEnumerator Hurt()
        {
            // SetAnimationStart here resets this character's own _takeDamageTime, separate from
            // the attacker's.
            SetAnimationStart();
            ChangeAnimationState(HURT_STATE);
            yield return new WaitUntil(() => !_animationProcessing);
            // While _sourceAction reports IsDead, the Hurt state is left in place rather than
            // switching to Idle.
            if (!_sourceAction.IsDead)
            {
                ChangeAnimationState(IDLE_STATE);
            }
        }

        public override IEnumerator Dodge()
        {
            SetAnimationStart();
            ChangeAnimationState(DODGE_STATE);
            yield return new WaitUntil(() => !_animationProcessing);
            ChangeAnimationState(IDLE_STATE);
        }


        public override IEnumerator Block(int index)
        {
            SetAnimationStart();
            ChangeAnimationState(BLOCK_STATE);
            yield return new WaitUntil(() => !_animationProcessing);
            // The same IsDead rule as Hurt keeps the Block state rather than going back to Idle.
            if (!_sourceAction.IsDead)
            {
                ChangeAnimationState(IDLE_STATE);
            }
        }

        /// <summary>
        /// Returns to Idle straight after the state ends, with no take-damage wait.
        /// </summary>
        public override IEnumerator UltimateComp()
        {
            SetAnimationStart();
            ChangeAnimationState(ULTIMATECOMP_STATE);

            yield return new WaitUntil(() => !_animationProcessing);
            ChangeAnimationState(IDLE_STATE);
        }
        #endregion
    }
}
