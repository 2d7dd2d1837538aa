/*
 * Deals a dice strike after each action result while both sides are alive. When the effect is a
 * Support state, it can shake the support UI alongside the VFX. If the strike lands, it may add
 * _stateEffect. The chance of adding it grows with the source's AttackComboCount, capped at
 * _maxRate. Cast comes first, then VFX and an optional punch, then the dodge, the damage and the
 * state roll.
 */
using NaughtyAttributes;
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/支援/每回合傷害_連擊數機率賦予狀態", fileName = "C_Attack_012")]
    public class C_Attack_012 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Header("傷害"), Label("傷害骰子")] private DiceStatItem _diceStat;
        [SerializeField, Label("可被迴避")] private bool _canDodge;

        [SerializeField, Header("追加狀態"), Label("狀態效果")] private CombatStateEffectScriptable _stateEffect;
        [SerializeField, Label("每連擊增加機率"), MinValue(0), MaxValue(1)] private float _comboRate = 0.05f;
        [SerializeField, Label("機率上限"), MinValue(0), MaxValue(1)] private float _maxRate = 1f;
        [SerializeField, Label("基礎機率"), MinValue(0), MaxValue(1)] private float _baseRate;

        [SerializeField, Label("攻擊時晃動支援圖示")] private bool _punchSupportUI = true;

        [SerializeField, Header("特效"), Label("特效")] private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;
            var combatManager = param.CombatManager;
            if (source.IsDead || target.IsDead)
            {
                yield break;
            }

            yield return param.UI.Cast();
            Coroutine punch = null;
            if (_punchSupportUI && param.Effect.StateType == CombatStateType.Support && param.UI != null)
            {
                // Starting the punch on the combat manager lets it run at the same time as the
                // VFX. Yielding on it afterwards waits until it ends.
                punch = combatManager.StartCoroutine(param.UI.Punch());
            }
            yield return HandleVfxItem(source, _vfxItem, param);
            if (punch != null)
            {
                yield return punch;
            }

            // With _canDodge false, the strike always lands. Otherwise it lands when the roll is at
            // or below GetBaseDodgeRate, the target's chance of not dodging.
            var hit = !_canDodge || Random.value <= target.GetBaseDodgeRate();
            yield return target.HandleDodgeAction(hit, 0.1f);
            if (hit)
            {
                var diceResult = DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);
                // For example, Base 3 plus a roll of 5 gives -8 health.
                var damage = (_diceStat.Base + diceResult.Result) * -1;
                yield return combatManager.DisplayHealth(damage, target);
                yield return target.ModifyHealth(damage);
                combatManager.AddGameLog($"{target.CharacterName}血量{damage}");

                // IsDead is checked again because the damage just applied may have killed the
                // target. An effect already present gets no roll.
                if (_stateEffect != null && !target.IsDead && !target.ExistEffect(_stateEffect.Key))
                {
                    var chance = GetStateRate(source.Stat.AttackComboCount);
                    if (Random.value <= chance)
                    {
                        yield return target.AddStateEffect(_stateEffect.Key);
                    }
                }
            }
            yield return param.UI.CastFinish();
        }

        private float GetStateRate(int combo)
        {
            // For example, _baseRate 0.1 with combo 6 and _comboRate 0.05 gives 0.4. With combo
            // 30, the result would be 1.6, capped at _maxRate. A negative combo counts as 0.
            return Mathf.Min(_baseRate + Mathf.Max(0, combo) * _comboRate, _maxRate);
        }
    }
}
