/*
 * Sends a SetSkillButton through a scriptable event: an asset type for the Create menu, a concrete
 * UnityEvent subclass Unity can serialize, and a listener that gives both to its generic base
 * class.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/SetSkillButtonEvent")]
    public class SetSkillButtonEvent : GenericGameEvent<SetSkillButton> { }

    [Serializable]
    public class SetSkillButtonUnityEvent : UnityEvent<SetSkillButton> { }

    public class SetSkillButtonEventListener : GenericGameEventListener<SetSkillButton>
    {
        [SerializeField]
        private SetSkillButtonEvent _itemEvent;

        [SerializeField]
        private SetSkillButtonUnityEvent _itemResponse;

        protected override GenericGameEvent<SetSkillButton> _baseEvent => _itemEvent;

        protected override UnityEvent<SetSkillButton> _baseResponse => _itemResponse;
    }
}
