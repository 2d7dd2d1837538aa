/*
 * Runs the handlers of an existing state effect immediately, outside their usual trigger points.
 * Action looks up every instance of _effect on the controller chosen by the inherited _character
 * field. It runs the triggers selected in _effectTrigger on each instance, in listed order. If
 * _remove is set, it then removes the effect by key before moving to the next instance.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/立即觸發狀態效果", fileName = "C_Trigger_Effect")]
    public class C_Effect_003 : C_Effect_Base
    {
        [Header("動作處理")]
        [SerializeField, Label("觸發狀態效果")] private CombatStateEffectScriptable _effect;
        /// <summary>
        /// Listed order is run order, and a duplicate entry runs the same handler again. An empty
        /// array runs nothing but still allows removal.
        /// </summary>
        [SerializeField, Label("執行狀態效果")] private CombatActionTriggerType[] _effectTrigger;
        [SerializeField, Label("是否移除")] private bool _remove = true;

        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            var controller = GetController(_character, param);

            var list = controller.GetEffects(_effect.Key);
            for (var i = 0; i < list.Count; i++)
            {
                var effect = list[i];
                foreach (var trigger in _effectTrigger)
                {
                    // Trigger values without a case here are skipped without any call.
                    switch (trigger)
                    {
                        case CombatActionTriggerType.初始化動作:
                            yield return effect.ApplyInitAction();
                            break;
                        case CombatActionTriggerType.動作開始前:
                            yield return effect.ApplyBeforeAction();
                            break;
                        case CombatActionTriggerType.動作開始後:
                            yield return effect.ApplyAfterAction();
                            break;
                        case CombatActionTriggerType.回合結束前:
                            yield return effect.ApplyBeforeResult();
                            break;
                        case CombatActionTriggerType.回合結束後:
                            yield return effect.ApplyAfterResult();
                            break;
                        case CombatActionTriggerType.被攻擊後:
                            yield return effect.TriggerAfterAttacked();
                            break;
                    }
                }

                // Removal is by key and happens only after this instance's triggers have all
                // finished.
                if (_remove)
                {
                    yield return controller.InstantlyRemoveEffectByKey(_effect.Key);
                }
            }
        }
    }
}
