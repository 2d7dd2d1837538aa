/*
 * Tags a character with the Angry effect type. Tick and Remove are empty, so its only role is its
 * presence and Type, and it ends only when something outside sets IsFinished.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class AngryStateEffect : IStateEffect
    {

        private readonly Character _character;

        public StateEffectType Type => StateEffectType.Angry;
        public bool IsFinished { get; set; }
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
