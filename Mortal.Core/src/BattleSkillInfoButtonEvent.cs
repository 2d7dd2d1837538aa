/*
 * Lets a BattleSkillInfoButton be raised through an event asset made from the Create menu and
 * received by a listener component, which hands its serialized event and UnityEvent response to
 * the base listener through two overrides.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/BattleSkillInfoButtonEvent")]
    public class BattleSkillInfoButtonEvent : GenericGameEvent<BattleSkillInfoButton> { }

    /// <summary>
    /// Non-generic so that Unity can serialize it in the Inspector.
    /// </summary>
    [Serializable]
    public class BattleSkillInfoButtonUnityEvent : UnityEvent<BattleSkillInfoButton> { }

    public class BattleSkillInfoButtonEventListener : GenericGameEventListener<BattleSkillInfoButton>
    {
        [SerializeField]
        private BattleSkillInfoButtonEvent _itemEvent;

        [SerializeField]
        private BattleSkillInfoButtonUnityEvent _itemResponse;

        protected override GenericGameEvent<BattleSkillInfoButton> _baseEvent => _itemEvent;

        protected override UnityEvent<BattleSkillInfoButton> _baseResponse => _itemResponse;
    }
}
