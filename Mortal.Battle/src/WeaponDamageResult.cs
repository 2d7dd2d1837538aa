using Mortal.Core;

namespace Mortal.Battle
{
    /// <summary>
    /// 武器傷害結果
    /// </summary>
    public class WeaponDamageResult
    {
        /// <summary>
        /// 傷害結果
        /// </summary>
        public int Damage { get; set; }

        /// <summary>
        /// 是否爆擊
        /// </summary>
        public bool IsCriticalHit { get; set; }
    }
}
