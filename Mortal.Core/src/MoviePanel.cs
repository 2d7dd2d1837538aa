/*
 * Moves a top panel and a bottom panel into view or out of view at the same time. Each coroutine
 * starts both MovePanel moves in parallel and finishes when both have finished, so it takes as
 * long as the slower move.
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
            Coroutine top = StartCoroutine(_topPanel.MoveToOrigin());
            Coroutine bottom = StartCoroutine(_bottomPanel.MoveToOrigin());

            yield return top;
            yield return bottom;
        }

        public IEnumerator FadeOut()
        {
            Coroutine top = StartCoroutine(_topPanel.MoveToStandby());
            Coroutine bottom = StartCoroutine(_bottomPanel.MoveToStandby());

            yield return top;
            yield return bottom;
        }
    }
}
