/*
 * Relays two attack animation events to listeners; each event starts with an empty handler, so
 * raising it without subscribers does nothing.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{

    public class WarriorNpcAnimationEvent_03 : CharacterAnimationEvent
    {
        public event Action OnAttack1 = () => { };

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
