/*
 * Sets the chosen side's CurseSideEffect to the configured mode after each action and writes 0
 * back when the effect is removed.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/嘴攻/修改嘴攻副作用", fileName = "C_Effect_102")]
    public class C_Effect_102 : CombatStateEffectUnitScriptable
    {
        [SerializeField] private CombatCharacterType _castType = CombatCharacterType.我方;
        [SerializeField, Label("副作用")] private int _mode = 1;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController controller = GetController(_castType, param);
            // This is a plain assignment rather than a keyed modifier, so it is re-applied after
            // every action and the last write wins.
            controller.Stat.CurseSideEffect = _mode;

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            CombatActionController controller = GetController(_castType, param);
            controller.Stat.CurseSideEffect = 0;

            yield return null;
        }

    }
}
