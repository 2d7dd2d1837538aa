/*
 * Maps a key and a root type to an animator state name, set in the inspector and exposed
 * read-only. Both strings default to empty rather than null.
 */
using System;
using UnityEngine;

namespace Mortal.Combat 
{
    /// <summary>
    /// 玩家動作
    /// </summary>
    [Serializable]
    public class CombatPlayerAnimationItem
    {
        public string Key { get { return _key; } }
        public CombatPlayerRootType Type { get { return _type; } }
        public string AnimState { get { return _animState; } }

        [SerializeField] private string _key = "";
        [SerializeField] private CombatPlayerRootType _type;
        [SerializeField] private string _animState = "";
    }
}
