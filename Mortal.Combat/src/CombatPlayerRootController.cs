/*
 * Acts as a single player combat character that forwards each action to one of two child
 * controllers, a sprite one and a MaxModel one. Before each action, _animData is looked up by
 * state key to get an item whose Type picks the child. ResetAnimItem then shows only that child's
 * GameObject, and the matching child coroutine runs to completion. Most actions then call SetIdle,
 * which looks up the Idle item and may switch the visible child back. Setup must run first, so
 * that both children receive the same source, target and stat as this root.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    public class CombatPlayerRootController : CombatCharacterController
    {
        /// <summary>
        /// Keys looked up in _animData, not animator states on this object. The item found for a
        /// key decides which child plays it.
        /// </summary>
        const string IDLE_STATE = "Idle";
        const string CURSE_1_STATE = "Curse1";
        const string ATTACK_1_STATE = "Attack1";
        const string WEAPON_1_STATE = "Weapon1";
        const string ULTIMATE_1_STATE = "Ultimate1";
        const string ULTIMATE_2_STATE = "Ultimate2";
        const string BLOCK_1_STATE = "Block1";
        const string PARRY_STATE = "Parry";
        const string DIE_1_STATE = "Die1";
        const string DIE_2_STATE = "Die2";
        const string DODGE_STATE = "Dodge";

        const string HURT_1_STATE = "Hurt1";

        const string ULTIMATECOMP_STATE = "UltimateComp";

        /// <summary>
        /// Maps state keys to items carrying a Type and an AnimState. A key with no entry makes
        /// that action do nothing.
        /// </summary>
        [SerializeField]
        private CombatPlayerAnimationData _animData;

        /// <summary>
        /// Child controllers are activated and deactivated by ResetAnimItem, so only one of them is
        /// visible at a time.
        /// </summary>
        [SerializeField]
        private CombatCharacterController _spriteAnimation;

        [SerializeField]
        private CombatCharacterController _maxModelAnimation;

        /// <summary>
        /// Inspector test buttons. They go through this root, so the child controller is chosen
        /// just as in combat.
        /// </summary>
        [Button("Test - Hurt", EButtonEnableMode.Always)]
        private void TestHurt()
        {
            StartCoroutine(Hurt());
        }

        [Button("Test - Dodge", EButtonEnableMode.Always)]
        private void TestDodge()
        {
            StartCoroutine(Dodge());
        }

        [Button("Test - Block", EButtonEnableMode.Always)]
        private void TestBlock()
        {
            StartCoroutine(Block(1));
        }

        [Button("Test - Die", EButtonEnableMode.Always)]
        private void TestDie()
        {
            StartCoroutine(Die(1));
        }

        [Button("Test - Attack", EButtonEnableMode.Always)]
        private void TestAttack()
        {
            StartCoroutine(Attack(new int[1], true, ""));
        }


        [Button("Test - Attack3", EButtonEnableMode.Always)]
        private void TestAttack3()
        {
            StartCoroutine(Attack(new int[1], true, "Attack3"));
        }

        [Button("Test - Weapon", EButtonEnableMode.Always)]
        private void TestWeapon()
        {
            StartCoroutine(Weapon(0, true, ""));
        }

        [Button("Test - Ultimate1", EButtonEnableMode.Always)]
        private void TestUltimate1()
        {
            StartCoroutine(Ultimate(new int[1], true, ""));
        }

        [Button("Test - Ultimate2", EButtonEnableMode.Always)]
        private void TestUltimate2()
        {
            StartCoroutine(Ultimate(new int[1], true, ""));
        }


        protected override bool RightDirection => true;

        /// <summary>
        /// Sets up both children even though only one is visible at a time, so either can play any
        /// later action. It ends in the idle pose.
        /// </summary>
        public override void Setup(CombatActionController sourceAction, CombatActionController targetAction, CombatStat stat)
        {
            base.Setup(sourceAction, targetAction, stat);
            _spriteAnimation.Setup(sourceAction, targetAction, stat);
            _maxModelAnimation.Setup(sourceAction, targetAction, stat);
            SetIdle(true);
        }

        /// <summary>
        /// Activates whichever child the Idle item names and forwards the flag. With no Idle entry,
        /// nothing happens.
        /// </summary>
        public override void SetIdle(bool idle)
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(IDLE_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);

                anim.SetIdle(idle);

            }
        }

        public override void SetWeak(bool weak)
        {
        }

        /// <summary>
        /// Reports only the child that the Idle item maps to, even if another child played the last
        /// action. With no Idle entry it reports false.
        /// </summary>
        public override bool CheckAnimationProcessing()
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(IDLE_STATE);
            if (item == null)
            {
                return false;
            }

            return GetAnimationController(item).CheckAnimationProcessing();
        }

        /// <summary>
        /// Only Hurt1 is looked up here. The child picks its own hurt variant. The root returns to
        /// idle only if the source action is still alive.
        /// </summary>
        public override IEnumerator Hurt()
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(HURT_1_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Hurt();

                if (!_sourceAction.IsDead)
                {
                    SetIdle(true);
                }
            }                               

        }

        /// <summary>
        /// Passes index through to the child, while the lookup always uses Block1.
        /// </summary>
        public override IEnumerator Block(int index)
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(BLOCK_1_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Block(index);

                if (!_sourceAction.IsDead)
                {
                    SetIdle(true);
                }
            }
        }

        /// <summary>
        /// Parry returns to idle whether or not the source is dead.
        /// </summary>
        public override IEnumerator Parry()
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(PARRY_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Parry();
                SetIdle(true);
            }

        }


        public override IEnumerator Dodge()
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(DODGE_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Dodge();
                SetIdle(true);
            }

        }

        /// <summary>
        /// After the child's Curse, which includes its own damage wait, the root switches to idle.
        /// </summary>
        public override IEnumerator Curse(int index)
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(CURSE_1_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Curse(index);

                SetIdle(true);
            }

        }

        /// <summary>
        /// An overrideAnim such as "Attack3" replaces the Attack1 lookup entirely. If _animData has
        /// no item for it, nothing plays and the method ends at once. The same override string is
        /// also passed to the child as its animator state. Hit and damage are stored here and on
        /// the child.
        /// </summary>
        public override IEnumerator Attack(int[] damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            _damageArray = damage;

            CombatPlayerAnimationItem item = _animData.GetByKey(ATTACK_1_STATE);
            if (!string.IsNullOrEmpty(overrideAnim))
            {
                item = _animData.GetByKey(overrideAnim);
            }

            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Attack(damage, isHit, overrideAnim);

                SetIdle(true);
            }

        }

        public override IEnumerator Weapon(int damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            // Wraps the single damage value, as the child does.
            _damageArray = new[] { damage };

            CombatPlayerAnimationItem item = _animData.GetByKey(WEAPON_1_STATE);
            if (!string.IsNullOrEmpty(overrideAnim))
            {
                item = _animData.GetByKey(overrideAnim);
            }

            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Weapon(damage, isHit, overrideAnim);

                SetIdle(true);
            }

        }

        /// <summary>
        /// Uses the same override lookup as Attack, with Ultimate1 as the default key.
        /// </summary>
        public override IEnumerator Ultimate(int[] damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            _damageArray = damage;

            CombatPlayerAnimationItem item = _animData.GetByKey(ULTIMATE_1_STATE);
            if (!string.IsNullOrEmpty(overrideAnim))
            {
                item = _animData.GetByKey(overrideAnim);
            }

            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Ultimate(damage, isHit, overrideAnim);

                SetIdle(true);
            }

        }

        public override IEnumerator UltimateComp()
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(ULTIMATECOMP_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.UltimateComp();

                SetIdle(true);
            }

        }


        /// <summary>
        /// Index 2 looks up Die2, and every other index looks up Die1. Index is also passed to the
        /// child. There is no SetIdle afterwards, so the death pose stays.
        /// </summary>
        public override IEnumerator Die(int index)
        {
            CombatPlayerAnimationItem item = _animData.GetByKey(DIE_1_STATE);
            switch (index)
            {
                case 1:
                    item = _animData.GetByKey(DIE_1_STATE);
                    break;
                case 2:
                    item = _animData.GetByKey(DIE_2_STATE);
                    break;
                default:
                    item = _animData.GetByKey(DIE_1_STATE);
                    break;
            }

            if (item != null)
            {
                ResetAnimItem(item);
                CombatCharacterController anim = GetAnimationController(item);
                yield return anim.Die(index);
            }
        }

        /// <summary>
        /// Returns early if the item's AnimState equals the last state sent. This routes the state
        /// to the matching child without changing which child is active. A child still hidden by
        /// ResetAnimItem stays hidden.
        /// </summary>
        public void ChangeAnimState(CombatPlayerAnimationItem item)
        {
            if (_currentAnimState == item.AnimState)
            {
                return;
            }

            _currentAnimState = item.AnimState;
            switch (item.Type)
            {
                case CombatPlayerRootType.Sprite:
                    _spriteAnimation.ChangeAnimationState(item.AnimState);
                    break;
                case CombatPlayerRootType.MaxModel:
                    _maxModelAnimation.ChangeAnimationState(item.AnimState);
                    break;
            }
        }

        /// <summary>
        /// Any Type other than MaxModel falls back to the sprite child.
        /// </summary>
        private CombatCharacterController GetAnimationController(CombatPlayerAnimationItem item)
        {
            switch (item.Type)
            {
                case CombatPlayerRootType.Sprite:
                    return _spriteAnimation;

                case CombatPlayerRootType.MaxModel:
                    return _maxModelAnimation;

                default:
                    return _spriteAnimation;
            }
        }

        /// <summary>
        /// Deactivates both children first, so at most one is active after the call. A Type other
        /// than Sprite or MaxModel leaves both inactive.
        /// </summary>
        private void ResetAnimItem(CombatPlayerAnimationItem item)
        {
            _spriteAnimation.gameObject.SetActive(false);
            _maxModelAnimation.gameObject.SetActive(false);

            switch (item.Type)
            {
                case CombatPlayerRootType.Sprite:
                    _spriteAnimation.gameObject.SetActive(true);
                    break;
                case CombatPlayerRootType.MaxModel:
                    _maxModelAnimation.gameObject.SetActive(true);
                    break;
            }
        }
    }
}
