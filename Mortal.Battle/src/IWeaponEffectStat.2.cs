/*
 * Effect stats are an effect count and a rate, reused by the general and ball stats.
 */
namespace Mortal.Battle
{
    public interface IWeaponEffectStat
    {
        int EffectCount { get; }
        float EffectRate { get; }
    }
}
