/*
 * When an enabled effect is removed, runs each configured event action in order, skipping null
 * entries. A set records the effects whose actions are still running, so a nested Remove for the
 * same effect during those actions exits at once.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/其他/移除時執行事件動作", fileName = "S_059")]
    public class S_059 : CombatStateEffectUnitScriptable
    {
        [SerializeField][Label("移除時事件動作")] CombatEventAction[] _removeActions;

        /// <summary>
        /// The set lives on the asset and is shared by every effect using it. Entries are per
        /// effect instance, so different effects do not block each other.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<CombatStateEffect> _removingEffects = new System.Collections.Generic.HashSet<CombatStateEffect>();

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var effect = param.Effect;
            if (effect.Disable)
            {
                yield break;
            }

            if (_removeActions != null)
            {
                // Add returns false when this effect is already running its actions, which
                // prevents re-entry.
                if (!_removingEffects.Add(effect))
                {
                    yield break;
                }

                // The finally block runs when the iterator finishes or is disposed, so the effect
                // is not left marked and a later removal can run again.
                try
                {
                    foreach (var item in _removeActions)
                    {
                        if (item != null)
                        {
                            yield return item.Action(param.CombatManager);
                        }
                    }
                }
                finally
                {
                    _removingEffects.Remove(effect);
                }
            }
        }
    }
}
