/*
 * Stops the chosen side from acting by adding -1 to its CanActionCount under the effect's Key on
 * Init, and removes that keyed entry on Remove.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// 停止行動
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/行動/停止行動", fileName = "D_StopAction")]
    public class D_Action_009 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("對象")] private CombatCharacterType _type = CombatCharacterType.我方;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string name = param.Effect.Key;
            CombatActionController controller = GetController(_type, param);

            // D_Action_005 applies the same -1 to this stat but toggles it each round; here it
            // stays for the whole effect.
            controller.Stat.CanActionCount.AddModify(name, -1);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string name = param.Effect.Key;
            CombatActionController controller = GetController(_type, param);
            controller.Stat.CanActionCount.RemoveModify(name);

            yield return null;
        }
    }
}
