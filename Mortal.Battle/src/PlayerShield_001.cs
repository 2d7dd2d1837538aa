/*
 * Shield skill: waits for the base skill Init to load and show the object, then sets TriggerShield
 * on the PlayerCharacter found in the scene. Begin/end calls to the realtime player damage window
 * bracket each run of code between yields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    public class PlayerShield_001 : BattleSkillController
    {
        /// <summary>
        /// Sets TriggerShield only after base Init has activated the object; does nothing if no
        /// PlayerCharacter is found.
        /// </summary>
        public override IEnumerator Init(Vector3 direction)
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            var init = base.Init(direction);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            // Yielding the nested iterator makes Unity run base Init to completion, including its
            // own wait for asset loading, before the lines below execute.
            yield return init;

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            var playerCharacter = FindObjectOfType<PlayerCharacter>();
            if (playerCharacter != null)
            {
                playerCharacter.TriggerShield = true;
            }
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
    }
}
