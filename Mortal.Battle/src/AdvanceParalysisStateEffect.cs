/*
 * Holds a character in a heavy paralysis. Construction starts a shake animation. Every tick while
 * not finished re-triggers a 0.1 second stun, makes the character take maximum damage and pins its
 * movement speed at zero.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class AdvanceParalysisStateEffect : IStateEffect
    {

        private readonly Character _character;

        public StateEffectType Type => StateEffectType.AdvanceParalysis;
        public bool IsFinished { get; set; }

        public AdvanceParalysisStateEffect(Character character)
        {
            _character = character;
            IsFinished = false;
            _character.Animation.StartShake();
        }

        public void Tick()
        {
            DealEffect();
        }

        private void DealEffect()
        {
            // No code in this class sets IsFinished to true, so these three calls repeat every
            // tick until the owner marks the effect finished.
            if (!IsFinished)
            {
                _character.Animation.TriggerStun(0.1f);
                _character.SetTakeMaxDamage(true);
                _character.Movement.SetSpeed(0);
            }
        }

        public void Remove()
        {
        }
    }
}
