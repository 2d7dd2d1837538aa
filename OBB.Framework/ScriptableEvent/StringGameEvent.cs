using System;
using UnityEngine;
using UnityEngine.Events;

namespace OBB.Framework.ScriptableEvent
{
    [CreateAssetMenu(menuName = "OBB/Event/String Event")]
    public class StringGameEvent : GenericGameEvent<string> { }

    [Serializable]
    public class StringUnityEvent : UnityEvent<string> { }

    /// <summary>
    /// The scene side of a StringGameEvent: hands each raised value to the response set in the inspector.
    /// </summary>
    public class StringGameEventListener : GenericGameEventListener<string>
    {
        [SerializeField] private StringGameEvent _event;

        [SerializeField] private StringUnityEvent _response;

        protected override GenericGameEvent<string> _baseEvent => _event;

        protected override UnityEvent<string> _baseResponse => _response;
    }
}
