/*
 * Animation event receiver for this npc that re-raises two attack moments as C# events for
 * subscribers.
 */
using System;

namespace Mortal.Battle
{
    public class WarriorNpcAnimationEvent_03 : CharacterAnimationEvent
    {
        /// <summary>
        /// Starting each event with an empty handler lets the raise calls run even when nothing has
        /// subscribed.
        /// </summary>
        public event Action OnAttack1 = () => { };

        public event Action OnAttack2 = () => { };
    
        // 動畫事件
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
