/*
 * Pierce stats are a flag for whether piercing triggers and an integer PierceCount.
 */
namespace Mortal.Battle
{
    public interface IPierceEffectStat
    {
        bool IsTriggerPierce { get; }
        int PierceCount { get; }
    }
}
