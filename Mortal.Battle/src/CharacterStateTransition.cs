/*
 * Transition predicates shared by the character state machines: death once health reaches zero,
 * and leaving the ready state when the character stands at its ready point.
 */
namespace Mortal.Battle
{
    public class CharacterStateTransition
    {

        private readonly StateMachine _stateMachine;
        private readonly Character _character;

        public CharacterStateTransition(Character character, StateMachine stateMachine)
        {
            _character = character;
            _stateMachine = stateMachine;
        }

        public bool NoHealth()
        {
            // IsStarted stops a zero health value from counting as death before health has
            // started. A true result also unlocks the current state, so death can interrupt a
            // locked action.
            bool isHadVaild =  _character.Health.CurrentHealth <= 0 && _character.Health.IsStarted;
            if (isHadVaild) _stateMachine.CurrentState.CanTransition = true;

            return isHadVaild;
        }

        public bool ReachReadyPoint()
        {
            // Distance ignores the up axis, and both the distance test and the level-wide ready
            // flag must pass.
            return Vector3Extensions.DistanceIgnoreUpAxis(_character.ReadyPoint.position, _character.transform.position) <= _character.ReachDistance && GameLevelManager.Instance.IsReady;
        }
    }
}
