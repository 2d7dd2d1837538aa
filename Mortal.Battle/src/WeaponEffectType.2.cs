namespace Mortal.Battle
{
    /// <summary>
    /// None is the first value, so a default field means no effect.
    /// </summary>
    public enum WeaponEffectType
    {
        None,           // 無
        Poison,         // 中毒
        Paralysis,      // 麻痺
        Chaos,          // 混亂
        Weak,           // 虛弱
    }
}
