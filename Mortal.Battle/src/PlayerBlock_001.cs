/*
 * Block skill: runs the base skill loading and activation as a nested coroutine, then sets
 * TriggerBlock on the PlayerCharacter found in the scene. Each stretch of code between yields is
 * wrapped in a begin/end pair for the realtime player damage window.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerBlock_001 : BattleSkillController
    {
        /// <summary>
        /// Flags a block on the first PlayerCharacter found once base loading is done; skipped if
        /// none exists.
        /// </summary>
        public override IEnumerator Init(Vector3 direction)
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            var init = base.Init(direction);
            // Calling base.Init only creates the iterator and runs none of its body, so the window
            // closes here before the yield hands control to it.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return init;

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            var playerCharacter = FindObjectOfType<PlayerCharacter>();
            if (playerCharacter != null)
            {
                playerCharacter.TriggerBlock = true;
            }
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
    }
}
