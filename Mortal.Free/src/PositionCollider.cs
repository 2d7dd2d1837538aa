using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mortal.Free
{
    /// <summary>
    /// One clickable area of a place on the free-mode map. The pointer's enter, exit and click on
    /// it are passed on to the PositionController that subscribed in its Awake.
    /// </summary>
    public class PositionCollider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public event Action OnClick;
        public event Action OnEnter;
        public event Action OnExit;

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnExit?.Invoke();
        }

        /// <summary>
        /// Only the left button visits the place, as with the map's other buttons.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnClick?.Invoke();
            }
        }
    }
}
