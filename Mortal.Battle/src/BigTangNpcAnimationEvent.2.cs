/*
 * Adds two attack events that animation clips raise through CharacterAttack1 and CharacterAttack2.
 * Both events start with an empty delegate, so raising them needs no null check.
 */
using System;

namespace Mortal.Battle
{
    /// <summary>
    /// 大唐Npc動畫事件
    /// </summary>
    public class BigTangNpcAnimationEvent : CharacterAnimationEvent
    {
        /// <summary>
        /// 攻撃一
        /// </summary>
        public event Action OnAttack1 = () => { };

        /// <summary>
        /// 攻撃二
        /// </summary>
        public event Action OnAttack2 = () => { };

        public void CharacterAttack1()
        {
            OnAttack1();
        }

        public void CharacterAttack2()
        {
            OnAttack2();
        }
    }
}
