/*
 * Wires a BattleSkillData payload into the scriptable event system: an event asset type that can
 * be created from the Create menu, a serializable UnityEvent for Inspector responses, and a
 * listener that hands both to its base class.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/BattleSkillDataEvent")]
    public class BattleSkillDataEvent : GenericGameEvent<BattleSkillData> { }

    [Serializable]
    public class BattleSkillDataUnityEvent : UnityEvent<BattleSkillData> { }

    public class BattleSkillDataEventListener : GenericGameEventListener<BattleSkillData>
    {
        [SerializeField]
        private BattleSkillDataEvent _itemEvent;

        [SerializeField]
        private BattleSkillDataUnityEvent _itemResponse;

        protected override GenericGameEvent<BattleSkillData> _baseEvent => _itemEvent;

        protected override UnityEvent<BattleSkillData> _baseResponse => _itemResponse;
    }
}
