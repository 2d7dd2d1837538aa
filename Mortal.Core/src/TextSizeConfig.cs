/*
 * Pairs a character limit with a size; CheckTextSize is true when the text length is at most
 * Count, and throws on null text.
 */
using System;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class TextSizeConfig
    {
        [SerializeField] private int _count;

        public int Count => _count;

        [SerializeField] private int _size;

        public int Size => _size;

        public bool CheckTextSize(string text)
        {
            return text.Length <= _count;
        }
    }
}
