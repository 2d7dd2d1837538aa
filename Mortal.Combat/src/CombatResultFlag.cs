/*
 * Stores a flag and a target state; Apply writes that state onto the flag.
 */
using Mortal.Core;
using System;
using UnityEngine;

namespace Mortal.Combat
{
    [Serializable]
    public class CombatResultFlag
    {
        [SerializeField] private FlagData _flag;
        [SerializeField] private int _state;

        public void Apply()
        {
            _flag.State = _state;
        }
    }
}
