/*
 * State contract with enter, exit, per-frame and fixed-step hooks, plus a settable CanTransition
 * flag.
 */
namespace Mortal.Battle
{
    public interface IState
    {
        bool CanTransition { get; set; }
        void OnUpdate();
        void OnFixedUpdate();
        void OnEnter();
        void OnExit();
    }
}
