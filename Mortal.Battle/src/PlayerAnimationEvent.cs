/*
 * Relays the player character's animation callbacks as C# events, where each public Character
 * method raises the event with the matching name, for example CharacterBlock raising OnBlock.
 * Every event starts with an empty handler, so Invoke never meets a null delegate even when
 * nothing has subscribed. Outside code can only add or remove its own handlers, so that empty
 * handler stays in place.
 */
namespace Mortal.Battle
{
    public class PlayerAnimationEvent : CharacterAnimationEvent
    {
        public event System.Action OnAttack1 = () => { };

        public event System.Action OnAttack2 = () => { };        
        
        public event System.Action OnAttack3 = () => { };        

        public event System.Action OnTalk = () => { };

        public event System.Action OnSpecialAttack1 = () => { };

        public event System.Action OnSpecialAttack2 = () => { };

        public event System.Action OnShield = () => { };

        public event System.Action OnBlock = () => { };
        
        public void CharacterAttack1()
        {
            OnAttack1.Invoke();
        }

        public void CharacterAttack2()
        {
            OnAttack2.Invoke();
        }

        public void CharacterAttack3()
        {
            OnAttack3.Invoke();
        }

        public void CharacterTalk()
        {
            OnTalk.Invoke();
        }

        public void CharacterSpecialAttack1()
        {
            OnSpecialAttack1.Invoke();
        }

        public void CharacterSpecialAttack2()
        {
            OnSpecialAttack2.Invoke();
        }

        public void CharacterShield()
        {
            OnShield.Invoke();
        }

        public void CharacterBlock()
        {
            OnBlock.Invoke();
        }
    }
}
