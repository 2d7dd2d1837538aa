/*
 * Builds a spoken label for a GameObject from the text components beneath it. All Unity Text
 * strings are appended first, then all TMP_Text strings, each cleaned, with blanks and exact
 * repeats skipped and single spaces between them. The two public overloads differ only in whether
 * inactive children count. When no text is found, the cleaned GameObject name is returned, and a
 * null object gives an empty string.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal static class UiTextReader
    {
        public static string GetLabel(GameObject gameObject)
        {
            return GetLabel(gameObject, false);
        }

        public static string GetLabelIncludingInactive(GameObject gameObject)
        {
            return GetLabel(gameObject, true);
        }

        private static string GetLabel(GameObject gameObject, bool includeInactive)
        {
            if (gameObject == null)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            List<string> parts = new List<string>();
            AppendUnityText(builder, parts, gameObject.GetComponentsInChildren<Text>(includeInactive), includeInactive);
            AppendTmpText(builder, parts, gameObject.GetComponentsInChildren<TMP_Text>(includeInactive), includeInactive);

            // The joined label is cleaned again as a whole before the emptiness check that decides
            // on the name fallback.
            string label = AccessibleText.Clean(builder.ToString());
            return label.Length > 0 ? label : AccessibleText.Clean(gameObject.name);
        }

        private static void AppendUnityText(StringBuilder builder, List<string> parts, Text[] texts, bool includeInactive)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                Text text = texts[i];
                if (text == null)
                {
                    continue;
                }

                // With includeInactive true the array already holds inactive children, and this
                // filter is skipped.
                if (!includeInactive && !text.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(text.text))
                {
                    continue;
                }

                AppendText(builder, parts, text.text);
            }
        }

        private static void AppendTmpText(StringBuilder builder, List<string> parts, TMP_Text[] texts, bool includeInactive)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (text == null)
                {
                    continue;
                }

                if (!includeInactive && !text.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(text.text))
                {
                    continue;
                }

                AppendText(builder, parts, text.text);
            }
        }

        /// <summary>
        /// parts holds the cleaned strings already added, so a label shown in both a Text and a
        /// TMP_Text is spoken once.
        /// </summary>
        private static void AppendText(StringBuilder builder, List<string> parts, string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0 || parts.Contains(clean))
            {
                return;
            }

            if (builder.Length > 0)
            {
                builder.Append(' ');
            }

            builder.Append(clean);
            parts.Add(clean);
        }
    }
}
