/*
 * Runs the base skill Init between the accessibility runtime's begin and end calls, with finally
 * ensuring the end call even if the coroutine stops early, then flags the player's special attack.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class SpecialAttack1 : BattleSkillController
    {
        public override IEnumerator Init(Vector3 direction)
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            try
            {
                yield return base.Init(direction);
            }
            finally
            {
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            }
            var player = Object.FindObjectOfType<PlayerCharacter>();
            if (player != null)
                player.TriggerSpecialAttack1 = true;
        }
    }
}
