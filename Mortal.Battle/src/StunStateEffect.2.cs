/*
 * Stun keeps a character at zero speed for the given duration, starting the stun animation once on
 * the first Tick. The first Tick past the duration resets speed and sets IsFinished. Unlike the
 * stiff effect, it does not touch LoseControl.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    //異常效果：暈眩
    public class StunStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.Stun;
        public bool IsFinished { get; set; }

        private readonly Character _character;
        private float _duration;
        private float _currentTime;
        private bool _isTrigger;

        public StunStateEffect(Character character, float duration)
        {
            _character = character;
            _duration = duration;
            _currentTime = Time.time;
            IsFinished = false;
        }

        public void Tick()
        {
            var diffTime = Time.time - _currentTime;
            // The <= test means a tick landing exactly on the duration boundary still stuns.
            if (diffTime <= _duration)
            {
                if (!_isTrigger)
                {
                    _character.Animation.TriggerStun(_duration);
                    _isTrigger = true;
                }
                _character.Movement.SetSpeed(0f);
            }
            else
            {
                IsFinished = true;
                _character.Movement.ResetSpeed();
            }
        }

        public void Remove()
        {
        }
    }
}
