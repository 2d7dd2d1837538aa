/*
 * Adds two attack events to CharacterAnimationEvent; each public method raises one of them, and
 * BigTangNpc subscribes to both.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 大唐動畫事件
    /// </summary>
    public class BigTangNpcAnimationEvent : CharacterAnimationEvent
    {
        /// <summary>
        /// Initialised with empty handlers so raising them with no subscribers does not throw.
        /// </summary>
        public event Action OnAttack1 = () => { };
        public event Action OnAttack2 = () => { };

        /// <summary>
        /// 角色生成近戰攻擊特效
        /// </summary>
        public void CharacterAttack1()
        {
            OnAttack1();
        }

        /// <summary>
        /// 震波攻擊
        /// </summary>
        public void CharacterAttack2()
        {
            OnAttack2();
        }
    }
}
