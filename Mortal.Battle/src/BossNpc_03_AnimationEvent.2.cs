/*
 * Relays animation-clip callbacks to C# events: CharacterAttack1 raises OnAttack1 and
 * CharacterAttack2 raises OnAttack2, and BossNpc_03 handles both to deal damage.
 */
using System;

namespace Mortal.Battle
{
    /// <summary>
    /// 動畫事件 - BossNpc_3
    /// </summary>
    public class BossNpc_03_AnimationEvent : CharacterAnimationEvent
    {
        /// <summary>
        /// Starting with an empty handler makes Invoke a no-op when nothing is subscribed.
        /// </summary>
        public event Action OnAttack1 = () => {};

        public event Action OnAttack2 = () => {};

        /// <summary>
        /// 一般攻擊1
        /// </summary>
        public void CharacterAttack1()
        {
            OnAttack1.Invoke();
        }

        /// <summary>
        /// 一般攻擊2
        /// </summary>
        public void CharacterAttack2()
        {
            OnAttack2.Invoke();
        }
    }
}
