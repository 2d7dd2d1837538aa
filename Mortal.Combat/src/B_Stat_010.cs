/*
 * Adds fixed poison and paralysis accumulation to a chosen character before each action. Nothing
 * is taken back, so the values grow by the same amounts every time this runs.
 */
using System.Collections;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [UnityEngine.CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/其他/直接累積值", fileName = "B_Stat_010")]

    public class B_Stat_010 : CombatStateEffectUnitScriptable
    {
        [UnityEngine.SerializeField, Label("目標對象")]
        private CombatCharacterType _target = CombatCharacterType.我方;
        [UnityEngine.SerializeField, Label("中毒累積值")]
        private int _poison;
        [UnityEngine.SerializeField, Label("麻痺累積值")]
        private int _paralyzed;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            // 取得生效對象 - CombatCharacterType
            var controller = GetController(_target, param);
            // 增加中毒及麻痺
            yield return controller.ModifyPoisonValue(_poison);
            // Runs after the poison change has finished, so the two are applied in order; an
            // amount of 0 still makes the call.
            yield return controller.ModifyParalyzedValue(_paralyzed);
        }
    }
}
