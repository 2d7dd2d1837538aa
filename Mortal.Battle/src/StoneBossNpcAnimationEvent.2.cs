/*
 * Relays animation events to the stone boss: each public CharacterAttackN method raises the
 * matching OnAttackN event, and the empty default handlers mean raising never hits a null
 * delegate.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossNpcAnimationEvent : CharacterAnimationEvent
    {
        public event Action OnAttack1 = () => { };

        public event Action OnAttack2 = () => { };

        public event Action OnAttack3 = () => { };

        public void CharacterAttack1()
        {
            OnAttack1();
        }

        public void CharacterAttack2()
        {
            OnAttack2();
        }

        public void CharacterAttack3()
        {
            OnAttack3();
        }
    }
}
