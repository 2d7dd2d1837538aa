/*
 * Builds a readable label for a UI object. Text from its legacy Unity Text components comes first,
 * followed by text from its TextMeshPro components, joined with single spaces. Each piece is
 * passed through AccessibleText.Clean, and repeated pieces are added only once. When no text is
 * found, the label falls back to the object's cleaned name. The two public entry points differ
 * only in whether inactive children count.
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

        /// <summary>
        /// A null object yields an empty string rather than a name fallback.
        /// </summary>
        private static string GetLabel(GameObject gameObject, bool includeInactive)
        {
            if (gameObject == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder();
            // Holds the cleaned pieces already written, so that, for example, a Text and a
            // TMP_Text that both show "Start" produce "Start" only once.
            var parts = new List<string>();
            // GetComponentsInChildren also searches the object itself, and the includeInactive
            // flag controls both that search and the per-component filter below.
            AppendUnityText(builder, parts, gameObject.GetComponentsInChildren<Text>(includeInactive), includeInactive);
            AppendTmpText(builder, parts, gameObject.GetComponentsInChildren<TMP_Text>(includeInactive), includeInactive);

            string label = AccessibleText.Clean(builder.ToString());
            // The joined result is cleaned again; only when that comes out empty is the GameObject
            // name used instead.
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

                // With includeInactive true, every text component found counts, even one on a
                // disabled object.
                if (includeInactive || text.gameObject.activeInHierarchy)
                {
                    if (!string.IsNullOrWhiteSpace(text.text))
                    {
                        AppendText(builder, parts, text.text);
                    }
                }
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

                if (includeInactive || text.gameObject.activeInHierarchy)
                {
                    if (!string.IsNullOrWhiteSpace(text.text))
                    {
                        AppendText(builder, parts, text.text);
                    }
                }
            }
        }

        private static void AppendText(StringBuilder builder, List<string> parts, string text)
        {
            string value = AccessibleText.Clean(text);
            // Pieces that are empty after cleaning, or exactly equal to an earlier piece, are
            // dropped.
            if (value.Length == 0 || parts.Contains(value))
            {
                return;
            }

            // A separator is written only between pieces, never leading or trailing.
            if (builder.Length > 0)
            {
                builder.Append(' ');
            }

            builder.Append(value);
            parts.Add(value);
        }
    }
}
