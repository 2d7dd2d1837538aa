/*
 * Runs the second attack as a sprint toward the spot where the target stood on entry. The boss
 * moves to the dodge layer and gains extra speed, but starts moving only after the jump animation
 * event sets StartSprint. It stops once it is within 0.1 of the stored point, and exit restores
 * the speed, the layer and the flag.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05_Attack_2_State : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_05             _npc;
        private CharacterHealth        _targetHealth;
        private Vector3                _groundPosition;
        private Vector3                _direction;
        private int                    _originLayer;

        public BossNpc_05_Attack_2_State(NpcCharacter character, BossNpc_05 npc) { _character = character; _npc = npc; }

        public override void OnEnter()
        {
            CanTransition = false;
            // The sprint waits for the jump event, which sets this flag.
            _npc.StartSprint = false;
            _character.ActionProcessing = true;

            // Saved before the swap so that OnExit can put the original layer back.
            _originLayer          = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;

            _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.SprintSpeed);

            if (_character.CurrentTarget != null)
            {
                _character.TowardTarget();

                // The destination is fixed at entry, so later movement by the target does not
                // change it.
                _groundPosition   = _character.CurrentTarget.position;
                _direction        = Vector3.Normalize(_groundPosition - _npc.transform.position);
                // Pulls the stop point back toward the boss along x; for example, a target
                // straight along +x at x = 5 gives a stop point at 4.9.
                _groundPosition.x -= _direction.x * 0.1f;

                _npc.Attack2();
            }
        }

        public override void OnUpdate()
        {
            // Each frame moves along the direction fixed at entry until the boss is within 0.1 of
            // the stored point.
            if (_npc.StartSprint && Vector3.Distance(_npc.transform.position, _groundPosition) >= 0.1f)
            {
                _character.Character.Movement.Move(_direction, true);
            }
        }

        public override void OnExit()
        {
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();
            _character.gameObject.layer = _originLayer;

            _npc.StartSprint = false;
        }
    }
}
