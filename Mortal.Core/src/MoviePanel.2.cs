/*
 * Drives two MovePanels together: FadeIn moves both to their origins and FadeOut moves both to
 * standby. Each move is started as its own coroutine on this object, so the two run in parallel.
 */
using System.Collections;

using UnityEngine;

namespace Mortal.Core
{
    public class MoviePanel : MonoBehaviour
    {
        [SerializeField] private MovePanel _topPanel;
        [SerializeField] private MovePanel _bottomPanel;

        public IEnumerator FadeIn()
        {
            var top = StartCoroutine(_topPanel.MoveToOrigin());
            var bottom = StartCoroutine(_bottomPanel.MoveToOrigin());

            // Waiting on top and then bottom still ends only when both have finished, because both
            // were already running side by side.
            yield return top;
            yield return bottom;
        }

        public IEnumerator FadeOut()
        {
            var top = StartCoroutine(_topPanel.MoveToStandby());
            var bottom = StartCoroutine(_bottomPanel.MoveToStandby());

            yield return top;
            yield return bottom;
        }
    }
}
