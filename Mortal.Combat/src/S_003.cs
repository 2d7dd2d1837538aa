/*
 * After the result phase, rolls a number of six-sided dice as a follow-up strike on the target and
 * plays effects for each die. On a hit it deals the dice total as damage, and it adds a further
 * state effect when that total reaches _blockDamage. The whole sequence runs between the UI's Cast
 * and CastFinish calls.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
    menuName = "Mortal/決鬥/狀態效果/特殊/其他/骰子追擊傷害(破防附加狀態)",
    fileName = "S_Sister1_Attack")]
    public class S_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("骰子數量"), MinValue(1)]
        private int _dice = 1;
        [SerializeField, Label("阻止攻擊的傷害下限"), MinValue(1)]
        private int _blockDamage = 1;
        [SerializeField, Label("附加效果")]
        private CombatStateEffectScriptable _effect;
        [SerializeField]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            yield return param.UI.Cast();
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;
            DiceResult dice = DiceUtils.GetDiceResult(_dice, 6);
            // The dice total is negated for health: three dice rolling 2, 5 and 6 give -13.
            int totalDamage = dice.Result * -1;
            bool hit = false;
            float dodgeRate = target.GetBaseDodgeRate();
            // A single roll decides the whole volley, comparing Random.value with the target's
            // base dodge rate.
            hit = Random.value <= dodgeRate;
            // On a hit, every die plays the VFX and shakes the target; on a miss, only the first
            // die plays the VFX and a single dodge.
            for (int i = 0; i < dice.ResultList.Count; i++)
            {
                if (hit)
                {
                    yield return HandleVfxItem(source, _vfxItem, param);
                    yield return target.Shake(0.1f);
                }
                else
                {
                    if (i == 0)
                    {
                        yield return HandleVfxItem(source, _vfxItem, param);
                        yield return target.Character.Dodge();
                    }
                }
            }
            if (hit)
            {
                yield return combatManager.DisplayHealth(totalDamage, target);
                yield return target.ModifyHealth(totalDamage);
                combatManager.AddGameLog($"{target.CharacterName}血量{totalDamage}");

                // This compares against the positive total, so with _blockDamage set to 10 the
                // roll of 13 above adds the effect.
                if (dice.Result >= _blockDamage)
                {
                    yield return target.AddStateEffect(_effect.Key, 0);
                }
            }

            yield return param.UI.CastFinish();
        }
    }
}
