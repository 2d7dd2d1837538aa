/*
 * Shows a floating number or message at a world position. Setup shows a damage or heal value and
 * SetupText shows a string. Both then start StartMove, which raises the text at one unit per
 * second and, once _showTime has run out, fades its alpha. When alpha drops below zero, StartMove
 * returns the object to GenericObjectPool. Awake keeps the prefab's own font and material as the
 * number style, so a reused object can go back to it after showing text.
 */
using Mortal.Core;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    /// <summary>
    /// 顯示人物受到的傷害跳出訊息數字
    /// </summary>
    public class DamagePopup : MonoBehaviour
    {
        /// <summary>
        /// Shared by all popups and not reset here. Each popup takes the next value, so later
        /// popups draw over earlier ones.
        /// </summary>
        public static int SortOrder = 1;

        [SerializeField]
        private Color _damageColor = Color.white;
        [SerializeField]
        private Color _criticalDamageColor = Color.white;
        [SerializeField]
        private Color _restoreColor = Color.white;
        [SerializeField]
        private Color _messageColor = Color.white;
        [SerializeField]
        private float _textFontSize = 4f;

        [Header("文字（閃避等）")]
        [SerializeField]
        [Tooltip("預設字型只含數字，顯示文字時需改用含中文/韓文的字型（建議 Dynamic 字型）")]
        private TMP_FontAsset _textFont;
        [SerializeField]
        [Tooltip("可不設定。描邊、陰影等效果用的 Material Preset，必須以「文字字型」為基礎建立")]
        private Material _textMaterial;

        private readonly float _showTime = 1f;
        private readonly float _fadeoutSpeed = 3f;

        private TextMeshPro _textMesh;
        private Color _textColor;
        private TMP_FontAsset _numberFont;
        private Material _numberMaterial;

        private void Awake()
        {
            _textMesh = GetComponent<TextMeshPro>();
            // Captures the font from the prefab before any Setup call replaces it.
            _numberFont = _textMesh.font;
            _numberMaterial = _textMesh.fontSharedMaterial;
        }

        /// <summary>
        /// 顯示純文字（閃避、爆氣觸發等訊息）
        /// </summary>
        public void SetupText(Vector3 position, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            SortOrder++;
            _textMesh.sortingOrder = SortOrder;
            // If a text font is assigned it is used, otherwise the number font is kept.
            _textMesh.font = _textFont != null ? _textFont : _numberFont;
            if (_textMaterial != null)
            {
                _textMesh.fontSharedMaterial = _textMaterial;
            }
            else if (_textFont == null)
            {
                _textMesh.fontSharedMaterial = _numberMaterial;
            }
            _textMesh.SetText(text);
            _textMesh.fontSize = _textFontSize;
            _textMesh.color = _messageColor;
            _textColor = _textMesh.color;
            transform.position = position;
            gameObject.SetActive(true);
            StartCoroutine(StartMove());
        }

        /// <summary>
        /// 啟動：設定傷害顯示各參數，數值為 0 時不顯示
        /// </summary>
        public void Setup(Vector3 position, int value, bool isCriticalHit)
        {
            // A zero value returns before the object is activated or moved, so nothing is shown.
            if (value == 0)
            {
                return;
            }
            Init(value, isCriticalHit);
            transform.position = position;
            gameObject.SetActive(true);
            StartCoroutine(StartMove());
        }

        /// <summary>
        /// 初始化：文字、大小、顏色設定
        /// </summary>
        private void Init(int value, bool isCriticalHit)
        {
            SortOrder++;
            _textMesh.sortingOrder = SortOrder;
            _textMesh.font = _numberFont;
            _textMesh.fontSharedMaterial = _numberMaterial;
            // The sign picks the style and is not shown: -35 appears as "35" in a damage colour,
            // and 20 appears as "20" in the restore colour.
            string text = Mathf.Abs(value).ToString();
            _textMesh.SetText(text);
            if (value < 0)
            {
                // isCriticalHit only matters for negative values; a critical hit gets size 5
                // instead of 4.
                if (isCriticalHit)
                {
                    _textMesh.fontSize = 5;
                    _textMesh.color = _criticalDamageColor;
                }
                else
                {
                    _textMesh.fontSize = 4;
                    _textMesh.color = _damageColor;
                }
            }
            else
            {
                _textMesh.fontSize = 4;
                _textMesh.color = _restoreColor;
            }
            // Keeps a copy of the colour so StartMove can lower its alpha each frame.
            _textColor = _textMesh.color;
        }
        /// <summary>
        /// 顯示時間更新與上浮動作、傷害數字透明度設定
        /// </summary>
        private IEnumerator StartMove()
        {
            var currentShowTime = _showTime;
            // With the defaults, the text rises at full alpha for 1 s. Alpha then drops 3 per
            // second, from 1 to below 0 in about 0.33 s, so a popup lasts about 1.33 s. The loop
            // runs until alpha is negative.
            while (_textColor.a >= 0f)
            {
                var deltaTime = Time.deltaTime;
                currentShowTime -= deltaTime;
                transform.position += Vector3.up * deltaTime;
                if (currentShowTime < 0f)
                {
                    _textColor.a -= _fadeoutSpeed * deltaTime;
                    _textMesh.color = _textColor;
                }
                yield return null;
            }
            GenericObjectPool<DamagePopup>.Instance.ReturnToPool(this);
        }
    }
}
