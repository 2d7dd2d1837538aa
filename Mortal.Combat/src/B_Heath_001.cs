/*
 * Puts a MinHealth modifier of _minHealth on the source for the effect's lifetime. Init adds it
 * and Remove removes it by the same effect key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/防禦/最小血量", fileName = "B_MinHealth_X")]
    public class B_Heath_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("最小承受體力"), MinValue(1)]
        private int _minHealth = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            param.Source.Stat.MinHealth.AddModify(key, _minHealth);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            param.Source.Stat.MinHealth.RemoveModify(key);
            yield return null;
        }
    }
}
