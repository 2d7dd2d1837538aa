/*
 * Listener component that pairs an UpgradeItemButtonEvent asset with an inspector-set UnityEvent
 * response and exposes both to the generic base through the two overridden properties.
 */
namespace Mortal.Core
{
    using OBB.Framework.ScriptableEvent;

    public class UpgradeItemButtonEventListener : GenericGameEventListener<UpgradeItemButton>
    {
        protected override GenericGameEvent<UpgradeItemButton> _baseEvent => this._itemEvent;
        protected override UnityEngine.Events.UnityEvent<UpgradeItemButton> _baseResponse => this._itemResponse;

        [UnityEngine.SerializeField]
        private UpgradeItemButtonEvent _itemEvent;
        
        [UnityEngine.SerializeField]
        private UpgradeItemButtonUnityEvent _itemResponse;
    }

    /// <summary>
    /// A concrete subclass lets Unity serialize the response in the inspector.
    /// </summary>
    [System.Serializable]
    public class UpgradeItemButtonUnityEvent : UnityEngine.Events.UnityEvent<UpgradeItemButton>
    {

    }
}
