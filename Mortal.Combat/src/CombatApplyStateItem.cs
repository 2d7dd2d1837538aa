/*
 * Describes a state effect to apply, edited in the inspector: the effect, its chance to trigger,
 * how many to cast, who receives it and an accompanying visual effect. Each value is a private
 * serialized field exposed only through a read-only property, so only the editor or serialization
 * sets it.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Combat
{
    [Serializable]
    public class CombatApplyStateItem 
    {
        public CombatStateEffectScriptable Effect { get { return _effect; } }
        public float CastRate { get { return _castRate; } }
        public CombatCharacterType CastType { get { return _castType; } }
        public CombatVFXItem VFXItem { get { return _vfxItem; } }
        public int CastCount { get { return _castCount; } }

        [SerializeField][Label("賦予狀態")] private CombatStateEffectScriptable _effect;
        /// <summary>
        /// The inspector keeps the chance between 0 and 1. It defaults to 1.
        /// </summary>
        [SerializeField][Label("觸發機率")][Min(0)][MaxValue(1)] private float _castRate = 1;
        [SerializeField][Label("發動數量")][Min(1)] private int _castCount = 1;
        [SerializeField][Label("施放對象")] private CombatCharacterType _castType = CombatCharacterType.我方;
        [SerializeField] CombatVFXItem _vfxItem;
    }
}
