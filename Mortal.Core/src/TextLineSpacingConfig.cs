/*
 * Pairs a character limit with a line spacing value; CheckTextSize with Count 10 accepts 10
 * characters and rejects 11.
 */
using System;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class TextLineSpacingConfig
    {
        [SerializeField] private int _count;

        public int Count => _count;

        [SerializeField] private float _lineSpacing;

        public float LineSpacing => _lineSpacing;

        public bool CheckTextSize(string text)
        {
            return text.Length <= _count;
        }
    }
}
