/*
 * Shoot-and-retreat state for the special 404 NPC. On entry it locks transitions, boosts speed by
 * RetreatSpeed, picks a horizontal shoot direction toward the target and fires. OnUpdate then
 * waits for the NPC's IsAttackMoving flag and backs away opposite the shot until RetreatDistance
 * is covered or the flag drops. OnExit clears the speed boost and the flag.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Special_404_Npc_ShootState : State
    {
        private readonly NpcCharacter _character;
        private readonly Special_404_Npc _npc;

        private Vector3 _direction;
        private Vector3 _startPosition;

        private bool _isMoving;
        private bool _finished;

        public Special_404_Npc_ShootState(NpcCharacter character, Special_404_Npc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            _npc.IsAttackMoving = false;

            _isMoving = false;
            _finished = false;

            _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.RetreatSpeed);

            Vector3 shootDir = Vector3.right;
            if (_character.CurrentTarget != null)
            {
                // Only the sign of the x difference matters: a target at x 3 and the NPC at x 5
                // give -2, so it shoots left and retreats right. With no target it shoots right.
                shootDir = _character.CurrentTarget.position.x - _character.transform.position.x < 0 ? Vector3.left : Vector3.right;

                _character.TowardTarget();
            }
            _npc.ShootDirection = shootDir;


            _direction = -shootDir;

            _npc.Shoot();
        }

        public override void OnUpdate()
        {
            if (_finished) return;

            // Before IsAttackMoving turns on, this only waits; once movement has started, the flag
            // turning off ends the retreat.
            if (!_npc.IsAttackMoving)
            {
                if (_isMoving)
                {
                    _finished = true;
                }
                return;
            }

            if (!_isMoving)
            {
                _isMoving = true;
                _startPosition = _character.transform.position;
            }

            // Distance ignores the up axis; for example, a RetreatDistance of 2 stops the retreat
            // 2 units from where it began.
            float distance = Vector3Extensions.DistanceIgnoreUpAxis(_character.transform.position, _startPosition);
            if (distance >= (_npc.RetreatDistance))
            {
                // Finishing only stops movement, and CanTransition stays false until it is
                // released elsewhere.
                _finished = true;
                return;
            }

            // flip is false, so the character keeps facing the target while it backs away.
            _character.Character.Movement.Move(_direction, flip: false);
        }

        public override void OnExit()
        {
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();

            _npc.IsAttackMoving = false;
        }
    }
}
