/*
 * While the source uses an ultimate action, raises its 所有傷害 stat for that exchange. After the
 * result it removes the bonus, spends 100 stamina and adds the state effect keyed D019 to the
 * source. The add and the remove both depend on IsUltimateAction giving the same answer in each
 * hook.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/絕招觸發/天罡伏魔劍", fileName = "S_023")]
    public class S_023 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害加成"), Min(0), MaxValue(5)]
        private float _rate = 1;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            if (source.CurrentActionResult.IsUltimateAction())
            {
                // A rate of 1.0 becomes +100 percent points. The inspector caps the rate at 5,
                // which gives 500.
                int rate = Mathf.RoundToInt(_rate * 100);
                source.Stat.GetStatItem(CombatStatType.所有傷害).AddModify(param.Effect.Key, rate);
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;

            if (source.CurrentActionResult.IsUltimateAction())
            {
                source.Stat.GetStatItem(CombatStatType.所有傷害).RemoveModify(param.Effect.Key);

                // 消耗 100 氣力
                yield return source.ModifyStamina(-100);

                // 賦予狀態
                yield return source.AddStateEffect("D019", 0);

                yield return null;
            }
        }
    }
}
