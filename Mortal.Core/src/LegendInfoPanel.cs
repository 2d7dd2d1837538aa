/*
 * Shows the accumulated legend text for the player's story keys. Opening removes the old text
 * objects, rebuilds the text and then notifies the accessibility runtime. Each key in StoryKeyList
 * is looked up as LegendInfo/ plus the key, and non-empty results are appended line by line. The
 * text is split across several text objects created from the prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Core
{
    public class LegendInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private StoryDataCollection _data;
        [SerializeField, Label("內容")]
        private Transform _content;
        [SerializeField]
        private GameObject _textPrefab;
        [SerializeField]
        private int _maxTextCount = 5000;
        [SerializeField]
        private bool _debug;

        public void OnPanelOpen()
        {
            UpdateData();
            AccessibilityRuntime.NotifyPanelOpen(this);
        }

        private void UpdateData()
        {
            // Destroy takes effect at the end of the frame, so the old children are still present
            // while the new ones are added.
            foreach(Transform child in _content)
            {
                Destroy(child.gameObject);
            }

            var infoBuilder = new System.Text.StringBuilder();
            foreach (string longInfoKey in PlayerStatManagerData.Instance.StoryKeyList)
            {
                string key = "LegendInfo/" + longInfoKey;
                var text = LocalizationManager.Instance.LocaleResolver.GetString(key);
                if(_debug)
                {
                    // Debug mode adds each raw key as its own line, even when that key has no
                    // text.
                    infoBuilder.AppendLine("key:" + longInfoKey);
                }

                if(!string.IsNullOrEmpty(text))
                {
                    infoBuilder.AppendLine(text);
                }

                // The limit is checked after appending, so a chunk can exceed it by up to one
                // entry. With the default of 5000, a chunk that reaches 5120 characters is emitted
                // whole.
                if(infoBuilder.Length >= _maxTextCount)
                {
                    AddTextObject(infoBuilder.ToString());
                    infoBuilder.Clear();
                }
            }

            // The remainder is always added, which gives an empty text object when the last flush
            // left nothing or there were no keys.
            AddTextObject(infoBuilder.ToString());
        }

        private void AddTextObject(string text)
        {
            var go = Instantiate(_textPrefab, _content, false);
            var textComp = go.GetComponent<Text>();
            textComp.text = text;
        }
    }
}
