/*
 * Base effect stat: an integer EffectCount and a float EffectRate.
 */
namespace Mortal.Battle
{
    public interface IWeaponEffectStat
    {
        int EffectCount { get; }
        float EffectRate { get; }
    }
}
