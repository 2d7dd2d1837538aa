/*
 * Runs one NPC attack. Entry acts only when a current target exists: it marks an action in
 * progress, caches the target's health, turns toward it, fires the first attack and resets the
 * attack timer. Update unlocks the state once the cached health is gone, and exit returns to idle.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class AttackState : State
    {
        private readonly NpcCharacter _character;
        private IAttackCharacter _attackCharacter;
        private CharacterHealth _targetHealth;
        private float _currentFireTime;

        public AttackState(NpcCharacter character, IAttackCharacter attackCharacter)
        {
            _character = character;
            _attackCharacter = attackCharacter;
        }

        public override void OnEnter()
        {
            // With no target, entry does nothing, leaving ActionProcessing and CanTransition as
            // they were.
            if (_character.CurrentTarget != null)
            {
                _character.ActionProcessing = true;
                _currentFireTime = 0;
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();
                _character.TowardTarget();
                _attackCharacter.Attack1();
                _character.ResetCurrentAttackTime();
            }
        }

        public override void OnExit()
        {
            _character.Character.Animation.TriggerIdle();
            CanTransition = true;
        }

        public override void OnUpdate()
        {
            // Unity's null check also treats a destroyed component as null, so a target without
            // CharacterHealth and a destroyed one both let the machine leave.
            if (_targetHealth == null)
            {
                CanTransition = true;
                return;
            }
        }
    }
}
