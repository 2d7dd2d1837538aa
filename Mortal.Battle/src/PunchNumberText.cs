/*
 * Shows a title text and a bouncing number. SetText sets the title, and the Setup coroutine either
 * writes a positive count and waits for a DOTween position punch of the number, or clears both
 * texts.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    /// <summary>
    /// 連續擊殺文字：稱號文字加上一個會彈跳的數字。
    /// Setup with a count above zero shows it and punches the number; zero clears both texts.
    /// </summary>
    public class PunchNumberText : MonoBehaviour
    {
        [SerializeField] private Text _text;
        [SerializeField] private Text _number;
        [SerializeField] private Vector3 _punch = new Vector3(0f, 10f, 0f);
        [SerializeField] private float _duration = 0.3f;
        [SerializeField] private int _vibrato = 10;

        private Tween _tween;

        public void SetText(string text)
        {
            _text.text = text;
        }

        public IEnumerator Setup(int number)
        {
            // Kill(true) completes any running punch first, so the number is back at its resting
            // position before a new punch starts, and a Setup still waiting on the old tween
            // finishes as well.
            _tween?.Kill(true);
            // Zero and negative counts both take the clearing branch.
            if (number > 0)
            {
                _number.text = number.ToString();
                _tween = _number.transform.DOPunchPosition(_punch, _duration, _vibrato);
                yield return _tween.WaitForCompletion();
            }
            else
            {
                _number.text = "";
                _text.text = "";
            }
        }
    }
}
