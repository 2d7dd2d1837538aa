/*
 * Defines three states for the two-attack NPC. The action state idles, allows transitions and
 * rolls a new ActionRandomValue. The attack state blocks transitions, marks ActionProcessing,
 * turns toward the target and starts the close hit. The jump state does the same, and also moves
 * the NPC each update toward the target's position captured at entry while switching its layer to
 * Dodge, restoring that layer on exit. BigTangNpc clears ActionProcessing when an animation ends.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 大唐Npc行為狀態
    /// </summary>
    public class BigTangNpcActionState : State
    {
        /// <summary>
        /// NPCCharacter類
        /// </summary>
        private readonly NpcCharacter _character;

        /// <summary>
        /// 大唐Npc
        /// </summary>
        private BigTangNpc _npc;

        public BigTangNpcActionState(NpcCharacter character, BigTangNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // The action state allows transitions at once, so the move or search transitions can
            // fire right away.
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            // Each visit rolls again, so the kick-or-jump choice is made afresh every cycle.
            _npc.SetActionRandomValue();
        }
    }

    /// <summary>
    /// 大唐Npc攻击狀態
    /// </summary>
    public class BigTangNpcAttackState : State
    {
        /// <summary>
        /// NPCCharacter類
        /// </summary>
        private readonly NpcCharacter _character;

        /// <summary>
        /// 大唐Npc
        /// </summary>
        private BigTangNpc _npc;

        public BigTangNpcAttackState(NpcCharacter character, BigTangNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            // The flag is set before the animation starts so it is already true when the end event
            // clears it. Without a target, no animation is triggered.
            _npc.ActionProcessing = true;
            if (_character.CurrentTarget != null)
            {
                _character.TowardTarget();
                _npc.Attack();
            }
        }
    }

    /// <summary>
    /// 大唐Npc跳躍狀態
    /// </summary>
    public class BigTangNpcJumpState : State
    {
        /// <summary>
        /// NPCCharacter類
        /// </summary>
        private readonly NpcCharacter _character;

        /// <summary>
        /// 大唐Npc
        /// </summary>
        private BigTangNpc _npc;

        /// <summary>
        /// 地面位置
        /// </summary>
        private Vector3 _groundPosition;

        /// <summary>
        /// 方向
        /// </summary>
        private Vector3 _direction;

        /// <summary>
        /// 原始圖層
        /// </summary>
        private int _originLayer;

        public BigTangNpcJumpState(NpcCharacter character, BigTangNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _npc.ActionProcessing = true;
            _npc.StartJump = true;
            // The original layer is saved before switching to Dodge so OnExit can restore it.
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            if (_character.CurrentTarget != null)
            {
                _character.TowardTarget();
                // The landing point is fixed at entry, so the path does not follow a target that
                // moves afterwards.
                _groundPosition = _character.CurrentTarget.position;
                _direction = Vector3.Normalize(_groundPosition - _npc.transform.position);
                _npc.Jump();
            }
        }

        public override void OnUpdate()
        {
            // Movement stops once the NPC is within 0.1 of the landing point, or once StartJump is
            // cleared.
            if (_npc.StartJump && Vector3.Distance(_npc.transform.position, _groundPosition) >= 0.1f)
            {
                _character.Character.Movement.Move(_direction, true);
            }
        }

        public override void OnExit()
        {
            // Restores the layer and clears StartJump whichever way the state is left.
            _character.gameObject.layer = _originLayer;
            _npc.StartJump = false;
        }
    }
}
