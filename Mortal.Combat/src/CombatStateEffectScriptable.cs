/*
 * Defines a combat state effect as an asset: its key, kind, display settings, default duration,
 * duration overrides and effect units. Init builds a runtime CombatStateEffect from it for a given
 * GameObject, and GetRounds picks the duration for a specific holder.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/State Effect", fileName = "StateEffect")]
    public class CombatStateEffectScriptable : ScriptableObject
    {
        [SerializeField, Label("編號")] private string _key = string.Empty;
        [SerializeField, Label("狀態類型")] private CombatStateType _stateType = CombatStateType.Buff;
        [SerializeField, Label("Buff類型")] private CombatBuffStateType _buffType = CombatBuffStateType.暗器;
        [SerializeField, Label("類型")] private CombatStateEffectType _type = CombatStateEffectType.常駐;
        [SerializeField, Label("描述"), ResizableTextArea] private string _desc = string.Empty;
        [SerializeField, Label("是否顯示")] private bool _show = true;
        [SerializeField, Label("可複數")] private bool _plural = false;
        [SerializeField, Label("不可重複")] private bool _noRepeat = false;
        [SerializeField, Label("圖示"), ShowAssetPreview(64, 64)] private Sprite _icon;
        [SerializeField, Label("效果回合數"), MinValue(-1), MaxValue(100), Tooltip("-1 表示無限制")] private int _rounds = 3;
        [SerializeField, Label("回合數複寫"), ReorderableList, Tooltip("持有指定狀態時，以複寫回合數取代效果回合數（由上往下，取第一個符合者）")] private CombatStateRoundOverride[] _roundOverrides;
        [SerializeField, Label("效果項目"), ReorderableList] private CombatStateEffectUnitScriptable[] _units;

        public string Key => _key;
        public CombatStateType StateType => _stateType;
        public CombatBuffStateType BuffType => _buffType;
        public CombatStateEffectType Type => _type;
        /// <summary>
        /// Rounds always returns the base value and ignores the overrides; use GetRounds when the
        /// holder is known.
        /// </summary>
        public int Rounds => _rounds;
        public bool Show => _show;
        public CombatStateEffectUnitScriptable[] Units => _units;
        public Sprite Icon => _icon;
        public bool Plural => _plural;
        public bool NoRepeat => _noRepeat;

        /// <summary>
        /// Each call constructs a new CombatStateEffect bound to this asset and the given
        /// GameObject.
        /// </summary>
        public CombatStateEffect Init(GameObject obj) => new CombatStateEffect(this, obj);

        /// <summary>
        /// Returns the first override, in array order, whose state the holder currently has by key,
        /// skipping entries with no state. For example, overrides A to 5 and B to 1 on a holder
        /// with both give 5. A null holder or null override array falls back to the base rounds.
        /// </summary>
        public int GetRounds(CombatActionController holder)
        {
            if (_roundOverrides == null || holder == null)
                return _rounds;
            foreach (CombatStateRoundOverride ov in _roundOverrides)
            {
                if (ov != null && ov.State != null && holder.ExistEffect(ov.State.Key))
                    return ov.Rounds;
            }
            return _rounds;
        }
    }
}
