/*
 * Turns raw UI text into a single trimmed line for speech by flattening line breaks and stripping
 * markup tags and a leading underscore-joined key.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Scripting;
using UnityEngine.SceneManagement;

namespace LegendOfMortalAccessibilityMod
{
    internal static class AccessibleText
    {
        public static string Clean(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            // The first Replace handles a literal backslash-n pair, not a real newline.
            string clean = text
                .Replace("\\n", " ")
                .Replace("\r", " ")
                .Replace("\n", " ")
                .Replace("\t", " ")
                .Replace("(Clone)", string.Empty)
                .Trim();
            clean = Regex.Replace(clean, "<[^>]*>", string.Empty).Trim();
            clean = Regex.Replace(clean, @"\{/?[a-zA-Z][^}]*\}", string.Empty).Trim();
            // Drops a prefix of three or more underscore-joined parts followed by spaces, e.g.
            // "ab_cd_ef Sword" becomes "Sword".
            clean = Regex.Replace(clean, "^[0-9A-Za-z]+(?:_[0-9A-Za-z]+){2,}[\\s\u3000]+", string.Empty).Trim();
            // Looping is needed because one pass turns four spaces into two.
            while (clean.Contains("  "))
            {
                clean = clean.Replace("  ", " ");
            }

            return clean;
        }
    }
}
