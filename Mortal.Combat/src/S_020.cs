/*
 * After a result, checks three separate outcomes in order, and more than one can fire in the same
 * call. If the target readies with 備揍 and the source's attack hits, the target gains a state
 * effect. If the source readies and the target attacks, the target takes counter damage scaled
 * from its own current total damage. If the target's attack hits, the source regains stamina.
 * CastFinish is yielded at the end of every call.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/拳劍合璧", fileName = "S_020")]
    public class S_020 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("反擊傷害率"), MinValue(0)]
        private float _damageRate = 1;

        [SerializeField, Label("異常狀態")]
        private CombatStateEffectScriptable _effect;

        [SerializeField, Label("恢復氣力"), MinValue(0)]
        private int _restoreStamina = 5;

        [SerializeField]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatManager manager = param.CombatManager;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatActionResult sourceAction = source.CurrentActionResult;
            CombatActionResult targetAction = target.CurrentActionResult;

            // 閃避判定
            bool hit = false;
            float rate = target.GetBaseDodgeRate();
            // The dodge roll is drawn before any branch, but only the counter branch uses it.
            hit = Random.value <= rate;

            if (targetAction.Action == CombatActionType.備揍
                && sourceAction.IsAnyAttackAction()
                && sourceAction.IsHit)
            {
                yield return param.UI.Cast();

                // 目標賦予異常狀態
                yield return target.AddStateEffect(_effect.Key, 0);
            }

            if (sourceAction.Action == CombatActionType.備揍
                && targetAction.IsAnyAttackAction())
            {
                // Example: a CurrentTotalDamage of 12 at a rate of 1.5 gives 18. The value goes to
                // DisplayHealth and ModifyHealth with no sign flip.
                int damage = Mathf.RoundToInt(target.CurrentTotalDamage * _damageRate);

                yield return param.UI.Cast();

                yield return HandleVfxItem(source, _vfxItem, param);

                yield return target.HandleDodgeAction(hit, 0.2f);
                if (hit)
                {
                    yield return manager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                }
            }

            // Stamina is restored whenever the target's attack lands, whatever the source's own
            // action was.
            if (targetAction.IsAnyAttackAction() && targetAction.IsHit)
            {
                yield return manager.DisplayStamina(_restoreStamina, source);
                yield return source.ModifyStamina(_restoreStamina);
            }

            yield return param.UI.CastFinish();
        }

    }
}
