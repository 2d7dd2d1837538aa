/*
 * Lets the source act only on alternate rounds. Before every action it checks the round's parity,
 * then either removes its keyed -1 on CanActionCount or adds it along with a failure line. Remove
 * drops the modifier.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// 隔回合無法行動 (此狀態效果回合從對方開始)
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/行動/隔回合無法行動", fileName = "D_SingleAction")]
    public class D_Action_005 : CombatStateEffectUnitScriptable
    {
        [SerializeField] private bool _odd = true;
        [SerializeField, TextArea] string _dialog = "";

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {

            string name = param.Effect.Key;
            CombatManager manager = param.CombatManager;
            CombatActionController source = param.Source;
            int currentRounds = manager.CurrentRounds;
            int rounds = _odd ? 1 : 0;

            // With _odd true, round 3 gives 3 % 2 = 1 and the source acts, while round 4 blocks it
            // and shows _dialog; _odd false reverses this.
            if (currentRounds % 2 == rounds)
            {
                source.Stat.CanActionCount.RemoveModify(name);

                source.CurrentFailureDialog = "";
            }
            else
            {
                source.Stat.CanActionCount.AddModify(name, -1);

                source.CurrentFailureDialog = _dialog;
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string name = param.Effect.Key;


            param.Source.Stat.CanActionCount.RemoveModify(name);

            yield return null;
        }
    }
}
