/*
 * Receives this NPC's animation events and re-raises them as C# events for Girl_03_Npc. On a move
 * start, it searches the playing clip for the next end event and sends the time until that event,
 * in real seconds, or -1 if none is found.
 */
using System;
using UnityEngine;

namespace Mortal.Battle {
    public class Girl_03_NpcAnimationEvent : CharacterAnimationEvent
    {
        /// <summary>
        /// The empty default delegates let the events be invoked without a null check.
        /// </summary>
        public event Action OnAttack1 = delegate { };
        public event Action<float> OnMoveStart = delegate { };
        public event Action OnMoveEnd = delegate { };

        private const string MOVE_END_EVENT = "CharacterMoveEnd";

        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void CharacterAttack1()
        {
            OnAttack1();
        }

        /// <summary>
        /// 攻擊移動開始，持續時間由同動畫的 MoveEnd 事件換算
        /// </summary>
        public void CharacterMoveStart(AnimationEvent evt)
        {
            OnMoveStart(GetMoveDuration(evt));
        }

        public void CharacterMoveEnd()
        {
            OnMoveEnd();
        }

        /// <summary>
        /// 計算同動畫內 MoveStart → MoveEnd 的實際秒數（換算動畫時間軸與速度倍率）
        /// </summary>
        private float GetMoveDuration(AnimationEvent evt)
        {
            AnimationClip clip = evt.animatorClipInfo.clip;
            if (clip == null)
            {
                return -1f;
            }

            // Picks the earliest CharacterMoveEnd after this event, so a clip with several move
            // windows pairs each start with its own end.
            float nearestTime = float.MaxValue;
            foreach (AnimationEvent clipEvent in clip.events)
            {
                if (clipEvent.functionName == MOVE_END_EVENT
                    && clipEvent.time > evt.time
                    && clipEvent.time < nearestTime)
                {
                    nearestTime = clipEvent.time;
                }
            }

            if (nearestTime == float.MaxValue)
            {
                return -1f;
            }

            // 把動畫時間軸的差距換成實際秒數（播放速度、speedMultiplier、Animator.speed）
            AnimatorStateInfo stateInfo = evt.animatorStateInfo;
            // Example: start at 0.2 and end at 0.7 in clip time, with state speed 1, multiplier 1
            // and Animator.speed 2, gives 0.5 / 2 = 0.25 seconds.
            float playbackSpeed = stateInfo.speed * stateInfo.speedMultiplier;
            if (_animator != null)
            {
                playbackSpeed *= _animator.speed;
            }

            if (playbackSpeed <= 0)
            {
                // A zero or negative speed falls back to 1 so the division stays finite and
                // positive.
                playbackSpeed = 1f;
            }

            return (nearestTime - evt.time) / playbackSpeed;
        }
    }
}
