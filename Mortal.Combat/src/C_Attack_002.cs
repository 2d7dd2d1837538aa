/*
 * Before an action, this has a chance to hit the target with a d6 roll that cannot be dodged. When
 * the _rate roll passes, it casts and negates the dice total into a health change. It then plays
 * the attack effect and sound at the target's hit point, shakes the target, shows and applies the
 * change, logs it and finishes the cast.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    //骰子 + 蛐蛐兒氣血_龍蛇變化
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/機率骰子傷害反擊", fileName = "C_Dice_Rate_Attack_X_Y")]
    public class C_Attack_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("骰子數量"), MinValue(1)]
        private int _dice = 1;
        [SerializeField, Label("發動機率"), MinValue(0f), MaxValue(1f)]
        private float _rate = 0.5f;

        [SerializeField, Label("攻擊特效")]
        private GameObject _attackVFX;
        [SerializeField, Label("攻擊音效")]
        private SoundData _soundData;
        [SerializeField, Label("特效向右")]
        private bool _right = true;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var target = param.Target;
            if (target.Stat.IsMinHealth())
            {
                yield break;
            }

            var combatManager = param.CombatManager;

            // Random.value falls between 0 and 1, so _rate 0.5 triggers on about half of actions
            // and 1 always triggers.
            if (Random.value <= _rate)
            {
                yield return param.UI.Cast();

                var diceResult = DiceUtils.GetDiceResult(_dice, 6);
                // For example, a Result of 8 becomes -8 for DisplayHealth, ModifyHealth and the
                // log line.
                int damage = diceResult.Result * -1;
                param.CombatManager.CreateVFX(_attackVFX, target.HitPointTransform.position, _right);
                SoundManager.Instance.PlaySound(_soundData.Key);
                yield return target.Shake(0.2f);
                yield return combatManager.DisplayHealth(damage, target);
                yield return target.ModifyHealth(damage);
                combatManager.AddGameLog($"{target.CharacterName}血量{damage}");
                yield return param.UI.CastFinish();
            }
        }
    }
}
