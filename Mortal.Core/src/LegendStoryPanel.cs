/*
 * Shows a saved legend's story as scrolling text. Open resolves each story entry to a localized
 * line, packs the lines into blocks, and creates one text prefab per block under the content
 * transform. It then fades the canvas group in, and re-enables the close button only after the
 * fade ends. ClosePanel reverses this: it makes the group invisible and non-interactive, destroys
 * the blocks and deactivates the object. Awake calls ClosePanel so the panel starts hidden. Open
 * is a coroutine, so the caller has to run it with StartCoroutine.
 */
using System.Collections;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LegendStoryPanel : MonoBehaviour
    {
        private const string _submitActionPath = "UI/Submit";

        private const string _clickActionPath = "UI/Click";

        [SerializeField]
        private CanvasGroup _canvasGroup = null!;

        [SerializeField]
        [NaughtyAttributes.LabelAttribute("內容")]
        private Transform _content = null!;

        [SerializeField]
        private GameObject _textPrefab = null!;

        [SerializeField]
        private InputButton _closeButton = null!;

        [SerializeField]
        private ScrollRect _scrollRect = null!;

        [SerializeField]
        private bool _debug;

        [SerializeField]
        private float _canvasDuration = 1f;

        /// <summary>
        /// Character count at which the builder is flushed into a new text object. The check runs
        /// after a line is appended, so a block can run past this by up to one line.
        /// </summary>
        [SerializeField]
        private int _maxTextCount = 5000;

        [SerializeField]
        private InputActionAsset _inputActionAsset = null!;

        private void Awake()
        {
            ClosePanel();
        }

        public IEnumerator Open(LegendSave data)
        {
            // 暫時關閉關閉按鈕
            _closeButton.SetActive(false);
            // Destroys blocks left from an earlier open, so reopening does not stack old story
            // text under the new one.
            ClearContent();
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;

            gameObject.SetActive(true);
            // Zero is the bottom end of a ScrollRect's vertical range.
            _scrollRect.verticalNormalizedPosition = 0f;

            StringBuilder content = new StringBuilder();

            foreach (StorySave story in data.Story)
            {
                // Story keys are looked up under the LegendInfo table. PrintLegendStory in
                // LibraryPanel builds the same key.
                string keyValue = "LegendInfo/" + story.Key;
                string result = LocalizationManager.Instance.LocaleResolver.GetString(keyValue);

                if (_debug)
                {
                    content.AppendLine("key:" + story.Key);
                }

                if (!string.IsNullOrEmpty(result))
                {
                    content.AppendLine(result);
                }

                // Example with a limit of 5000: if a line brings the length from 4980 to 5030, all
                // 5030 characters become one text object and the builder starts again empty.
                if (content.Length >= _maxTextCount)
                {
                    AddTextObject(content.ToString());
                    content.Clear();
                }
            }

            // Flushes whatever is left. This runs even when the builder is empty, so an empty
            // story still produces one empty text object.
            AddTextObject(content.ToString());

            // Waiting for the tween keeps the close button hidden until the panel is fully opaque.
            yield return _canvasGroup.DOFade(1f, _canvasDuration).WaitForCompletion();
            _closeButton.SetActive(true);
        }

        public void ClosePanel()
        {
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
            _canvasGroup.alpha = 0f;
            _closeButton.SetActive(false);

            ClearContent();
            gameObject.SetActive(false);
        }

        private void ClearContent()
        {
            foreach (Transform item in _content)
            {
                Destroy(item.gameObject);
            }
        }

        private void AddTextObject(string text)
        {
            GameObject obj = Instantiate(_textPrefab, _content);
            var itemText = obj.GetComponent<Text>();
            itemText.text = text;
        }
    }
}
