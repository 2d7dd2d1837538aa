/*
 * Routes PlayerTalentData through a scriptable event: the Create menu entry reads
 * PlayerTalentEvent while the class is PlayerTalentDataEvent, and the listener supplies its
 * serialized _event and _response to the base listener via two overrides.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/PlayerTalentEvent")]
    public class PlayerTalentDataEvent : GenericGameEvent<PlayerTalentData> { }

    [Serializable]
    public class PlayerTalentDataUnityEvent : UnityEvent<PlayerTalentData> { }

    public class PlayerTalentDataEventListener : GenericGameEventListener<PlayerTalentData>
    {
        [SerializeField]
        private PlayerTalentDataEvent _event;

        [SerializeField]
        private PlayerTalentDataUnityEvent _response;

        protected override GenericGameEvent<PlayerTalentData> _baseEvent => _event;

        protected override UnityEvent<PlayerTalentData> _baseResponse => _response;
    }
}
