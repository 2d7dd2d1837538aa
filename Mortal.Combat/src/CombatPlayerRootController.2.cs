/*
 * Drives a player's combat animations by sending each action to one of two child character
 * controllers, a sprite one and a model one, picked per action from the entries in _animData. Each
 * action looks up its state key, calls ResetAnimItem so only the matching child object is active,
 * then yields to that child's coroutine of the same name. Most actions end with SetIdle(true),
 * which repeats the lookup for the Idle key and may switch the visible child again. Setup must run
 * first so both children hold the same source, target and stat before either plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using NaughtyAttributes;

namespace Mortal.Combat
{
    public class CombatPlayerRootController : CombatCharacterController
    {
        /// <summary>
        /// Table of animation entries looked up by state key; each entry's Type decides whether the
        /// sprite or the model child plays it.
        /// </summary>
        [SerializeField] private CombatPlayerAnimationData _animData;
        /// <summary>
        /// Both children are configured in Setup, but only one is active at a time, as chosen by
        /// ResetAnimItem.
        /// </summary>
        [SerializeField] private CombatCharacterController _spriteAnimation;
        [SerializeField] private CombatCharacterController _maxModelAnimation;

        /// <summary>
        /// Keys passed to _animData.GetByKey; a key with no entry makes the matching action do
        /// nothing, without even a return to idle.
        /// </summary>
        private const string IDLE_STATE = "Idle";
        private const string CURSE_1_STATE = "Curse1";
        private const string ATTACK_1_STATE = "Attack1";
        private const string WEAPON_1_STATE = "Weapon1";
        private const string ULTIMATE_1_STATE = "Ultimate1";
        private const string ULTIMATE_2_STATE = "Ultimate2";
        private const string BLOCK_1_STATE = "Block1";
        private const string PARRY_STATE = "Parry";
        private const string DIE_1_STATE = "Die1";
        private const string DIE_2_STATE = "Die2";
        private const string DODGE_STATE = "Dodge";
        private const string HURT_1_STATE = "Hurt1";
        private const string ULTIMATECOMP_STATE = "UltimateComp";

        #region Test Method

        /// <summary>
        /// Inspector buttons from NaughtyAttributes that start the actions in the editor with fixed
        /// arguments: one zero-damage hit, isHit true and no override unless one is named.
        /// </summary>
        [Button("Test - Hurt")]
        private void TestHurt()
        {
            StartCoroutine(Hurt());
        }

        [Button("Test - Dodge")]
        private void TestDodge()
        {
            StartCoroutine(Dodge());
        }

        [Button("Test - Block")]
        private void TestBlock()
        {
            StartCoroutine(Block(1));
        }

        [Button("Test - Die")]
        private void TestDie()
        {
            StartCoroutine(Die(1));
        }

        [Button("Test - Attack")]
        private void TestAttack()
        {
            StartCoroutine(Attack(new int[1], true, ""));
        }

        [Button("Test - Attack3")]
        private void TestAttack3()
        {
            // A non-empty override replaces the Attack1 lookup, so the "Attack3" entry's Type
            // picks the child, and the child also receives "Attack3".
            StartCoroutine(Attack(new int[1], true, "Attack3"));
        }

        [Button("Test - Weapon")]
        private void TestWeapon()
        {
            StartCoroutine(Weapon(0, true, ""));
        }

        [Button("Test - Ultimate1")]
        private void TestUltimate1()
        {
            StartCoroutine(Ultimate(new int[1], true, ""));
        }

        [Button("Test - Ultimate2")]
        private void TestUltimate2()
        {
            StartCoroutine(Ultimate(new int[1], true, ""));
        }
        #endregion

        /// <summary>
        /// The player root always reports facing right, whatever the base class uses this for.
        /// </summary>
        protected override bool RightDirection
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Base setup runs first, then both children get identical arguments so whichever child an
        /// action selects is ready to play.
        /// </summary>
        public override void Setup(CombatActionController sourceAction, CombatActionController targetAction, CombatStat stat)
        {
            base.Setup(sourceAction, targetAction, stat);
            _spriteAnimation.Setup(sourceAction, targetAction, stat);
            _maxModelAnimation.Setup(sourceAction, targetAction, stat);
            // Shows the idle pose at once, which also activates the child that owns the Idle
            // entry.
            SetIdle(true);
        }

        /// <summary>
        /// Activates the child that owns the Idle entry and hides the other, then forwards the
        /// flag; with no Idle entry both children keep their current visibility.
        /// </summary>
        public override void SetIdle(bool idle)
        {
            var item = _animData.GetByKey(IDLE_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                GetAnimationController(item).SetIdle(idle);
            }
        }

        public override void SetWeak(bool weak)
        {
        }        

        /// <summary>
        /// Asks only the child that owns the Idle entry, not the child that played the last action;
        /// returns false when there is no Idle entry.
        /// </summary>
        public override bool CheckAnimationProcessing()
        {
            var item = _animData.GetByKey(IDLE_STATE);
            return item != null && GetAnimationController(item).CheckAnimationProcessing();
        }

        public override IEnumerator Hurt()
        {
            var item = _animData.GetByKey(HURT_1_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.Hurt();
                // After the hurt clip, idle is restored only while the source action is alive, so
                // a lethal hit keeps the hurt pose for a Die call to take over.
                if (!_sourceAction.IsDead)
                {
                    SetIdle(true);
                }
            }
        }

        public override IEnumerator Block(int index)
        {
            var item = _animData.GetByKey(BLOCK_1_STATE);
            if(item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.Block(index);
                // Same rule as Hurt: a dead combatant is not put back to idle after blocking.
                if (!_sourceAction.IsDead)
                {
                    SetIdle(true);
                }
            }
        }

        public override IEnumerator Parry()
        {
            var item = _animData.GetByKey(PARRY_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.Parry();
                // Parry, Dodge, Curse and the attack actions return to idle unconditionally once
                // the child's coroutine finishes.
                SetIdle(true);
            }
        }

        public override IEnumerator Dodge()
        {
            var item = _animData.GetByKey(DODGE_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.Dodge();
                SetIdle(true);
            }
        }

        public override IEnumerator Curse(int index)
        {
            var item = _animData.GetByKey(CURSE_1_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.Curse(index);
                SetIdle(true);
            }
        }

        public override IEnumerator Attack(int[] damage, bool isHit, string overrideAnim)
        {
            // The hit flag and damage are also stored on the root, not only passed to the child,
            // so state read from the root agrees with what the child plays.
            _isHit = isHit;
            _damageArray = damage;
            var item = _animData.GetByKey(ATTACK_1_STATE);
            // The override wins even if its key is missing, in which case item is null and nothing
            // plays.
            if (!string.IsNullOrEmpty(overrideAnim))
            {
                item = _animData.GetByKey(overrideAnim);
            }

            if (item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.Attack(damage, isHit, overrideAnim);
                SetIdle(true);
            }
        }

        public override IEnumerator Weapon(int damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            // A single weapon damage is wrapped so _damageArray has the same shape as for attacks,
            // e.g. 12 becomes { 12 }.
            _damageArray = new int[] { damage };
            var item = _animData.GetByKey(WEAPON_1_STATE);
            if (!string.IsNullOrEmpty(overrideAnim))
            {
                item = _animData.GetByKey(overrideAnim);
            }

            if (item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.Weapon(damage, isHit, overrideAnim);
                SetIdle(true);
            }
        }

        public override IEnumerator Ultimate(int[] damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            _damageArray = damage;
            var item = _animData.GetByKey(ULTIMATE_1_STATE);
            if (!string.IsNullOrEmpty(overrideAnim))
            {
                item = _animData.GetByKey(overrideAnim);
            }

            if (item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.Ultimate(damage, isHit, overrideAnim);
                SetIdle(true);
            }
        }

        public override IEnumerator UltimateComp()
        {
            var item = _animData.GetByKey(ULTIMATECOMP_STATE);
            if (item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                yield return controller.UltimateComp();
                SetIdle(true);
            }
        }

        public override IEnumerator Die(int index)
        {
            var item = _animData.GetByKey(DIE_1_STATE);
            // Index 2 selects Die2; 1 and every other value, including 0 or negatives, select
            // Die1, and the child still receives the original index.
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

            if(item != null)
            {
                ResetAnimItem(item);
                var controller = GetAnimationController(item);
                // There is no SetIdle afterwards, so the death pose stays on screen.
                yield return controller.Die(index);
            }
        }

        /// <summary>
        /// Switches the child whose Type matches the entry, but does not activate or hide any child
        /// object; ResetAnimItem handles visibility.
        /// </summary>
        public void ChangeAnimState(CombatPlayerAnimationItem item)
        {
            // Repeating the current state is ignored, so re-entering a looping clip does not
            // restart it.
            if(_currentAnimState == item.AnimState)
            {
                return;
            }

            // The state is cached before the type check, so an entry with an unmatched Type still
            // counts as current and blocks a later call with the same state.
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

        private CombatCharacterController GetAnimationController(CombatPlayerAnimationItem item)
        {
            switch (item.Type)
            {
                case CombatPlayerRootType.Sprite:
                    return _spriteAnimation;
                case CombatPlayerRootType.MaxModel:
                    return _maxModelAnimation;
                // Unmatched types fall back to the sprite child.
                default:
                    return _spriteAnimation;
            }
        }

        /// <summary>
        /// Hides both children first so exactly one is visible after a Sprite or MaxModel entry; an
        /// unmatched Type leaves both hidden even though GetAnimationController would return the
        /// sprite child.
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
