/*
 * After the base initialisation coroutine finishes, sets TriggerShield on the first active
 * PlayerCharacter found; each stretch of work between yields sits inside a Begin/End pair of
 * accessibility runtime calls, closed before every yield.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle {
    public class PlayerShield_001 : BattleSkillController {
        public override IEnumerator Init(Vector3 direction) {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            var init = base.Init(direction);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            // Yielding the nested enumerator makes Unity run it to completion before the flag is
            // set.
            yield return init;

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            var player = Object.FindObjectOfType<PlayerCharacter>();
            if (player != null) {
                player.TriggerShield = true;
            }
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
    }
}
