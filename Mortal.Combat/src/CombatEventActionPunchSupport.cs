/*
 * Plays a sound and the punch animation on the UI of a support state effect that the chosen side
 * currently holds. When that side has no such effect, the action ends without any sound.
 */
using System.Collections;
using Mortal.Core;
using LegendOfMortalAccessibilityMod;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// 支援攻擊動畫。
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/打擊支援", fileName = "PunchSupport")]
    public class CombatEventActionPunchSupport : CombatEventAction
    {
        [SerializeField, Label("支援角色")] private CombatStateEffectScriptable _support;
        [SerializeField] private SoundData _sound;
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;

        public override IEnumerator Action(CombatManager combatManager)
        {
            // Action is not an iterator, so this notification fires as soon as Action is called,
            // before the returned routine is first advanced.
            AccessibilityRuntime.NotifyCombatAssistAction(this, combatManager);
            return PunchRoutine(combatManager);
        }

        private IEnumerator PunchRoutine(CombatManager combatManager)
        {
            CombatStateEffect effect = combatManager.GetActionController(_character).GetEffect(_support.Key);
            if (effect == null) yield break;
            SoundManager.Instance.PlaySound(_sound.Key);
            yield return effect.UI.Punch();
        }
    }
}
