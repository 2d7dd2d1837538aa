/*
 * Dashes the second warrior toward its target for a limited time. OnEnter blocks transitions, sets
 * ActionProcessing, clears StartDashAttack and moves the NPC to the dodge layer with
 * DashAttackSpeed added. It then fixes the direction toward the target and triggers the attack
 * animation. OnExit restores the speed, layer and flag.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpc_02_DashAttackState : State
    {
        #region property
        #endregion

        #region field
        private readonly NpcCharacter _character;
        private WarriorNpc_02 _npc;

        private Vector3 _groundPosition;
        private Vector3 _direction;

        private int _originLayer;
        #endregion

        #region constructor
        public WarriorNpc_02_DashAttackState(NpcCharacter character, WarriorNpc_02 npc)
        {
            _character = character;
            _npc = npc;
        }
        #endregion

        #region public method
        #endregion

        #region override method
        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            // Cleared on entry, so OnUpdate moves nothing until the flag is true again.
            _npc.StartDashAttack = false;

            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.DashAttackSpeed); 

            if (_character.CurrentTarget != null)
            {
                Vector3 targetPosition = _character.CurrentTarget.position;
                _character.TowardTarget();

                _groundPosition = _character.transform.position;
                // The direction is fixed here, so the dash runs straight and does not follow the
                // target.
                _direction = Vector3.Normalize(targetPosition - _npc.transform.position);
                _groundPosition += _direction * _npc.MaxDashAttackTime;

                _npc.Attack2();
            }
        }

        public override void OnUpdate()
        {
            if (_npc.StartDashAttack)
            {
                // Moves only while more than 0.2 seconds of MaxDashAttackTime remain since
                // CurrentDodgeTime. With a value of 1.0, movement continues at 0.5 seconds (0.5
                // left) and stops at 0.85 (0.15 left), and FinishDashAttack releases the state
                // after 1.0.
                float current = Time.time - _character.CurrentDodgeTime;
                if(_npc.MaxDashAttackTime - current > 0.2f)
                {
                    _character.Character.Movement.Move(_direction, true);
                }
            }
        }
        public override void OnExit()
        {
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();

            _character.gameObject.layer = _originLayer;
            _npc.StartDashAttack = false;
        }
        #endregion

        #region private method
        #endregion
    }
}
