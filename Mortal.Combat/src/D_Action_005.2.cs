/*
 * Lets the source act only on alternate rounds. Before each action it checks the round's parity.
 * On allowed rounds it clears this effect's CanActionCount modifier and the failure dialog; on
 * other rounds it adds a -1 modifier and sets _dialog as the failure text. Remove clears only the
 * modifier.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/Effect Unit/D_SingleAction", fileName = "D_SingleAction")]
    public class D_Action_005 : CombatStateEffectUnitScriptable
    {
        [SerializeField] 
        private bool _odd = true;

        [SerializeField, TextArea] 
        private string _dialog = "";


        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var manager = param.CombatManager;
            var source = param.Source;
            var rounds = manager.CurrentRounds;
            // When _odd is true, rounds where rounds % 2 == 1 are allowed: round 3 acts, while
            // round 4 is blocked with _dialog.
            var type = _odd ? 1 : 0;
            
            if (rounds % 2 == type)
            {
                source.Stat.CanActionCount.RemoveModify(key);
                // Cleared so a blocked round's text does not carry into an allowed one.
                source.CurrentFailureDialog = "";
            }
            else
            {
                source.Stat.CanActionCount.AddModify(key, -1);
                source.CurrentFailureDialog = _dialog;
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // CurrentFailureDialog is left as last set; only the modifier goes.
            param.Source.Stat.CanActionCount.RemoveModify(key);
            
            yield return null;
        }
    }
}
