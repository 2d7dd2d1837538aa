/*
 * A state effect reports its StateEffectType, advances through Tick, is removed with Remove and
 * exposes a settable IsFinished flag.
 */
namespace Mortal.Battle
{
    public interface IStateEffect
    {
        StateEffectType Type { get; }
        bool IsFinished { get; set; }
        void Tick();
        void Remove();
    }
}
