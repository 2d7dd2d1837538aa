/*
 * Runs the stone boss's charge. Entry locks transitions, raises the speed multiplier, moves the
 * character onto the dodge layer and starts the assault animation. Movement waits until the
 * animation event sets StartAssault, then each update moves along the fixed assault direction.
 * Exit restores the speed and the saved layer.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossAssaultState : State
    {
        private readonly NpcCharacter _character;
        private StoneBossNpc _npc;
        private int _originLayer;
        private CharacterHealth _targetHealth;

        public StoneBossAssaultState(NpcCharacter character, StoneBossNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            // Cleared so no movement happens until the charge animation event sets it again.
            _npc.StartAssault = false;
            _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.AssaultSpeed);
            // Saved so OnExit can put the character back on its own layer.
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();
                _character.TowardTarget();
                _npc.Assault();
            }
        }

        public override void OnExit()
        {
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();
            _character.gameObject.layer = _originLayer;
        }

        public override void OnUpdate()
        {
            if (_npc.StartAssault)
            {
                Vector3 direction = _npc.AssaultDirection;
                _character.Character.Movement.Move(direction, true);
            }
        }
    }
}
