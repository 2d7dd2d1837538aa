/*
 * Turns recall sources into announcement strings and supplies the index arithmetic for the
 * navigator. AddEntry is the single path into the item list: it cleans speaker and text, formats
 * them with StoryHudAnnouncement.Dialogue, and drops empty or repeated results. AddPrettyHistory
 * splits multi-line log text into speaker and line pairs. Single-line text goes to a token parser
 * that recognises short ideograph-only names followed by dialogue. MoveIndex and EdgeIndex keep
 * the selection inside the list and use -1 for an empty one.
 */
using System;
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class StoryRecallText
    {
        public static void AddEntry(IList<string> items, string speaker, string text)
        {
            if (items == null)
            {
                return;
            }

            string value = StoryHudAnnouncement.Dialogue(
                AccessibleText.Clean(speaker),
                AccessibleText.Clean(text));
            // A string equal to any earlier item is dropped, so a line repeated later in the story
            // appears only once.
            if (value.Length == 0 || items.Contains(value))
            {
                return;
            }

            items.Add(value);
        }

        public static void AddPrettyHistory(IList<string> items, string text)
        {
            if (items == null || string.IsNullOrEmpty(text))
            {
                return;
            }

            // Replacing \r with \n lets both CRLF and a lone CR split lines; the resulting empty
            // pieces are removed.
            string normalized = text.Replace("\r", "\n");
            string[] lines = normalized.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length <= 1)
            {
                AddFlattenedHistory(items, text);
                return;
            }

            string pendingName = string.Empty;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = AccessibleText.Clean(lines[i]);
                if (line.Length == 0)
                {
                    continue;
                }

                // A short line without full-width punctuation is held as the speaker of the next
                // line. If another speaker-like line comes first, the held one is added as plain
                // text. For example, "NameA" followed by a line containing "。" gives one entry
                // spoken by NameA.
                if (LooksLikeSpeakerLine(line))
                {
                    AddEntry(items, string.Empty, pendingName);
                    pendingName = line;
                    continue;
                }

                AddEntry(items, pendingName, line);
                pendingName = string.Empty;
            }

            // A speaker-like last line with nothing after it is kept as plain text.
            AddEntry(items, string.Empty, pendingName);
        }

        private static void AddFlattenedHistory(IList<string> items, string text)
        {
            string flattened = AccessibleText.Clean(text);
            if (flattened.Length == 0)
            {
                return;
            }

            // Example: for tokens p1 p2 S D p3 S2 D2, where S and S2 are speaker tokens and D and
            // D2 are dialogue, the entries are "p1 p2", S saying "D p3", and S2 saying "D2".
            // Tokens after dialogue stay with that speaker until the next speaker-and-dialogue
            // pair.
            string[] tokens = flattened.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> pending = new List<string>();
            for (int i = 0; i < tokens.Length; )
            {
                string current = AccessibleText.Clean(tokens[i]);
                if (IsFlattenedSpeakerToken(current) &&
                    i + 1 < tokens.Length &&
                    LooksLikeDialogueText(tokens[i + 1]))
                {
                    AddEntry(items, string.Empty, JoinTokens(pending));
                    pending.Clear();

                    string speaker = current;
                    i++;
                    List<string> dialogue = new List<string>();
                    while (i < tokens.Length)
                    {
                        string next = AccessibleText.Clean(tokens[i]);
                        if (IsFlattenedSpeakerToken(next) &&
                            i + 1 < tokens.Length &&
                            LooksLikeDialogueText(tokens[i + 1]))
                        {
                            break;
                        }

                        dialogue.Add(next);
                        i++;
                    }

                    AddEntry(items, speaker, JoinTokens(dialogue));
                    continue;
                }

                // Flattened replay logs do not always expose a paragraph
                // boundary. Collect the ordinary prose as one fragment.
                pending.Add(current);
                i++;
            }

            AddEntry(items, string.Empty, JoinTokens(pending));
        }

        /// <summary>
        /// Clamps rather than wraps. From -1, a forward move selects the first item and a backward
        /// move selects the last.
        /// </summary>
        public static int MoveIndex(int current, int direction, int count)
        {
            if (count <= 0)
            {
                return -1;
            }

            if (current < 0)
            {
                return direction >= 0 ? 0 : count - 1;
            }

            int next = current + direction;
            if (next < 0)
            {
                return 0;
            }

            if (next >= count)
            {
                return count - 1;
            }

            return next;
        }

        public static int EdgeIndex(bool last, int count)
        {
            if (count <= 0)
            {
                return -1;
            }

            return last ? count - 1 : 0;
        }

        private static bool LooksLikeSpeakerLine(string text)
        {
            text = AccessibleText.Clean(text);
            if (text.Length == 0 || text.Length > 16)
            {
                return false;
            }

            return text.IndexOf("。", StringComparison.Ordinal) < 0 &&
                   text.IndexOf("，", StringComparison.Ordinal) < 0 &&
                   text.IndexOf("？", StringComparison.Ordinal) < 0 &&
                   text.IndexOf("！", StringComparison.Ordinal) < 0 &&
                   text.IndexOf("：", StringComparison.Ordinal) < 0;
        }

        /// <summary>
        /// A speaker token is 2 to 4 characters, all in the CJK unified ideograph range U+4E00 to
        /// U+9FFF, with no punctuation or whitespace.
        /// </summary>
        private static bool IsFlattenedSpeakerToken(string text)
        {
            text = AccessibleText.Clean(text);
            if (text.Length < 2 || text.Length > 4)
            {
                return false;
            }

            if (text.IndexOfAny(new[] { '。', '，', '、', '？', '！', '：', ':', '…', ' ', '\t' }) >= 0)
            {
                return false;
            }

            for (int i = 0; i < text.Length; i++)
            {
                char value = text[i];
                if (value < 0x4E00 || value > 0x9FFF)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Dialogue is any non-speaker token that has punctuation or is longer than 4 characters,
        /// so a 5-character token counts as dialogue.
        /// </summary>
        private static bool LooksLikeDialogueText(string text)
        {
            text = AccessibleText.Clean(text);
            if (text.Length == 0 || IsFlattenedSpeakerToken(text))
            {
                return false;
            }

            return text.IndexOfAny(new[] { '。', '，', '、', '？', '！', '：', ':', '…' }) >= 0 ||
                   text.Length > 4;
        }

        /// <summary>
        /// Joins cleaned, non-empty tokens with single spaces, and returns an empty string for null
        /// or no tokens.
        /// </summary>
        private static string JoinTokens(IList<string> tokens)
        {
            if (tokens == null || tokens.Count == 0)
            {
                return string.Empty;
            }

            string output = string.Empty;
            for (int i = 0; i < tokens.Count; i++)
            {
                string value = AccessibleText.Clean(tokens[i]);
                if (value.Length == 0)
                {
                    continue;
                }

                output = output.Length == 0 ? value : output + " " + value;
            }

            return output;
        }
    }
}
