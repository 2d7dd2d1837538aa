/*
 * After a result, if the target's action was an attack of any kind and it hit, the source regains
 * stamina equal to a fraction of the target's current total damage, capped at _max.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/氣力系/受傷回氣", fileName = "S_051")]
    public class S_051 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        float _rate = 0.1f;

        [SerializeField]
        int _max = 10;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatActionResult result = target.CurrentActionResult;
            // result is used without a null check, so a result must be present here.
            if (result.IsAnyAttackAction() && result.IsHit)
            {
                // Abs is used because the total damage may be stored as a negative health change.
                int damage = Mathf.Abs(target.CurrentTotalDamage);
                int restore = Mathf.RoundToInt(damage * _rate);
                // Example: 150 damage at 0.1 gives 15, clamped to 10. Mathf.RoundToInt rounds .5
                // to even, so 25 damage gives 2.5, which becomes 2, and 4 damage gives 0, which
                // skips the restore.
                restore = Mathf.Clamp(restore, 0, _max);
                if (restore > 0)
                {
                    yield return param.UI.Cast();
                    yield return param.CombatManager.DisplayStamina(restore, param.Source);
                    yield return source.ModifyStamina(restore);
                    yield return param.UI.CastFinish();
                }
            }

        }

    }
}
