/*
 * Pairs a state-effect type with the sprite shown for it; in the inspector the type defaults to
 * Angry.
 */
using System;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class StateEffectIconItem
    {
        [SerializeField]
        private StateEffectType _type = StateEffectType.Angry;
        public StateEffectType Type => _type;

        [SerializeField]
        private Sprite _sprite;
        public Sprite Sprite => _sprite;

    }
}
