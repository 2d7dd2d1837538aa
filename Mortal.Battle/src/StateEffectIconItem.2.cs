/*
 * Serializable pairing of a status-effect type with its icon sprite; the type defaults to Angry
 * for new inspector entries.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class StateEffectIconItem
    {
        [SerializeField] private StateEffectType _type = StateEffectType.Angry;
        [SerializeField] private Sprite _sprite;

        public StateEffectType Type => _type;
        public Sprite Sprite => _sprite;
    }
}
