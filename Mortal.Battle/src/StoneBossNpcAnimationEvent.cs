/*
 * Turns the three animation-event calls into C# events. Each event starts with an empty handler,
 * so raising it with no subscribers is harmless.
 */
using System;

namespace Mortal.Battle
{
    public class StoneBossNpcAnimationEvent : CharacterAnimationEvent
    {
        public event Action OnAttack1 = () => { };
        public event Action OnAttack2 = () => { };
        public event Action OnAttack3 = () => { };

        public void CharacterAttack1() => OnAttack1();
        public void CharacterAttack2() => OnAttack2();
        public void CharacterAttack3() => OnAttack3();
    }
}
