/*
 * Kinds of state effect with explicit values 0 to 11, including advanced poison and paralysis
 * variants; keep the numbers stable.
 */
namespace Mortal.Battle
{
    public enum StateEffectType
    {
        Poison = 0,
        AdvancePoison = 1,
        Paralysis = 2,
        AdvanceParalysis = 3,
        Stun = 4,
        Stiff = 5,
        Slow = 6,
        Break = 7,
        Weak = 8,
        Angry = 9,
        Magnet = 10,
        Buff = 11
    }
}
