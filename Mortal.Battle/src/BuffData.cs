/*
 * Describes one buff as an editor asset: its key, duration, icon, stat bonuses and per-second
 * healing, all read-only at runtime through properties. The key falls back to the asset's file
 * name when left empty.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Buff")]
    public class BuffData : ScriptableObject
    {
        //編號：空白則使用檔名
        public string Key => !string.IsNullOrEmpty(_key) ? _key : name;

        //持續時間（秒）
        public float Duration => _duration;

        //狀態圖示：未指定則使用共用 BUFF 圖示
        public Sprite Icon => _icon;

        //每秒回血
        public int HealPerSecond => _healPerSecond;
        /// <summary>
        /// Per its tooltip, a fraction of maximum health healed each second and added to
        /// HealPerSecond, e.g. 0.02 with 500 max health adds 10.
        /// </summary>
        public float HealPctPerSecond => _healPctPerSecond;

        //加成欄位
        public float Attack => _attack;
        public float Defence => _defence;
        public float Speed => _speed;
        public float Dodge => _dodge;

        [SerializeField, Label("編號(空白則使用檔名)")] private string _key = "";
        /// <summary>
        /// MinValue clamps only inspector edits; a new asset starts at 10 seconds.
        /// </summary>
        [SerializeField, Label("持續時間(秒)"), MinValue(0.0f)] private float _duration = 10f;
        [SerializeField, Label("狀態圖示(空白則使用共用 BUFF 圖示)"), ShowAssetPreview(64, 64)] private Sprite _icon;

        [Header("加成")]
        [SerializeField, Label("攻擊力"), Tooltip("傷害倍率加成，0.2 = 傷害 +20%")] private float _attack;
        [SerializeField, Label("防禦力"), Tooltip("直接加在防禦率上，0.2 = 防禦率 +0.2")] private float _defence;
        [SerializeField, Label("移動速度"), Tooltip("速度倍率加成，0.2 = 移動速度 +20%")] private float _speed;
        [SerializeField, Label("閃避率"), Tooltip("直接加在閃避率上，0.2 = 閃避率 +20 個百分點")] private float _dodge;

        [Header("每秒回血")]
        [SerializeField, Label("固定值"), MinValue(0)] private int _healPerSecond;
        [SerializeField, Label("最大血量比例"), Tooltip("依最大血量計算，0.02 = 每秒回復最大血量 2%，與固定值相加"), MinValue(0f)] private float _healPctPerSecond;

    }
}
