/*
 * Supplies the boss-specific predicates for the state machine: whether the target is in striking
 * position, whether the path to it is blocked, whether the current action has ended, and whether
 * the latest roll selects striking or fleeing. All of them read the NpcCharacter and BossNpc_04
 * passed in at construction.
 */
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 狀態轉換 - BossNpc_4
    /// </summary>
    public class BossNpc_04_StateTransition
    {
        private NpcCharacter _character;
        private readonly BossNpc_04 _npc;
        
        public BossNpc_04_StateTransition(NpcCharacter character, BossNpc_04 npc)
        {
            _character = character;
            _npc = npc;
        }

        /// <summary>
        /// 到達攻擊範圍
        /// </summary>
        public bool ReachTarget()
        {
            if (_character.CurrentTarget == null)
            {
                return false;
            }
            
            var targetPosition = _character.CurrentTarget.position;
            var position = _character.transform.position;
            // direction keeps its vertical component while forward is flattened to the target's
            // side, so a target at a different height yields a larger angle.
            var direction = Vector3.Normalize(targetPosition - position);
            var forward = direction.x < 0 ? Vector3.left : Vector3.right;
            var angle = Vector3Extensions.GetAngle(direction, forward);

            // Distance here ignores the up axis, whereas the strike's OverlapSphere is 3D. For
            // example, with radius 1, a target 0.8 away horizontally passes this test.
            return targetPosition.DistanceIgnoreUpAxis(position) <= _npc.AttackRadius && angle <= _npc.AttackRangeAngle;
        }

        /// <summary>
        /// 不在攻擊範圍
        /// </summary>
        public bool NotReachTarget()
        {
            return !ReachTarget();
        }
        
        /// <summary>
        /// 是否為前方的的障礙
        /// </summary>
        public bool IsForwardBlock()
        {
            var position = _character.transform.position;
            // Reads CurrentTarget without a null check, so this must only be evaluated while a
            // target is set.
            var direction = _character.CurrentTarget.position.DirectionIgnoreUpAxis(position);
            var offsetY = 0.5f; //角色Y軸偏移
            bool conditionFunc(RaycastHit castHit)
            {
                //排除檢測角色本身
                return castHit.transform != _character.CurrentTarget;
            }
                    
            // The detection receives the 0.5 offset and an angle argument of 35. Hits on the
            // current target's transform do not count as a block.
            if (PhysicsUtils.AngleRaycastDetection(position, direction, offsetY, 35f, out _, conditionFunc))
            {
                // A positive result also resets the dodge timer, every time the predicate
                // evaluates true.
                _character.ResetCurrentDodgeTime();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 結束動作
        /// </summary>
        public bool FinishAction()
        {
            // True once ActionProcessing, which the attack and flee states set on entry, has been
            // cleared.
            return !_character.ActionProcessing;
        }
        
        /// <summary>
        /// 檢測能否使用動作1
        /// </summary>
        /// <returns></returns>
        public bool CheckAction1()
        {
            // A roll at or below the rate picks the strike. With the default 0.8, a roll of 0.8
            // picks it, while 0.81 does not and CheckAction2 selects fleeing instead.
            return _npc.ActionRandomValue <= _npc.UseActionRate1;
        }

        /// <summary>
        /// 檢測能否使用動作2
        /// </summary>
        /// <returns></returns>
        public bool CheckAction2()
        {
            return _npc.ActionRandomValue > _npc.UseActionRate1;
        }
    }
}
