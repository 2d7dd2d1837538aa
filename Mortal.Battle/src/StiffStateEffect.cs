/*
 * Briefly freezes a character. For its duration, 0.15 seconds unless given, each tick holds speed
 * at zero and sets LoseControl, and the stun animation plays once. The first tick past the
 * duration restores control and speed and finishes the effect.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 硬直.
    /// </summary>
    public class StiffStateEffect : IStateEffect
    {
        private readonly Character _character;
        private float _currentTime;
        private bool _isTrigger;

        public StateEffectType Type => StateEffectType.Stiff;
        public bool IsFinished { get; set; }


        private float _duration = 0.15f;

        public StiffStateEffect(Character character) : this(character, 0.15f)
        { }

        public StiffStateEffect(Character character, float duration)
        {
            _character = character;
            _currentTime = Time.time;
            _duration = duration;
            IsFinished = false;
        }

        public void Tick()
        {
            // The bound is inclusive, so a tick exactly at the end still freezes the character.
            if (Time.time - _currentTime <= _duration)
            {
                if (!_isTrigger)
                {
                    _character.Animation.TriggerStun(_duration);
                    _isTrigger = true;
                }
                _character.Movement.SetSpeed(0);
                _character.LoseControl = true;
                return;
            }

            // Cleanup happens here in Tick, not in Remove, which is empty.
            _character.LoseControl = false;
            IsFinished = true;
            _character.Movement.ResetSpeed();
        }

        public void Remove()
        {
        }
    }
}
