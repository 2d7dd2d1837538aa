/*
 * Plays the player character's combat animations by switching named animator states through the
 * inherited ChangeAnimationState. Each action coroutine first calls SetAnimationStart, switches to
 * its state, then waits until the inherited _animationProcessing flag is false. Most actions then
 * return to Idle. Attack, Weapon, Ultimate, Curse and Die then also wait on WaitForTakeDamageTime,
 * so the caller resumes only after that wait. The inspector buttons start these coroutines on this
 * component for manual testing.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    public class CombatPlayerController : CombatCharacterController
    {
        /// <summary>
        /// These strings must match state names in the character's animator, because they are
        /// passed as-is to ChangeAnimationState.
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
        const string HURT_2_STATE = "Hurt2";
        const string HURT_3_STATE = "Hurt3";

        const string ULTIMATECOMP_STATE = "UltimateComp";

        /// <summary>
        /// Inspector buttons from NaughtyAttributes. They pass placeholder arguments such as a
        /// one-element zero damage array and a hit.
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


        /// <summary>
        /// Overrides the inherited direction property to true for the player.
        /// </summary>
        protected override bool RightDirection => true;

        /// <summary>
        /// Switches to Idle whatever value is passed in.
        /// </summary>
        public override void SetIdle(bool idle)
        {
            ChangeAnimationState(IDLE_STATE);
        }

        public override void SetWeak(bool weak)
        {
        }




        /// <summary>
        /// Picks a hurt state at random, waits for it, and leaves the dead pose alone. It returns
        /// to Idle only while the source action is not dead.
        /// </summary>
        public override IEnumerator Hurt()
        {
            SetAnimationStart();

            switch (Random.Range(0, 2))
            {
                case 0: ChangeAnimationState(HURT_1_STATE); break;
                case 1: ChangeAnimationState(HURT_2_STATE); break;
                case 2: ChangeAnimationState(HURT_3_STATE); break;
            }

            // Waiting on the flag rather than a fixed time lets each clip run its own length.
            yield return new WaitUntil(() => !_animationProcessing);

            if (!_sourceAction.IsDead)
            {
                ChangeAnimationState(IDLE_STATE);
            }
        }

        /// <summary>
        /// Index is not used here: every block plays Block1.
        /// </summary>
        public override IEnumerator Block(int index)
        {
            SetAnimationStart();

            ChangeAnimationState(BLOCK_1_STATE);

            yield return new WaitUntil(() => !_animationProcessing);

            if (!_sourceAction.IsDead)
            {
                ChangeAnimationState(IDLE_STATE);
            }
        }

        /// <summary>
        /// Unlike Hurt and Block, this returns to Idle without checking whether the source is dead.
        /// </summary>
        public override IEnumerator Parry()
        {
            SetAnimationStart();

            ChangeAnimationState(PARRY_STATE);

            yield return new WaitUntil(() => !_animationProcessing);

            ChangeAnimationState(IDLE_STATE);

        }


        public override IEnumerator Dodge()
        {
            SetAnimationStart();

            ChangeAnimationState(DODGE_STATE);

            yield return new WaitUntil(() => !_animationProcessing);

            ChangeAnimationState(IDLE_STATE);

        }

        /// <summary>
        /// Index is not used. The damage wait runs after the switch back to Idle.
        /// </summary>
        public override IEnumerator Curse(int index)
        {
            SetAnimationStart();

            ChangeAnimationState(CURSE_1_STATE);

            yield return new WaitUntil(() => !_animationProcessing);

            ChangeAnimationState(IDLE_STATE);

            yield return WaitForTakeDamageTime();
        }

        /// <summary>
        /// Stores the hit flag and damage array in inherited fields before the animation starts. A
        /// non-empty overrideAnim replaces Attack1 with that state name, as the Attack3 test button
        /// does.
        /// </summary>
        public override IEnumerator Attack(int[] damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            _damageArray = damage;
            SetAnimationStart();

            if (!string.IsNullOrEmpty(overrideAnim))
            {
                ChangeAnimationState(overrideAnim);
            }
            else
            {
                ChangeAnimationState(ATTACK_1_STATE);
            }

            yield return new WaitUntil(() => !_animationProcessing);

            ChangeAnimationState(IDLE_STATE);

            yield return WaitForTakeDamageTime();
        }

        public override IEnumerator Weapon(int damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            // A single weapon hit is wrapped in a one-element array, so it uses the same field as
            // multi-hit attacks.
            _damageArray = new[] { damage };
            SetAnimationStart();

            if (!string.IsNullOrEmpty(overrideAnim))
            {
                ChangeAnimationState(overrideAnim);
            }
            else
            {
                ChangeAnimationState(WEAPON_1_STATE);
            }

            yield return new WaitUntil(() => !_animationProcessing);

            ChangeAnimationState(IDLE_STATE);

            yield return WaitForTakeDamageTime();
        }

        /// <summary>
        /// Follows the same steps as Attack, with Ultimate1 as the default state.
        /// </summary>
        public override IEnumerator Ultimate(int[] damage, bool isHit, string overrideAnim)
        {
            _isHit = isHit;
            _damageArray = damage;
            SetAnimationStart();

            if (!string.IsNullOrEmpty(overrideAnim))
            {
                ChangeAnimationState(overrideAnim);
            }
            else
            {
                ChangeAnimationState(ULTIMATE_1_STATE);
            }

            yield return new WaitUntil(() => !_animationProcessing);
            ChangeAnimationState(IDLE_STATE);

            yield return WaitForTakeDamageTime();
        }

        /// <summary>
        /// Takes no damage data and does not wait for the damage time.
        /// </summary>
        public override IEnumerator UltimateComp()
        {
            SetAnimationStart();
            ChangeAnimationState(ULTIMATECOMP_STATE);
            yield return new WaitUntil(() => !_animationProcessing);
            ChangeAnimationState(IDLE_STATE);
        }


        /// <summary>
        /// Index 2 plays Die2. Index 1 and every other value play Die1. The character does not
        /// return to Idle, so it stays in the death pose.
        /// </summary>
        public override IEnumerator Die(int index)
        {
            SetAnimationStart();
            switch (index)
            {
                case 1:
                    ChangeAnimationState(DIE_1_STATE);
                    break;
                case 2:
                    ChangeAnimationState(DIE_2_STATE);
                    break;
                default:
                    ChangeAnimationState(DIE_1_STATE);
                    break;
            }

            yield return new WaitUntil(() => !_animationProcessing);

            yield return WaitForTakeDamageTime();
        }
    }
}
