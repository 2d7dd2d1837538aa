/*
 * Runs the stone boss's charge. On entry it blocks transitions, marks the NPC as busy, clears the
 * assault flag, raises move speed and switches to the dodge layer; with a target, it also turns
 * and starts the assault. Each update moves along the boss's AssaultDirection only while
 * StartAssault is true, and exit restores the speed and layer.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossAssaultState : State
    {
        private readonly NpcCharacter _character;
        private StoneBossNpc          _npc;
        private int                     _originLayer;
        private CharacterHealth         _targetHealth;

        public StoneBossAssaultState(NpcCharacter character, StoneBossNpc npc) { _character = character; _npc = npc; }

        public override void OnEnter()
        {
            CanTransition               = false;
            _character.ActionProcessing = true;

            // Cleared so that movement waits until the boss raises the flag again during this
            // entry.
            _npc.StartAssault = false;

            _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.AssaultSpeed);

            // Saved before the swap so that OnExit can put the original layer back.
            _originLayer               = _character.gameObject.layer;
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
                var direction = _npc.AssaultDirection;
                _character.Character.Movement.Move(direction, true);
            }
        }
    }
}
