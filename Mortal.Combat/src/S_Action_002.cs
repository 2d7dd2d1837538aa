/*
 * A low-health state effect for the effect's own character. Init adds a MinHealth modifier of
 * _minHealth, keyed by the effect's key, and Remove deletes it using the same key. After each
 * attack, if IsMinHealth reports true, the character restores a share of its max health and a
 * fixed amount of stamina. The restore is wrapped in the UI's Cast and CastFinish steps.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/低血量觸發/自身恢復", fileName = "S_Action_002")]
    public class S_Action_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        [NaughtyAttributes.Label("最小血量")]
        [NaughtyAttributes.MinValue(0)]
        [NaughtyAttributes.MaxValue(100)]
        private int _minHealth = 10;

        [SerializeField]
        [NaughtyAttributes.Label("回復血量%")]
        [NaughtyAttributes.MinValue(0)]
        [NaughtyAttributes.MaxValue(1)]
        private float _restoreRate;

        [SerializeField]
        [NaughtyAttributes.Label("回復氣力")]
        [NaughtyAttributes.MinValue(0)]
        [NaughtyAttributes.MaxValue(150)]
        private int _restoreStamina = 10;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // The same key lets Remove take off exactly this modifier.
            var key = param.Effect.Key;

            param.Source.Stat.MinHealth.AddModify(key, _minHealth);

            yield return null;
        }

        public override bool CheckTriggerAfterAttacked(CombatStateEffectParameter param)
        {
            return param.Source.Stat.IsMinHealth();
        }

        public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
        {
            // Example: MaxHealthValue 200 with _restoreRate 0.25 gives 50; a rate of 0 gives 0 and
            // skips the health step.
            var restoreHealth = Mathf.RoundToInt(param.Source.Stat.MaxHealthValue * _restoreRate);
            var source = param.Source;

            // When both amounts are zero, the cast UI is not shown at all.
            if (restoreHealth > 0 || _restoreStamina > 0)
            {
                yield return param.UI.Cast();

                if (restoreHealth > 0)
                {
                    // The coroutine runs on the combat manager, and yielding it waits for the
                    // health change to finish before stamina starts.
                    var coroutine = param.CombatManager.StartCoroutine(source.ModifyHealth(restoreHealth));
                    yield return coroutine;
                }

                if (_restoreStamina > 0)
                {
                    var coroutine = param.CombatManager.StartCoroutine(source.ModifyStamina(_restoreStamina));
                    yield return coroutine;
                }

                yield return param.UI.CastFinish();
            }
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;

            param.Source.Stat.MinHealth.RemoveModify(key);

            yield return null;
        }
    }
}
