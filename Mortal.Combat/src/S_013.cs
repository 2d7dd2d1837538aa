/*
 * A status effect that, before an action, moves stamina from the target to the source and shifts
 * agility and defence the same way. The source gains _dex and _defence and the target loses them,
 * all stored under the effect key. Remove deletes those four stat entries by that key but does not
 * return the stamina.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
menuName = "Mortal/決鬥/狀態效果/特殊/其他/化境",
fileName = "S_013")]
    public class S_013 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// Amount of stamina moved on each apply; a negative value moves it from source to target
        /// instead.
        /// </summary>
        [SerializeField, Label("氣力")]
        private int _stamina;
        /// <summary>
        /// Added to the source's agility and subtracted from the target's; 5 gives +5 and -5.
        /// </summary>
        [SerializeField, Label("輕功")]
        private float _dex;
        [SerializeField, Label("防禦")]
        private float _defence;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;
            // Moves _stamina from target to source: 2 gives +2 to the source and -2 to the target.
            int sourceStaminaMod = _stamina;
            int targetStaminaMod = _stamina * -1;
            // All four coroutines start together, so both changes and their displays play at once.
            // The yields below wait for each to finish.
            Coroutine sourceStaminaModify = combatManager.StartCoroutine(source.ModifyStamina(sourceStaminaMod));
            Coroutine sourceStaminaDisplay = combatManager.StartCoroutine(combatManager.DisplayStamina(sourceStaminaMod, source));
            Coroutine targetStaminCo = combatManager.StartCoroutine(target.ModifyStamina(targetStaminaMod));
            Coroutine targetStaminaDisplay = combatManager.StartCoroutine(combatManager.DisplayStamina(targetStaminaMod, target));
            yield return sourceStaminaModify;
            yield return sourceStaminaDisplay;
            yield return targetStaminCo;
            yield return targetStaminaDisplay;
            // Stat changes are made only after all four stamina coroutines have finished.
            source.Stat.ModifyStat(key, CombatStatType.輕功, _dex);
            source.Stat.ModifyStat(key, CombatStatType.防禦, _defence);
            // Mirrors the source's change, so _dex 5 and _defence 3 leave the target at -5 and -3.
            target.Stat.ModifyStat(key, CombatStatType.輕功, _dex * -1);
            target.Stat.ModifyStat(key, CombatStatType.防禦, _defence * - 1);
        }

        /// <summary>
        /// Clears the agility and defence entries held under the effect key.
        /// </summary>
        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            // Must be the same key ApplyBeforeAction used, or the entries stay on both sides.
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            source.Stat.RemoveStat(key, CombatStatType.輕功);
            source.Stat.RemoveStat(key, CombatStatType.防禦);
            target.Stat.RemoveStat(key, CombatStatType.輕功);
            target.Stat.RemoveStat(key, CombatStatType.防禦);
            yield return null;
        }

    }
}
