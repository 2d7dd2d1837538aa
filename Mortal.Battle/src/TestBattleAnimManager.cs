/*
 * Test harness using the Input System that drives every NPC CharacterAnimation in _npc from key
 * presses. Q, W and E trigger attacks 1–3. Key 1 toggles running, 2 triggers flee, 3 triggers dash
 * and 4 triggers die. Space resets the animations. Every check uses wasPressedThisFrame, so a held
 * key fires only once.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Battle
{
    public class TestBattleAnimManager : MonoBehaviour
    {
        [SerializeField]
        private CharacterAnimation[] _npc;
        [SerializeField]
        private CharacterAnimation _player;
        /// <summary>
        /// Shared run toggle. Key 1 flips it and applies it to all NPCs. Space also flips it but
        /// only resets them. Starting from false: press 1 and the NPCs run (true), press Space and
        /// they reset (false), press 1 and they run again (true).
        /// </summary>
        private bool _run;
        public void Update()
        {
            // Each handler checks its own key, so several keys pressed in the same frame all fire,
            // in this order.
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
            if (UnityEngine.InputSystem.Keyboard.current.spaceKey.wasPressedThisFrame)
            {
                _run = !_run;
                // The reset is applied to every entry in _npc, one after another.
                foreach (var item in _npc)
                {
                    item.ResetAnim();
                }
            }
        }
        private void TestRun()
        {
            if (UnityEngine.InputSystem.Keyboard.current.digit1Key.wasPressedThisFrame)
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
            if (UnityEngine.InputSystem.Keyboard.current.digit2Key.wasPressedThisFrame)
            {
                foreach (var item in _npc)
                {
                    item.TriggerFlee();
                }
            }
        }
        private void TestDash()
        {
            if (UnityEngine.InputSystem.Keyboard.current.digit3Key.wasPressedThisFrame)
            {
                foreach (var item in _npc)
                {
                    // Every NPC receives the same dash argument.
                    item.TriggerDash(1f);
                }
            }
        }
        private void TestDie()
        {
            if (UnityEngine.InputSystem.Keyboard.current.digit4Key.wasPressedThisFrame)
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
