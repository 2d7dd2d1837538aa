/*
 * Keyboard test driver for NPC animations using the Input System. Each frame it checks keys and,
 * on the frame a key goes down, sends the matching call to every NPC animator in the array. Q, W
 * and E trigger the three attacks, 1 toggles running, 2 triggers flee, 3 dash and 4 die, and space
 * resets.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Battle
{
    public class TestBattleAnimManager : MonoBehaviour
    {
        [SerializeField] private CharacterAnimation[] _npc;
        [SerializeField] private CharacterAnimation _player;

        /// <summary>
        /// Run state shared by all NPCs; key 1 flips it and sends the new value to every NPC.
        /// </summary>
        private bool _run;
        
        /// <summary>
        /// Runs each check in this order every frame, so several keys pressed in the same frame all
        /// take effect.
        /// </summary>
        public void Update()
        {
            TestAttack1();
            TestAttack2();
            TestAttack3();
            TestRun();
            TestFlee();
            TestDash();
            TestDie();
            ResetItem();
        }

        private void ResetItem()
        {
            if (Keyboard.current.spaceKey.wasPressedThisFrame)
            {
                // Space flips the run flag too, without sending it. Trace: 1 turns it from false
                // to true, space turns it back to false, and the next 1 sends SetRun(true) again.
                _run = !_run;
                foreach (var item in _npc)
                {
                    item.ResetAnim();       
                }
            }
        }

        private void TestRun()
        {
            if (Keyboard.current.digit1Key.wasPressedThisFrame)
            {
                _run = !_run;   
                foreach (var item in _npc)
                {
                    item.SetRun(_run);
                }
            }
        }
        
        private void TestFlee()
        {
            if (Keyboard.current.digit2Key.wasPressedThisFrame)
            {
                foreach (var item in _npc)
                {
                    item.TriggerFlee();
                }
            }
        }
        
        private void TestDash()
        {
            if (Keyboard.current.digit3Key.wasPressedThisFrame)
            {
                foreach (var item in _npc)
                {
                    item.TriggerDash(1f);
                }
            }
        }
        
        private void TestDie()
        {
            if (Keyboard.current.digit4Key.wasPressedThisFrame)
            {
                foreach (var item in _npc)
                {
                    item.TriggerDie();
                }
            }
        }
        
        private void TestAttack1()
        {
            if (Keyboard.current.qKey.wasPressedThisFrame)
            {
                foreach (var item in _npc)
                {
                    item.TriggerAttack1();
                }
            }
        }
        
        private void TestAttack2()
        {
            if (Keyboard.current.wKey.wasPressedThisFrame)
            {
                foreach (var item in _npc)
                { 
                    item.TriggerAttack2();   
                }
            }
        }
        
        private void TestAttack3()
        {
            if (Keyboard.current.eKey.wasPressedThisFrame)
            {
                foreach (var item in _npc)
                {
                    item.TriggerAttack3();
                }
            }
        }
    }
}
