/*
 * A Fungus say dialog that splits the speaker string into a name and a title, and adjusts line
 * spacing for each line of dialogue. DoSay notifies the accessibility runtime, then hands off to a
 * routine that updates the spacing panel before running the base dialog.
 */
using System;
using System.Collections;
using Fungus;
using LegendOfMortalAccessibilityMod;
using OBB.Framework.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
	public class CharacterSayDialog : SayDialog, ITextLineSpacing
	{
		[SerializeField] private Text _titleText;
		[SerializeField] private TextLineSpacingPanel _textLineSpacingPanel;
		

		public override void SetCharacterName(string name, Color color)
		{
			if (NameText != null)
			{
				// The substituted name is split on commas: "Lin,Elder" gives the name "Lin" and
				// the title "Elder"; with no comma the title is empty.
				var splitResult = base.stringSubstituter.SubstituteStrings(name).Split(',');
				var characterName = splitResult[0];
				var title = splitResult.Length > 1 ? splitResult[1] : string.Empty;
				NameText = characterName;
				nameTextAdapter.SetTextColor(color);
				// The placeholder {title} is replaced by the localized text for the player's
				// GameStatType.稱號 value; if that text is empty, the title label keeps its previous
				// text.
				if (title == "{title}")
				{
					var titleValue = PlayerStatManagerData.Instance.Stats.Get(GameStatType.稱號).Value;
					var titleText = LocalizationManager.Instance.LocaleResolver.GetString($"PlayerInfo/Title/{titleValue}");
					if (!string.IsNullOrEmpty(titleText))
					{
						_titleText.text = titleText;
						return;
					}
				}
				else
				{
					_titleText.text = title;
				}
			}
		}

		public override IEnumerator DoSay(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, Action onComplete)
		{
			// DoSay is not an iterator, so this notification happens when the call is made, before
			// the returned routine runs.
			AccessibilityRuntime.NotifyCharacterSayDialog(this, text);
			return DoSayRoutine(text, clearPrevious, waitForInput, fadeWhenDone, stopVoiceover, waitForVO, voiceOverClip, onComplete);
		}

		private IEnumerator DoSayRoutine(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, Action onComplete)
		{
			_textLineSpacingPanel.UpdateLineSpacing(text);
			yield return base.DoSay(text, clearPrevious, waitForInput, fadeWhenDone, stopVoiceover, waitForVO, voiceOverClip, onComplete);
		}

		public void UpdateTextLineSpacing(string text)
		{
			_textLineSpacingPanel.UpdateLineSpacing(text);
		}
	}
}
