/*
 * Holds the transition predicates for the two-attack NPC, reading both the NpcCharacter and the
 * NPC. A kick needs the target within the attack radius and angle and a roll at or below the rate.
 * A jump needs the target within the maximum jump distance and a roll above the rate. FinishAction
 * follows the ActionProcessing flag, which the animation-end event clears. IsForwardBlock has a
 * side effect: it resets the dodge timer whenever it reports a block.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 大唐Npc狀態轉換類
    /// </summary>
    public class BigTangNpcStateTransition
    {
        /// <summary>
        /// 大唐Npc
        /// </summary>
        private readonly BigTangNpc _npc;

        /// <summary>
        /// NpcCharacter類
        /// </summary>
        private NpcCharacter _character;

        public BigTangNpcStateTransition(NpcCharacter character, BigTangNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        /// <summary>
        /// 完成行為
        /// </summary>
        /// <returns>完成行為回傳true</returns>
        public bool FinishAction()
        {
            // This becomes true only after the animation-end handler clears the flag that the
            // attack or jump state set.
            return !_npc.ActionProcessing;
        }

        /// <summary>
        /// 正面有阻擋
        /// </summary>
        /// <returns>正面阻擋回傳true</returns>
        public bool IsForwardBlock()
        {
            Vector3 origin = _character.transform.position;
            // CurrentTarget is dereferenced here with no null check.
            Vector3 direction = _character.CurrentTarget.position.DirectionIgnoreUpAxis(origin);
            float checkHeight = 0.5f;
           
            RaycastHit forwardBlock;
            // Casts toward the target from 0.5 above the origin. Hits on the target itself are
            // filtered out, so only other obstacles count as a block.
            if (PhysicsUtils.AngleRaycastDetection(origin, direction, checkHeight, 35, out forwardBlock,
                    castHit => castHit.transform != _character.CurrentTarget))
            {
                // Reporting a block also resets the dodge time, so this check changes state every
                // time it returns true.
                _character.ResetCurrentDodgeTime();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 看是否啟動踢腿
        /// </summary>
        /// <returns>啟動是踢腿回傳true</returns>
        public bool CheckKick()
        {
            // Example: with the target in reach, rate 0.7 and roll 0.4, the kick starts. With roll
            // 0.8 it does not, but CheckJump may.
            if (ReachTarget() && _npc.ActionRandomValue <= _npc.UseActionRate1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 看是否啟動跳躍
        /// </summary>
        /// <returns>啟動跳躍回傳true</returns>
        public bool CheckJump()
        {
            // Jump takes the remaining rolls above the rate. Like ReachTarget, it returns false
            // when there is no target.
            if (_character.CurrentTarget != null &&
                Vector3.Distance(_npc.transform.position, _character.CurrentTarget.position) <= _npc.MaxJumpDistance &&
                _npc.ActionRandomValue > _npc.UseActionRate1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 到達目標
        /// </summary>
        /// <returns>到達回傳true</returns>
        public bool ReachTarget()
        {
            // Without a target the check fails, so NotReachTarget then returns true.
            if (_character.CurrentTarget == null)
            {
                return false;
            }

            Vector3 target = _character.CurrentTarget.position;
            Vector3 position = _character.transform.position;
            Vector3 direction = Vector3.Normalize(target - position);
            // The facing axis is picked by which side the target is on, matching the close hit's
            // cone in BigTangNpc.
            Vector3 relative = direction.x < 0 ? Vector3.left : Vector3.right;
            float angle = direction.GetAngle(relative);

            // Distance ignores the up axis here, unlike the full 3D distance CheckJump uses.
            return target.DistanceIgnoreUpAxis(position) <= _npc.AttackRadius && angle <= _npc.AttackRangeAngle;
        }

        /// <summary>
        /// 不在攻擊可行距離
        /// </summary>
        /// <returns>到達回傳true</returns>
        public bool NotReachTarget()
        {
            // Returns true when there is no target, because ReachTarget returns false then.
            return !ReachTarget();
        }
    }
}
