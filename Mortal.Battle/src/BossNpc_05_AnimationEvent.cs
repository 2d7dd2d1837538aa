/*
 * Relays three animator event callbacks to C# events that BossNpc_05 subscribes to. Each event
 * starts with an empty handler, so invoking it with no subscribers does nothing.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05_AnimationEvent : CharacterAnimationEvent
    {
        public event System.Action OnAttack1 = () => { };
        public event System.Action OnAttack2 = () => { };
        public event System.Action OnJump    = () => { };


        public void CharacterAttack1() { OnAttack1.Invoke(); }

        public void CharacterAttack2() { OnAttack2.Invoke(); }

        public void StartJump() { OnJump.Invoke(); }
    }
}
