/*
 * A ScriptableObject asset of balance numbers: a catch-up threshold, K value and maximum bonus,
 * plus a base inheritance bonus. MinValue keeps the first three at zero or above in the inspector.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 數值平衡設定 (S_053 追趕加成, S_054 繼承加成) </summary>
    [CreateAssetMenu(menuName = "Mortal/Combat/StatBalance")]
    public class CombatStatBalanceData : ScriptableObject
    {
        [Label("追趕門檻")] [MinValue(0)] public float CatchUpThreshold = 1f;
        [Label("追趕K值")] [MinValue(0)] public float CatchUpK = 2f;
        [Label("追趕最大加成")] [MinValue(0)] public float CatchUpMaxBonus = 0.3f;
        [Label("繼承基礎加成")] public float BaseBonus = 20f;
    }
}
