/*
 * A marker effect for the angry state: it records its start time and clears IsFinished, but its
 * Tick and Remove do nothing, so it changes nothing on the character by itself.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class AngryStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.Angry;
        public bool IsFinished { get; set; }

        private readonly Character _character;
        private float _currentTime;

        public AngryStateEffect(Character character)
        {
            _character = character;
            _currentTime = Time.time;
            IsFinished = false;
        }

        public void Tick()
        {
        }

        public void Remove()
        {
        }
    }
}
