/*
 * Holds a slot id and an empty flag; LoadSlotPanel fills both and LoadGamePanel's delete action
 * reads them from the focused object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LoadGameSlot : MonoBehaviour, ILoadGameSlot
    {
        string _slot = "";
        public string Slot { get { return _slot; } }
        public bool IsEmpty { get; set; }

        public void SetSlot(string slot)
        {
            _slot = slot;
        }
    }
}
