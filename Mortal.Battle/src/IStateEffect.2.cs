/*
 * A state effect has a type, a settable finished flag, and Tick and Remove calls.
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
