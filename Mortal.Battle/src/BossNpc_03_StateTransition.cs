/*
 * Holds this boss's transition conditions: whether the target is in melee reach, whether the way
 * toward it is blocked, whether the current action has finished, and which branch the latest roll
 * chose. Each method reads NpcCharacter and BossNpc_03 at call time and stores nothing beyond
 * those two references.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Boss NPC_03 狀態機搭配樹用
    /// </summary>
    public class BossNpc_03_StateTransition
    {
        private NpcCharacter _character;

        private readonly BossNpc_03 _npc;

        /// <summary>
        /// 建構子
        /// </summary>
        public BossNpc_03_StateTransition(NpcCharacter character, BossNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }

        /// <summary>
        /// 是否抵達攻擊範圍
        /// </summary>
        public bool ReachTarget()
        {
            if (_character.CurrentTarget == null)
            {
                return false;
            }

            Vector3 target = _character.CurrentTarget.position;
            Vector3 currentPos = _character.transform.position;
            Vector3 dir = Vector3.Normalize(target - currentPos);

            // Passes only if the flat distance is within AttackRadius and dir, including its
            // height component, lies within AttackRangeAngle of the left or right axis on the
            // target's side. For example, with a radius of 1, a target 0.9 flat units away passes
            // the distance test and one at 1.1 fails.
            float distance = Vector3Extensions.DistanceIgnoreUpAxis(target, currentPos);

            Vector3 direction = dir.x < 0 ? Vector3.left : Vector3.right;
            float angle = Vector3Extensions.GetAngle(dir, direction);

            // Mirrors the melee handler's filter. Here, though, distance is flat, while the
            // handler's OverlapSphere measures full 3D distance.
            return distance <= _npc.AttackRadius && angle <= _npc.AttackRangeAngle;
        }

        /// <summary>
        /// 不是否抵達攻擊範圍
        /// </summary>
        public bool NotReachTarget() => ReachTarget() == false;

        /// <summary>
        /// 是否前方有障礙物無法閃避
        /// </summary>
        public bool IsForwardBlock()
        {
            // Requires a current target, because CurrentTarget is dereferenced without a check.
            Vector3 currentPos = _character.transform.position;
            Vector3 targetDir = _character.CurrentTarget.position.DirectionIgnoreUpAxis(currentPos);
            float rayDistance = 0.5f;
            bool FilterResult(RaycastHit castHit)
            {
                // Hits on the target's own transform do not count as blocking.
                return castHit.transform != _character.CurrentTarget;
            }

            if (PhysicsUtils.AngleRaycastDetection(currentPos, targetDir, rayDistance, 35f, out _, FilterResult))
            {
                //無法往目標方向閃避，重置擺蕩時間
                _character.ResetCurrentDodgeTime();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 是否正在行動
        /// </summary>
        public bool FinishAction()
        {
            // Returns true once ActionProcessing is false, which releases the attack and ultimate
            // states back to action.
            return _character.ActionProcessing == false;
        }

        public bool CheckAction1()
        {
            // With UseActionRate1 at 0.8, a roll of 0.8 or below returns true here and
            // CheckAction2 returns false.
            return _npc.ActionRandomValue <= _npc.UseActionRate1;
        }

        public bool CheckAction2()
        {
            return _npc.ActionRandomValue > _npc.UseActionRate1;
        }

    }
}
