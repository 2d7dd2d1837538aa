/*
 * Broadcasts LibraryItemData through an event asset and routes it to a listener's UnityEvent; the
 * listener exposes its serialized _event and _response to the generic base listener through the
 * two overridden properties.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/Library Item Event")]
    public class LibraryItemEvent : GenericGameEvent<LibraryItemData> { }

    [Serializable]
    public class LibraryItemUnityEvent : UnityEvent<LibraryItemData> { }

    public class LibraryItemEventListener : GenericGameEventListener<LibraryItemData>
    {
        [SerializeField]
        private LibraryItemEvent _event;

        [SerializeField]
        private LibraryItemUnityEvent _response;

        protected override GenericGameEvent<LibraryItemData> _baseEvent => _event;

        protected override UnityEvent<LibraryItemData> _baseResponse => _response;
    }
}
