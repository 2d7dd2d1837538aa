/*
 * Drives one character from the keyboard for animation testing. Each frame it reads the horizontal
 * and vertical axes into a move direction, passes that to the movement component, and copies the
 * resulting speed and moving flag into the animator. Keys 1, 2 and 3 trigger attack, hurt and die
 * when released.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterAnimationTest : MonoBehaviour
    {
        private CharacterAnimation _characterAnimation;
        private CharacterMovement   _characterMovement;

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
            float x = Input.GetAxisRaw("Horizontal");
            float z = Input.GetAxisRaw("Vertical");
            Vector3 direction = new Vector3(x, 0, z);
            _characterMovement.Move(direction, true);
            _characterAnimation.SetRunMultiplier(_characterMovement.CurrentSpeed);
            // The run animation is on whenever either raw axis is non-zero, and its playback
            // multiplier follows the movement component's current speed.
            _characterAnimation.SetRun(direction != Vector3.zero);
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
