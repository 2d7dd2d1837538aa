/*
 * Restores stamina when one of a configured set of state effects is removed from the configured
 * owner. It also restores stamina when this effect itself is removed and is in that set. Both
 * paths go through RestoreStamina, which skips a dead source and fires at most once per round. It
 * enforces this with a record of the last round it fired, kept on this asset but keyed by each
 * CombatStateEffect instance.
 */
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/回復/指定狀態移除後恢復氣力", fileName = "B_Stamina_007")]
    public class B_Stamina_007 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("狀態持有者")]
        private CombatCharacterType _owner = CombatCharacterType.我方;

        [SerializeField, Label("指定狀態 (任一個被移除即生效)")]
        [ReorderableList]
        private CombatStateEffectScriptable[] _states;

        [SerializeField, Label("恢復氣力")]
        [MinValue(1), MaxValue(100)]
        private int _addStamina = 1;

        // 記錄每個狀態實例上次觸發的回合數,確保同一回合只觸發一次
        private readonly ConditionalWeakTable<CombatStateEffect, StrongBox<int>> _lastTriggerRounds
            = new ConditionalWeakTable<CombatStateEffect, StrongBox<int>>();

        /// <summary>
        /// 指定狀態被移除時,若是這個狀態的持有者,就恢復氣力。
        /// </summary>
        public override IEnumerator OnStateEffectRemoved(CombatStateEffectParameter param,
            CombatActionController removedOwner, string removedKey)
        {
            // removedOwner is compared by reference against the resolved owner, so removals from
            // the other character are ignored.
            var owner = GetController(_owner, param);
            if (removedOwner != owner)
                yield break;

            if (!ContainsState(removedKey))
                yield break;

            yield return RestoreStamina(param);
        }

        /// <summary>
        /// 本體自身被移除時,若本體也是指定狀態之一,同樣恢復氣力。
        /// </summary>
        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            // This path runs only when the owner is set to 我方, and it checks this effect's own key
            // rather than a removed key.
            if (_owner == CombatCharacterType.我方 && ContainsState(param.Effect.Key))
            {
                yield return RestoreStamina(param);
            }
        }

        private bool ContainsState(string key)
        {
            if (_states == null)
                return false;

            // Null entries are skipped, and a null or empty list matches nothing.
            return _states.Any(x => x != null && x.Key == key);
        }

        private IEnumerator RestoreStamina(CombatStateEffectParameter param)
        {
            var source = param.Source;

            // 死亡時不需要再恢復氣力
            if (source.IsDead)
                yield break;

            // 同一回合只觸發一次
            var currentRound = param.CombatManager.CurrentRounds;
            // The first lookup for an effect creates a box holding int.MinValue, which no real
            // round number equals, so the first call passes.
            var box = _lastTriggerRounds.GetValue(param.Effect, _ => new StrongBox<int>(int.MinValue));
            if (box.Value == currentRound)
                yield break;

            // The round is recorded before the yields below, so a second trigger in the same round
            // is blocked even while this one is still playing.
            box.Value = currentRound;

            // UI is optional here; without it the stamina is still displayed, applied and logged.
            if (param.UI != null)
                yield return param.UI.Cast();

            yield return param.CombatManager.DisplayStamina(_addStamina, source);
            yield return source.ModifyStamina(_addStamina);

            param.CombatManager.AddGameLog($"{source.CharacterName}的氣力 +{_addStamina}");

            if (param.UI != null)
                yield return param.UI.CastFinish();
        }
    }
}
