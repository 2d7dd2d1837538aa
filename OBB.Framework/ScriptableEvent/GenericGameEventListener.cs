using UnityEngine;
using UnityEngine.Events;

namespace OBB.Framework.ScriptableEvent
{
    /// <summary>
    /// Listens to its event while enabled and hands each raised value to its response.
    /// </summary>
    public abstract class GenericGameEventListener<T> : MonoBehaviour
    {
        protected abstract GenericGameEvent<T> _baseEvent { get; }

        protected abstract UnityEvent<T> _baseResponse { get; }

        protected virtual void OnEnable()
        {
            if (_baseEvent != null)
                _baseEvent.RegisterListener(this);
        }

        protected virtual void OnDisable()
        {
            if (_baseEvent != null)
                _baseEvent.UnregisterListener(this);
        }

        public void OnEventRaised(T item)
        {
            _baseResponse?.Invoke(item);
        }
    }
}
