/*
 * Adds a flee animation event: `CharacterFlee` raises `OnFlee`, which starts with an empty handler
 * so raising it never hits a null delegate.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    public class NeutralNpcAnimationEvent_01 : CharacterAnimationEvent
    {
        public event Action OnFlee = () => { };

        public void CharacterFlee()
        {
            OnFlee();
        }
    }
}
