/*
 * Turns three animation-event methods into events. BossNpc_02 subscribes its melee hit, pull and
 * finishing strike to them. Empty default delegates make raising an event without subscribers a
 * no-op.
 */
using System;

namespace Mortal.Battle
{
    public class BossNpc_02_AnimationEvent : CharacterAnimationEvent
    {
        public event Action OnAttack1 = delegate { };
        public event Action Fishing = delegate { };
        public event Action OnAttack2 = delegate { };

        public void CharacterAttack1()
        {
            OnAttack1();
        }

        public void CharacterFishing()
        {
            Fishing();
        }

        public void CharacterAttack2()
        {
            OnAttack2();
        }
    }
}
