/*
 * Listener component that pairs an UpgradeDevelopItemEvent asset with an inspector-set UnityEvent
 * response and exposes both to the generic base through the two overridden properties.
 */
namespace Mortal.Core
{
    using OBB.Framework.ScriptableEvent;

    public class UpgradeDevelopItemEventListener : GenericGameEventListener<UpgradeDevelopItem>
    {
        protected override GenericGameEvent<UpgradeDevelopItem> _baseEvent => this._itemEvent;
        protected override UnityEngine.Events.UnityEvent<UpgradeDevelopItem> _baseResponse => this._itemResponse;

        [UnityEngine.SerializeField]
        private UpgradeDevelopItemEvent _itemEvent;
        
        [UnityEngine.SerializeField]
        private UpgradeDevelopItemUnityEvent _itemResponse;
    }

    /// <summary>
    /// A concrete subclass lets Unity serialize the response in the inspector.
    /// </summary>
    [System.Serializable]
    public class UpgradeDevelopItemUnityEvent : UnityEngine.Events.UnityEvent<UpgradeDevelopItem>
    {

    }
}
