/*
 * Models the game's start menu for the companion and provides two text helpers.
 * MainMenuCompanionState keeps an index into the labels and an active flag. Move steps the index
 * only while the menu is active, Submit clears the flag, and ActivateRootMenu sets it again and
 * returns to the first entry. AccessibleText strips markup, and RuntimeEventSpeech names the event
 * kinds and decides which kinds interrupt speech.
 */
using System;
using System.Text.RegularExpressions;

namespace LegendOfMortalAccessibilityMod
{
    internal static class AccessibleText
    {
        public static string Clean(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;
            string cleaned = text.Replace("\\n", " ")
                .Replace("\r", " ")
                .Replace("\n", " ")
                .Replace("\t", " ")
                .Replace("(Clone)", string.Empty)
                .Trim();
            cleaned = Regex.Replace(cleaned, "<[^>]*>", string.Empty).Trim();
            cleaned = Regex.Replace(cleaned, @"\{/?[a-zA-Z][^}]*\}", string.Empty).Trim();
            // Drops a leading identifier of three or more underscore-joined alphanumeric parts
            // followed by spaces; e.g. "UI_Menu_Start Go" becomes "Go".
            cleaned = Regex.Replace(cleaned, @"^[0-9A-Za-z]+(?:_[0-9A-Za-z]+){2,}[\s　]+", string.Empty).Trim();
            while (cleaned.Contains("  "))
                cleaned = cleaned.Replace("  ", " ");
            return cleaned;
        }
    }

    internal sealed class MainMenuCompanionState
    {
        private readonly string[] _labels;
        private int _currentIndex;
        private bool _rootMenuActive;

        public MainMenuCompanionState(string[] labels)
        {
            _labels = labels ?? new string[0];
            _currentIndex = 0;
            _rootMenuActive = true;
        }

        public string Move(int direction)
        {
            // Any negative direction steps back one and any positive direction steps forward one,
            // with no wrapping; e.g. a forward move at index 3 of 4 returns null.
            if (!_rootMenuActive || _labels.Length == 0 || direction == 0)
                return null;
            int next = _currentIndex + (direction < 0 ? -1 : 1);
            if (next < 0 || next >= _labels.Length)
                return null;
            _currentIndex = next;
            return _labels[_currentIndex];
        }

        public void Submit()
        {
            _rootMenuActive = false;
        }

        public void ActivateRootMenu()
        {
            _rootMenuActive = true;
            _currentIndex = 0;
        }
    }

    internal static class RuntimeEventSpeech
    {
        public const string SelectionKind = "selection";
        public const string StoryKind = "story";
        public const string QueuedKind = "queued";

        public static bool ShouldInterrupt(string kind)
        {
            kind = AccessibleText.Clean(kind);
            return kind == SelectionKind;
        }
    }
}
