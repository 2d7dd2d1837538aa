/*
 * A Fungus say dialog that has its TextLineSpacingPanel adjust the spacing for each line's text
 * before the base coroutine writes it out. UpdateTextLineSpacing, the ITextLineSpacing member,
 * lets other code apply the same adjustment without saying anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fungus;

namespace Mortal.Core
{
    public class CustomSayDialog : SayDialog, ITextLineSpacing
    {
        [SerializeField] private TextLineSpacingPanel _textLineSpacingPanel;

        public override IEnumerator DoSay(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, System.Action onComplete) {
            // Spacing is set before the base DoSay starts, so it is already in place for the first
            // displayed characters.
            _textLineSpacingPanel.UpdateLineSpacing(text);

            yield return base.DoSay(text, clearPrevious, waitForInput, fadeWhenDone, stopVoiceover, waitForVO, voiceOverClip, onComplete);
        }

        public void UpdateTextLineSpacing(string text) {
            _textLineSpacingPanel.UpdateLineSpacing(text);
        }
    }
}
