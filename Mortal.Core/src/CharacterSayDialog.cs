/*
 * Fungus say dialog that splits the speaker string into a name and a title, and updates line
 * spacing before each line. SetCharacterName fills the base name text and the extra title text.
 * DoSay sends the raw text to AccessibilityRuntime as soon as it is called. It then returns an
 * enumerator that updates the line spacing panel and runs the base Fungus DoSay.
 */
using LegendOfMortalAccessibilityMod;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class CharacterSayDialog : Fungus.SayDialog, ITextLineSpacing
    {
        [SerializeField]
        private Text _titleText;

        [SerializeField]
        private TextLineSpacingPanel _textLineSpacingPanel;

        public override void SetCharacterName(string name, Color color)
        {
            if (NameText != null)
            {
                // The substituted speaker string is split on commas: "A,B" gives name A and title
                // B. A string with no comma gives an empty title, which clears _titleText. Parts
                // after the second are ignored.
                var names = stringSubstituter.SubstituteStrings(name).Split(',');
                var character = names[0];
                var title = names.Length > 1 ? names[1] : string.Empty;

                NameText = character;
                nameTextAdapter.SetTextColor(color);

                // The {title} placeholder is resolved to the player's current title text, and only
                // a non-empty lookup is written.
                if (title == "{title}")//主角使用當前頭銜
                {
                    var currentTitle = PlayerStatManagerData.Instance.Stats.Get(GameStatType.稱號).Value;
                    var currentTitleKey = LocalizationManager.Instance.LocaleResolver.GetString($"PlayerInfo/Title/{currentTitle}");
                    if (!string.IsNullOrEmpty(currentTitleKey))
                    {
                        _titleText.text = currentTitleKey;
                    }
                }
                else
                {
                    _titleText.text = title;
                }
            }
        }

        public void UpdateTextLineSpacing(string text)
        {
            _textLineSpacingPanel.UpdateLineSpacing(text);
        }

        public override IEnumerator DoSay(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, Action onComplete)
        {
            // DoSay is not an iterator, so these notifications run when it is called, before the
            // returned coroutine is first stepped.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCharacterSayDialog(this, text);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyStoryText(text);
            return DoSayWithLineSpacing(text, clearPrevious, waitForInput, fadeWhenDone, stopVoiceover, waitForVO, voiceOverClip, onComplete);
        }

        private IEnumerator DoSayWithLineSpacing(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, Action onComplete)
        {
            // Spacing is updated before the base typing starts, so the layout matches the new
            // text.
            _textLineSpacingPanel.UpdateLineSpacing(text);
            yield return base.DoSay(text, clearPrevious, waitForInput, fadeWhenDone, stopVoiceover, waitForVO, voiceOverClip, onComplete);
        }
    }
}
