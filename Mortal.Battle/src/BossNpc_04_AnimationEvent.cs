/*
 * Relays two animation-triggered calls to C# events. Each event starts with an empty handler, so
 * Invoke works even when nothing has subscribed.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Boss NPC_04 動畫事件
    /// </summary>
    public class BossNpc_04_AnimationEvent : CharacterAnimationEvent
    {
        public event Action OnAttack1 = () => { };
        public event Action OnAttack2 = () => { };

        public void CharacterAttack1()
        {
            OnAttack1.Invoke();
        }

        public void CharacterAttack2()
        {
            OnAttack2.Invoke();
        }

    }
}
