/*
 * Types skill dialog text. Show adds one Text child for each entry of _dialogs2, reads the entry
 * as a localization key, and reveals the resolved string one character per frame. Entries are
 * typed one after another. RemoveText clears the panel by destroying every child.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class SkillDialogPanel : MonoBehaviour
    {
        [SerializeField, Label("文字Prefab")] private Text _textPrefab;
        [SerializeField] private string[] _dialogs;
        [SerializeField] private string[] _dialogs2;

        public void RemoveText()
        {
            foreach (Transform child in transform)
            {
                // Destroy takes effect at the end of the frame, so the children still exist for
                // the rest of this frame.
                Destroy(child.gameObject);
            }
        }

        public IEnumerator Show()
        {
            var localizationManager = LocalizationManager.Instance;

            for (int i = 0; i < _dialogs2.Length; i++)
            {
                var text = Object.Instantiate(_textPrefab, transform, false);
                text.text = string.Empty;
                var path = _dialogs2[i];
                var dialog = localizationManager.LocaleResolver.GetString(path);
                // Typing speed is tied to the frame rate: a 30-character line takes 30 frames.
                var count = dialog.Length;
                for (int j = 0; j < count; j++)
                {
                    text.text += dialog[j];
                    yield return null;
                }
            }
        }
    }
}
