/*
 * Carries a ShopItem through an event asset made from the Create menu; the listener component
 * hands its serialized event and UnityEvent response to the generic base listener.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/ShopItemEvent")]
    public class ShopItemEvent : GenericGameEvent<ShopItem> { }

    [Serializable]
    public class ShopItemUnityEvent : UnityEvent<ShopItem> { }

    public class ShopItemEventListener : GenericGameEventListener<ShopItem>
    {
        [SerializeField]
        private ShopItemEvent _itemEvent;

        [SerializeField]
        private ShopItemUnityEvent _itemResponse;

        protected override GenericGameEvent<ShopItem> _baseEvent => _itemEvent;

        protected override UnityEvent<ShopItem> _baseResponse => _itemResponse;
    }
}
