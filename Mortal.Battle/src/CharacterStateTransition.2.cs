/*
 * Holds guard predicates shared by character state machines, reading the character's health, its
 * ready point and the level's ready flag.
 */
using UnityEngine;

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

        /// <summary>
        /// Zero or less health counts only after the health component has started. A true result
        /// also unlocks the current state, so the death transition can interrupt states that set
        /// CanTransition to false.
        /// </summary>
        public bool NoHealth()
        {
            var noHealth = _character.Health.CurrentHealth <= 0 && _character.Health.IsStarted;
            if (noHealth)
            {
                _stateMachine.CurrentState.CanTransition = true;
            }
            return noHealth;
        }

        public bool ReachReadyPoint()
        {
            // Distance ignores the up axis, and both being within ReachDistance and the level
            // being ready are required.
            return _character.ReadyPoint.position.DistanceIgnoreUpAxis(_character.transform.position) <=
                   _character.ReachDistance && GameLevelManager.Instance.IsReady;
        }
    }
}
