/*
 * Leaps the first warrior at its target. OnEnter blocks transitions, sets ActionProcessing,
 * switches to the dodge layer with JumpSpeed added and faces the target. It then fixes a landing
 * point just short of the target and triggers the jump-attack animation. OnUpdate moves toward
 * that point while StartJump holds, and OnExit restores the speed, layer and flag.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpc_01_JumpAttackState : State
    {
        #region property
        #endregion

        #region field
        private readonly NpcCharacter _character;
        private WarriorNpc_01 _npc;

        private Vector3 _groundPosition;
        private Vector3 _direction;

        private int _originLayer;
        #endregion

        #region constructor
        public WarriorNpc_01_JumpAttackState(NpcCharacter character, WarriorNpc_01 npc)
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
            _npc.StartJump = true;

            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.JumpSpeed); 

            if (_character.CurrentTarget != null)
            {
                _character.TowardTarget();

                // The landing point is taken once on entry, so the leap does not follow a target
                // that moves afterwards.
                _groundPosition = _character.CurrentTarget.position;
                _direction = Vector3.Normalize(_groundPosition - _npc.transform.position);

                // Pulls the landing point back along x by a tenth of the x direction, so a leap
                // from x 0 at a target on x 2 lands at x 1.9. Movement stops within 0.1 of that
                // point.
                _groundPosition.x -= _direction.x * 0.1f;

                _npc.Attack2();
            }
        }

        public override void OnUpdate()
        {
            if (_npc.StartJump)
            {
                if (Vector3.Distance(_npc.transform.position, _groundPosition) >= 0.1f)
                {
                    _character.Character.Movement.Move(_direction, true);
                }
            }
        }
        public override void OnExit()
        {
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();

            _character.gameObject.layer = _originLayer;
            _npc.StartJump = false;
        }
        #endregion

        #region private method
        #endregion
    }
}
