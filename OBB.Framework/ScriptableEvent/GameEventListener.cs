using UnityEngine;
using UnityEngine.Events;

namespace OBB.Framework.ScriptableEvent
{
    /// <summary>
    /// The scene side of a GameEvent: runs its response each time the event is raised while enabled.
    /// </summary>
    public class GameEventListener : MonoBehaviour
    {
        [SerializeField] private GameEvent _event;

        [SerializeField] private UnityEvent _response;

        private void OnEnable()
        {
            if (_event != null)
                _event.RegisterListener(this);
        }

        private void OnDisable()
        {
            if (_event != null)
                _event.UnregisterListener(this);
        }

        public void OnEventRaised()
        {
            _response?.Invoke();
        }
    }
}
