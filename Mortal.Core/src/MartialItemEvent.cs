/*
 * Sends a MartialItemPanel through an event asset and lets a listener component reply with an
 * Inspector-set UnityEvent; the asset's Create menu path reads BookItemEvent, but the payload is
 * the panel type.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/BookItemEvent")]
    public class MartialItemEvent : GenericGameEvent<MartialItemPanel> { }

    [Serializable]
    public class MartialItemUnityEvent : UnityEvent<MartialItemPanel> { }

    public class MartialItemEventListener : GenericGameEventListener<MartialItemPanel>
    {
        [SerializeField]
        private MartialItemEvent _itemEvent;

        [SerializeField]
        private MartialItemUnityEvent _itemResponse;

        protected override GenericGameEvent<MartialItemPanel> _baseEvent => _itemEvent;

        protected override UnityEvent<MartialItemPanel> _baseResponse => _itemResponse;
    }
}
