/*
 * After a result, either consumes a waiting state on the source or attacks. With no waiting state
 * and a living target, it strikes for dice damage, logs the strike and may add a state effect.
 * When the source carries the effect keyed D017, that effect is removed in place of the attack.
 * The dodge roll is drawn first, and Cast runs on every path, paired with CastFinish at the end.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/其他/一趾馭風", fileName = "S_026")]
    public class S_026 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害")]
        private DiceStatItem _damage;

        [SerializeField]
        private CombatApplyStateItem _applyEffect;

        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;

            // 閃避判定
            bool hit = false;
            float rate = target.GetBaseDodgeRate();
            hit = Random.value <= rate;

            yield return param.UI.Cast();

            // 先檢查來源是否存在等待狀態
            string waitingEffectKey = "D017";
            if (source.ExistEffect(waitingEffectKey)){
                yield return source.InstantlyRemoveEffectByKey(waitingEffectKey, true);
            }else if (!target.IsDead){
                CombatManager manager = param.CombatManager;

                // 傷害計算
                DiceResult diceRandom = DiceUtils.GetDiceResult(_damage.Dice, _damage.Sides);
                // The damage is Base plus the dice roll, negated, so a Base of 3 and a roll of 5
                // give -8.
                int damage = (_damage.Base + diceRandom.Result) * -1;

                yield return HandleVfxItem(source, _vfxItem, param);

                yield return target.HandleDodgeAction(hit, 0.2f);

                if (hit)
                {
                    yield return manager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);

                    // The logged number is the negative damage value.
                    manager.AddGameLog(string.Format("{0}血量{1}", target.CharacterName, damage));

                    // 檢查 base rate
                    if (Random.value <= _applyEffect.CastRate && _applyEffect != null)
                    {
                        yield return target.AddStateEffect(_applyEffect.Effect.Key, 0);
                    }
                }
            }

            yield return param.UI.CastFinish();
        }
    }
}
