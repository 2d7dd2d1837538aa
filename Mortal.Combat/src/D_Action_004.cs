/*
 * Adds 1 to the chosen side's BlockUltimateCount under the effect's Key on Init, and takes that
 * keyed entry out on Remove.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// 封鎖絕招指令
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/行動/封鎖絕招指令", fileName = "D_BlockUltimate")]
    public class D_Action_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("對象")] private CombatCharacterType _type = CombatCharacterType.我方;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // The local name hides the inherited Object.name; the effect's Key is what ties the
            // modifier added here to the one Remove deletes.
            string name = param.Effect.Key;

            CombatActionController controller = GetController(_type, param);

            controller.Stat.BlockUltimateCount.AddModify(name, 1);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string name = param.Effect.Key;

            CombatActionController controller = GetController(_type, param);

            controller.Stat.BlockUltimateCount.RemoveModify(name);

            yield return null;
        }
    }
}
