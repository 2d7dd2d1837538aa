/*
 * Carries any IGameItem through a scriptable event: the asset type is created from the Create
 * menu, and the listener supplies the chosen event and its Inspector-set UnityEvent response to
 * the base listener.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using OBB.Framework.ScriptableEvent;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/Game Item Event")]
    public class GameItemEvent : GenericGameEvent<IGameItem> { }

    [Serializable]
    public class GameItemUnityEvent : UnityEvent<IGameItem> { }

    public class GameItemEventListener : GenericGameEventListener<IGameItem>
    {
        [SerializeField]
        private GameItemEvent _itemEvent;

        [SerializeField]
        private GameItemUnityEvent _itemResponse;

        protected override GenericGameEvent<IGameItem> _baseEvent => _itemEvent;

        protected override UnityEvent<IGameItem> _baseResponse => _itemResponse;
    }
}
