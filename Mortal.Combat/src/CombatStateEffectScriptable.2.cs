/*
 * Asset describing one combat state effect: its key, state and buff categories, effect type,
 * display settings, round count and the unit assets that carry its behavior. Fields are exposed
 * only through read-only properties, and Init builds a runtime CombatStateEffect from this asset
 * and a game object.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/State Effect", fileName = "StateEffect")]
    public class CombatStateEffectScriptable : ScriptableObject
    {
        public string Key => _key;
        public CombatStateType StateType => _stateType;
        public CombatBuffStateType BuffType => _buffType;
        public CombatStateEffectType Type => _type;
        public int Rounds => _rounds;
        public bool Show => _show;
        public CombatStateEffectUnitScriptable[] Units => _units;
        public Sprite Icon => _icon;

        public bool Plural => _plural;

        public bool NoRepeat => _noRepeat;

        [SerializeField, Label("編號")]
        private string _key = string.Empty;
        [SerializeField, Label("狀態類型")]
        private CombatStateType _stateType = CombatStateType.Buff;
        [SerializeField, Label("Buff類型")]
        private CombatBuffStateType _buffType = CombatBuffStateType.暗器;
        [SerializeField, Label("類型")]
        private CombatStateEffectType _type = CombatStateEffectType.常駐;

        /// <summary>
        /// _desc has no property here, so it is only read through the inspector.
        /// </summary>
        [SerializeField, Label("描述"), ResizableTextArea]
        private string _desc = string.Empty;

        [SerializeField, Label("是否顯示")]
        private bool _show = true;
        [SerializeField, Label("可複數")]
        private bool _plural = false;
        [SerializeField, Label("不可重複")]
        private bool _noRepeat = false;


        [SerializeField, Label("圖示"), ShowAssetPreview(64, 64)]
        private Sprite _icon = null;

        /// <summary>
        /// Range is -1 to 100 in the inspector, where -1 stands for no limit on rounds.
        /// </summary>
        [SerializeField, Tooltip("-1 表示無限制"), Label("效果回合數"), MinValue(-1), MaxValue(100)]
        private int _rounds = 1;

        [SerializeField, Label("效果項目"), ReorderableList]
        private CombatStateEffectUnitScriptable[] _units = null;

        public CombatStateEffect Init(GameObject obj)
        {
            return new CombatStateEffect(this, obj);
        }
    }
}
