using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// The scroll frame behind a window. Open fades it in; SetActive hides it while an inner panel
    /// covers the window.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class ScrollWindowBackground : MonoBehaviour
    {
        [SerializeField, NaughtyAttributes.Label("開啟時間")] private float _openDuration = 0.3f;

        public IEnumerator Open()
        {
            var canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            yield return canvasGroup.DOFade(1, _openDuration).WaitForCompletion();
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
