using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Poison and paralysis each have an advanced tier as a separate value; Magnet is a magnetic
    /// mine.
    /// </summary>
    public enum StateEffectType
    {
        Poison,         // 中毒
        AdvancePoison,  // 劇毒
        Paralysis,      // 麻痺
        AdvanceParalysis, // 劇麻
        Stun,           // 暈眩
        Stiff,          // 硬直
        Slow,           // 減速
        Break,          // 破防
        Weak,           // 虛弱
        Angry,          // 憤怒
        Magnet,         // 磁吸地雷
    }
}
