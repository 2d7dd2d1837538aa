/*
 * Condition checks for the stone boss state machine. Range checks combine horizontal distance with
 * an angle test against a left or right facing. The random-choice checks compare the values rolled
 * on StoneBossNpc with its rates, using <= and > so each pair covers every roll exactly once.
 * FinishAction reads the ActionProcessing flag that the action states raise.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossStateTransition
    {
        private NpcCharacter _character;
        private readonly StoneBossNpc _npc;

        public StoneBossStateTransition(NpcCharacter character, StoneBossNpc npc)
        {
            this._character = character;
            this._npc = npc;
        }

        // 是否到達可攻擊距離
        public bool ReachTarget()
        {
            if (_character.CurrentTarget == null)
            {
                return false;
            }

            var targetPosition = _character.CurrentTarget.position;
            var characterPosition = _character.transform.position;
            var dir = Vector3.Normalize(targetPosition - characterPosition);
            // front is whichever horizontal side the target is on, so the angle only grows as dir
            // tilts away from the x axis in depth or height.
            var front = dir.x < 0 ? Vector3.left : Vector3.right;
            var angle = Vector3Extensions.GetAngle(dir, front);
            // Distance ignores height; with the default radius 1, a target 0.8 away passes the
            // distance part and one 1.2 away fails.
            return targetPosition.DistanceIgnoreUpAxis(characterPosition) <= _npc.AttackRadius && angle <= _npc.AttackRangeAngle;
        }

        // 是否不到到達可攻擊距離
        public bool NotReachTarget()
        {
            return !ReachTarget();
        }

        // 是否面向有障礙物
        public bool IsForwardBlock()
        {
            var pivot = _character.transform.position;
            // Requires CurrentTarget to be set; unlike ReachTarget there is no null check here.
            var direction = _character.CurrentTarget.position.DirectionIgnoreUpAxis(pivot);
            var rayDistance = 0.5f;
            // The target itself is excluded, so only other obstacles count as blocking.
            System.Func<RaycastHit, bool> filter = (RaycastHit castHit) => castHit.transform != _character.CurrentTarget;
            if (PhysicsUtils.AngleRaycastDetection(pivot, direction, rayDistance, 35, out RaycastHit hit, filter))
            {
                // A detected block resets the dodge timer as a side effect of the check.
                _character.ResetCurrentDodgeTime();
                return true;
            }

            return false;
        }

        public bool FinishAction()
        {
            return !_character.ActionProcessing;
        }

        public bool CheckAttack()
        {
            return ReachTarget() && _npc.AttackRandomValue <= _npc.UseAttackRate;
        }

        public bool CheckAssault()
        {
            return ReachTarget() && _npc.AttackRandomValue > _npc.UseAttackRate;
        }

        public bool CheckAction1()
        {
            return _npc.ActionRandomValue <= _npc.UseActionRate1;
        }

        public bool CheckAction2()
        {
            return _npc.ActionRandomValue > _npc.UseActionRate1;
        }
    }
}
