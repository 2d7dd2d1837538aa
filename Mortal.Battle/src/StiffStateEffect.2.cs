/*
 * Stiff stops the character for a short time, 0.15 s by default, and takes away its control. The
 * first Tick within the duration starts a stun animation of that length, and every such Tick pins
 * speed at zero and sets LoseControl. The first Tick after it restores control, resets speed and
 * sets IsFinished, so Remove has nothing left to undo.
 */
using UnityEngine;

namespace Mortal.Battle
{
    //異常效果：僵直
    public class StiffStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.Stiff;
        public bool IsFinished { get; set; }

        private readonly Character _character;
        private float _currentTime;
        private float _duration = 0.15f;
        private bool _isTrigger;

        public StiffStateEffect(Character character) :
            this(character, 0.15f)
        {
        }

        public StiffStateEffect(Character character, float duration)
        {
            _character = character;
            _currentTime = Time.time;
            _duration = duration;
            IsFinished = false;
        }

        public void Tick()
        {
            var diffTime = Time.time - _currentTime;
            if (diffTime <= _duration)
            {
                if (!_isTrigger)
                {
                    _character.Animation.TriggerStun(_duration);
                    _isTrigger = true;
                }
                _character.Movement.SetSpeed(0f);
                _character.LoseControl = true;
            }
            else
            {
                _character.LoseControl = false;
                IsFinished = true;
                _character.Movement.ResetSpeed();
            }
        }

        public void Remove()
        {
        }
    }
}
