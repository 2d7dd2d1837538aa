/*
 * Boss melee state: it sets the NpcCharacter's ActionProcessing and, when a target exists, turns
 * toward it and starts Attack1. The hit itself lands later through the animation event. It does
 * not change CanTransition.
 */
using UnityEngine;


namespace Mortal.Battle
{
    public class BossNpc_02_AttackState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_02 _npc;
        private CharacterHealth _targetHealth;

        public BossNpc_02_AttackState(NpcCharacter character, BossNpc_02 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            _character.ActionProcessing = true;
            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();
                // 傷害在BossNpc_02_AnimationEvent
                _character.TowardTarget();
                _npc.Attack1();
            }
        }
    }
}
