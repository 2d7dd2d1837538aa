/*
 * Predicates that let the state machine leave the action and approach states for a move. Each
 * compares the move rolled by Girl_03_Npc with the horizontal distance to the current target.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Girl_03_NpcStateTransition
    {
        private readonly NpcCharacter _character;
        private readonly Girl_03_Npc _npc;

        public Girl_03_NpcStateTransition(NpcCharacter character, Girl_03_Npc npc)
        {
            _character = character;
            _npc = npc;
        }

        /// <summary>
        /// 目標進入出招距離內，且下個招式為移動攻擊時
        /// </summary>
        public bool CanMoveAttack()
        {
            return _npc.NextAction == Girl_03_NpcActionType.MoveAttack && IsTargetInDistance(_npc.MoveAttackTriggerDistance);
        }

        /// <summary>
        /// 目標進入飛踢出招距離內，且下個招式為飛踢時
        /// </summary>
        public bool CanKick()
        {
            // Example: with a kick trigger distance of 5 and a target 4.8 away, this is true when
            // the rolled move is Kick.
            return _npc.NextAction == Girl_03_NpcActionType.Kick && IsTargetInDistance(_npc.KickTriggerDistance);
        }

        public bool CanJump()
        {
            return _npc.NextAction == Girl_03_NpcActionType.Jump;
        }

        private bool IsTargetInDistance(float triggerDistance)
        {
            // Without a target, no distance check passes, so neither move attack nor kick can
            // start.
            if (_character.CurrentTarget == null)
            {
                return false;
            }

            float distance = _character.CurrentTarget.position.DistanceIgnoreUpAxis(_character.transform.position);
            // The comparison is inclusive, so a target exactly at the trigger distance counts as
            // in range.
            return distance <= triggerDistance;
        }
    }
}
