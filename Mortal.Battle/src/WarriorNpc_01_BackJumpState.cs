/*
 * Moves the first warrior straight back along the x axis, away from its target, after a jump
 * attack. OnEnter blocks transitions, sets ActionProcessing and puts the NPC on the dodge layer
 * with a speed boost. It then picks a landing point and triggers the back-jump animation. OnUpdate
 * moves toward that point, and OnExit undoes the speed, layer and jump flag.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpc_01_BackJumpState : State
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
        public WarriorNpc_01_BackJumpState(NpcCharacter character, WarriorNpc_01 npc)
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

            // Saved so that OnExit can restore whatever layer was in use before the dodge layer.
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.BackJumpSpeed); 

            if (_character.CurrentTarget != null)
            {
                _character.TowardTarget();

                float xDiff = Vector3.Normalize(_character.CurrentTarget.position - _npc.transform.position).x;
                // Backs away from the target's side. With the target at x 3 and the NPC at x 0,
                // this gives -1, so a BackJumpDistance of 1 lands at x -1. A target at the same x
                // gives +1.
                float dir = xDiff > 0 ? -1 : 1;
                _direction = new Vector3(dir, 0f, 0f);
                _groundPosition = _npc.transform.position;

                _groundPosition += _direction * _npc.BackJumpDistance;

                _npc.BackJump();
            }
        }

        public override void OnUpdate()
        {
            if (_npc.StartJump)
            {
                if (Vector3.Distance(_npc.transform.position, _groundPosition) >= 0.1f)
                {
                    _character.Character.Movement.Move(_direction, false);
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
