/*
 * Test harness driven by the keyboard. Every frame it moves the character from the raw horizontal
 * and vertical axes and passes the movement's current speed to the run multiplier. On key release,
 * 1 fires attack, 2 fires hurt and 3 fires die. Both components are fetched in Start, so Update
 * needs a CharacterAnimation in the children and a CharacterMovement on this object.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterAnimationTest : MonoBehaviour
    {
        private CharacterAnimation _characterAnimation;
        private CharacterMovement _characterMovement;
        private void Start()
        {
            _characterAnimation = GetComponentInChildren<CharacterAnimation>();
            _characterMovement = GetComponent<CharacterMovement>();
        }
        private void Update()
        {
            TestRun();
            TestAttack();
            TestDie();
            TestHurt();
        }
        private void TestRun()
        {
            float horizontal = Input.GetAxisRaw("Horizontal");
            float vertical = Input.GetAxisRaw("Vertical");
            // With keys, raw axes are -1, 0 or 1, so pressing right and up gives (1, 0, 1).
            Vector3 moveDirection = new Vector3(horizontal, 0, vertical);
            _characterMovement.Move(moveDirection, true);
            // The multiplier is read after Move has run this frame, so it reflects this frame's
            // speed.
            _characterAnimation.SetRunMultiplier(_characterMovement.CurrentSpeed);
            // The run flag is true while any movement axis is held.
            _characterAnimation.SetRun(moveDirection != Vector3.zero);
        }
        private void TestAttack()
        {
            if (Input.GetKeyUp(KeyCode.Alpha1))
            {
                _characterAnimation.TriggerAttack1();
            }
        }
        private void TestHurt()
        {
            if (Input.GetKeyUp(KeyCode.Alpha2))
            {
                _characterAnimation.TriggerHurt();
            }
        }
        private void TestDie()
        {
            if (Input.GetKeyUp(KeyCode.Alpha3))
            {
                _characterAnimation.TriggerDie();
            }
        }
    }
}
