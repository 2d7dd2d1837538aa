/*
 * Base for states with empty enter, exit, update and fixed-update hooks, so subclasses override
 * only the hooks they need.
 */
namespace Mortal.Battle
{
    public abstract class State : IState
    {
        public bool CanTransition { get; set; }

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnUpdate() { }
    }
}
