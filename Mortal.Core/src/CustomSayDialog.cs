/*
 * Fungus say dialog whose DoSay updates the line spacing panel and notifies AccessibilityRuntime
 * before running the base typing. DoSay is an iterator here, so both steps run when the coroutine
 * is first stepped, not when DoSay is called.
 */
using UnityEngine;
using System.Collections;
using System;
using NaughtyAttributes;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Core
{
    public class CustomSayDialog : Fungus.SayDialog, ITextLineSpacing
    {
        [SerializeField]
        private TextLineSpacingPanel _textLineSpacingPanel;

        public override IEnumerator DoSay(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, Action onComplete)
        {
            _textLineSpacingPanel.UpdateLineSpacing(text);
            AccessibilityRuntime.NotifyStoryText(text);
            yield return base.DoSay(text, clearPrevious, waitForInput, fadeWhenDone, stopVoiceover, waitForVO, voiceOverClip, onComplete);
        }

        public void UpdateTextLineSpacing(string text)
        {
            _textLineSpacingPanel.UpdateLineSpacing(text);
        }
    }
}
