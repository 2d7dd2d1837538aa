/*
 * Pairs a state effect with the round count that CombatStateEffectScriptable.GetRounds uses in
 * place of its default when the holder has that state.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [System.Serializable]
    public class CombatStateRoundOverride
    {
        [SerializeField, Label("持有狀態")] private CombatStateEffectScriptable _state;
        [SerializeField, Label("複寫回合數"), MinValue(-1), MaxValue(100), Tooltip("-1 表示無限制")] private int _rounds;

        public CombatStateEffectScriptable State => _state;
        public int Rounds => _rounds;
    }
}
