using System;
using UnityEngine;
using UnityEngine.Events;

namespace OBB.Framework.ScriptableEvent
{
    [CreateAssetMenu(menuName = "OBB/Event/Integer Event")]
    public class IntegerGameEvent : GenericGameEvent<int> { }

    [Serializable]
    public class IntegerUnityEvent : UnityEvent<int> { }

    /// <summary>
    /// The scene side of an IntegerGameEvent: hands each raised value to the response set in the inspector.
    /// </summary>
    public class IntegerGameEventListener : GenericGameEventListener<int>
    {
        [SerializeField] private IntegerGameEvent _event;

        [SerializeField] private IntegerUnityEvent _response;

        protected override GenericGameEvent<int> _baseEvent => _event;

        protected override UnityEvent<int> _baseResponse => _response;
    }
}
