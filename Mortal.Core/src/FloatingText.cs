/*
 * Shows a short-lived text that drifts and fades out. Awake records the starting position and
 * hides the canvas group. Setup writes the string into whichever text component is assigned, makes
 * it opaque, moves it back to the recorded position and starts StartMove. StartMove moves the
 * object each frame, keeps it fully opaque for the show time, then lowers alpha until it reaches
 * zero, and destroys the object if that option is set.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.UI;
using TMPro;

namespace Mortal.Core
{
    public class FloatingText : MonoBehaviour
    {
        [Header("物件參考")]
        [SerializeField, Label("文字")]
        private Text _text;
        [SerializeField, Label("TMP 文字")]
        private TextMeshProUGUI _textMeshPro;
        [SerializeField, Label("畫布")]
        private CanvasGroup _canvasGroup;

        [SerializeField, Label("顯示時間")]
        private float _showTime = 1.0f;
        [SerializeField, Label("淡出速度")]
        private float _fadeoutSpeed = 3.0f;
        [SerializeField, Label("移動方向")]
        private Vector3 _moveDirection = Vector3.zero;
        [SerializeField, Label("移動速度")]
        private float _moveSpeed = 5.0f;
        [SerializeField, Label("結束後刪除")]
        private bool _destroyWhenFinished;

        /// <summary>
        /// Captured in Awake, so every Setup or Test starts from the same spot even after earlier
        /// moves.
        /// </summary>
        private Vector3 _originPosition;

        [Button("測試")]
        private void Test()
        {
            _canvasGroup.alpha = 1.0f;
            transform.position = _originPosition;
            StartCoroutine(StartMove());
        }

        private void Awake()
        {
            _originPosition = transform.position;
            _canvasGroup.alpha = 0.0f;
        }

        /// <summary>
        /// Disabling stops the coroutine and destroys the object, so a disabled floating text is
        /// not shown again.
        /// </summary>
        private void OnDisable()
        {
            StopAllCoroutines();
            Destroy(gameObject);
        }

        public void Setup(string display)
        {
            // Legacy Text takes precedence; the TextMeshPro field is used only when Text is
            // unassigned.
            if (_text)
            {
                _text.text = display;
            }
            else
            {
                _textMeshPro.text = display;
            }

            _canvasGroup.alpha = 1.0f;
            transform.position = _originPosition;
            StartCoroutine(StartMove());
        }

        private IEnumerator StartMove()
        {
            float currentShowTime = _showTime;

            while (_canvasGroup.alpha > 0.0f)
            {
                float dt = Time.deltaTime;

                currentShowTime -= dt;
                // The motion is frame-rate independent. With speed 5 the object travels five times
                // the direction vector per second, during both the hold and the fade.
                transform.position += _moveDirection * dt * _moveSpeed;
                // Fading starts once the show time is used up. With the defaults of 1 s and speed
                // 3, the text stays opaque for one second and then reaches zero alpha after about
                // a third of a second.
                if (currentShowTime < 0.0f)
                {
                    _canvasGroup.alpha -= _fadeoutSpeed * dt;
                }

                yield return null;
            }

            if (_destroyWhenFinished)
            {
                Destroy(gameObject);
            }
        }
    }
}
