/*
 * After each result, an attacking source may apply two state effects to a living target, with a
 * chance that grows with its combo count. The source then regains stamina based on how many
 * support effects the target holds, and this stamina part runs even when the source did not
 * attack.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/翻江龍王刀", fileName = "S_028")]
    public class S_028 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("失衡發生率")]
        private float _effectRate = 0.1f;

        [SerializeField, Label("提升氣力")]
        private int _stamina = 3;

        [SerializeField]
        private CombatApplyStateItem _applyEffect_1;

        [SerializeField]
        private CombatApplyStateItem _applyEffect_2;

        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;

            if (source.CurrentActionResult.IsAnyAttackAction()){
                if (!target.IsDead){
                    // The chance is combo count times the rate. 4 combos at 0.1 give 0.4, and at
                    // 10 or more combos the chance reaches 1.
                    float rate = source.Stat.AttackComboCount * _effectRate;
                    if (Random.value <= rate)
                    {
                        yield return target.AddStateEffect(_applyEffect_1.Effect.Key, 0);
                        // Both effects come from a single roll, and neither item's own CastRate is
                        // consulted.
                        yield return target.AddStateEffect(_applyEffect_2.Effect.Key, 0);
                    }
                }
            }

            //恢復氣力，確認目標的援助狀態數量
            int supportEffectCount = 1 + target.GetSupportCount();
            int restoreStamina = supportEffectCount * _stamina;


            CombatManager manager = param.CombatManager;
            yield return manager.DisplayStamina(restoreStamina, source);
            yield return source.ModifyStamina(restoreStamina);
        }

    }
}
