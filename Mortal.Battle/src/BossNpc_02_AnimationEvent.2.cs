/*
 * Relays the boss's animation callbacks as three C# events, one raised by each public method; the
 * empty default delegates let each event be raised with no subscribers and no null check.
 */
using System;
namespace Mortal.Battle
{
    public class BossNpc_02_AnimationEvent : CharacterAnimationEvent
    {
        public event Action OnAttack1 = () => { };
        public event Action Fishing = () => { };
        public event Action OnAttack2 = () => { };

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
