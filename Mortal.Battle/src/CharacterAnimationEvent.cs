/*
 * Relays animation events to C# events: the Animator calls these public methods by name,
 * subscribers such as Character react, and PlaySound hands a sound's key to the shared sound
 * manager.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterAnimationEvent : MonoBehaviour
    {
        public event Action OnDie = () => { };
        public event Action OnAttack = () => { };
        public event Action OnEnd = () => { };

        public void CharacterDie()
        {
            OnDie();
        }

        public void CharacterAttack()
        {
            OnAttack();
        }

        public void CharacterAnimationEnd()
        {
            OnEnd();
        }

        public void PlaySound(Core.SoundData data)
        {
            Core.SoundManager.Instance.PlaySound(data.Key);
        }
    }
}
