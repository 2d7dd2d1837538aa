/*
 * Pierce stats: a trigger flag and an integer PierceCount.
 */
namespace Mortal.Battle
{
    public interface IPierceEffectStat
    {
        bool IsTriggerPierce { get; }
        int PierceCount { get; }
    }
}
