/*
 * Event action that makes a support state effect's UI punch, with a sound, when the chosen side
 * currently holds that effect.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/打擊支援", fileName = "PunchSupport")]
    public class CombatEventActionPunchSupport : CombatEventAction
    {
        [SerializeField, Label("角色")]
        private CombatCharacterType _character = CombatCharacterType.我方;

        [SerializeField, Label("支援角色")]
        private CombatStateEffectScriptable _support = null;

        [SerializeField]
        SoundData _sound = null;

        public override IEnumerator Action(CombatManager combatManager)
        {
            // Action is not an iterator, so this notification runs as soon as Action is called,
            // before the returned routine is stepped at all.
            AccessibilityRuntime.NotifyCombatAssistAction(this, combatManager);
            return PunchRoutine(combatManager);
        }

        private IEnumerator PunchRoutine(CombatManager combatManager)
        {
            var ctrl = combatManager.GetActionController(_character);
            // The effect is looked up on the controller by the support asset's Key.
            CombatStateEffect effect = ctrl.GetEffect(_support.Key);
            // If the side lacks the effect, the routine ends with no sound and no punch.
            if (effect != null)
            {
                SoundManager.Instance.PlaySound(_sound.Key);
                yield return effect.UI.Punch();
            }
        }
    }
}
