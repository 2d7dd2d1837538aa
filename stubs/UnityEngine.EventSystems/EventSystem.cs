// Stands in for UnityEngine.EventSystems.EventSystem, UIBehaviour and the input module classes: the current event system,
// the selected GameObject (changing it sends OnDeselect to the old one and OnSelect to the new one) and the module on
// the same GameObject.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        bool selecting;

        static EventSystem() { HostLoop.Resetting += systems.Clear; }

        // The first enabled event system is the current one.
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting => selecting;
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        protected virtual void OnEnable()
        {
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected virtual void OnDisable() => systems.Remove(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (ReferenceEquals(selected, this.selected)) return;
            selecting = true;
            try
            {
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { selecting = false; }
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        // Like the engine, the module reads pointer state through a BaseInput on its own GameObject, added when missing.
        public BaseInput input => GetComponent<BaseInput>() ?? gameObject.AddComponent<BaseInput>();
    }

    public class BaseInput : UIBehaviour
    {
        // The host has no pointer device, so no mouse button is ever held.
        public virtual bool GetMouseButton(int button) => false;
    }
}
