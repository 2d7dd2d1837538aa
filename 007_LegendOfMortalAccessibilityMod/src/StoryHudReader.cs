using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Finds live game components by type-name string and reads the story HUD from them. The game
    /// assemblies are not referenced, so every game member is read by reflection.
    /// </summary>
    internal static class StoryHudReader
    {
        private static readonly Dictionary<string, Component> ActiveComponents = new Dictionary<string, Component>();

        /// <summary>
        /// First active component whose type, or a base type, has this full name. A hit is cached
        /// until it is destroyed or deactivated, or the cache is invalidated; a miss is not cached,
        /// so a panel opened later is found on the next call.
        /// </summary>
        public static Component FindFirstActiveComponent(string fullTypeName)
        {
            if (string.IsNullOrEmpty(fullTypeName))
            {
                return null;
            }

            Component cached;
            if (ActiveComponents.TryGetValue(fullTypeName, out cached) &&
                cached != null && cached.gameObject != null && cached.gameObject.activeInHierarchy)
            {
                return cached;
            }

            ActiveComponents.Remove(fullTypeName);
            UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(typeof(Component));
            for (int i = 0; i < found.Length; i++)
            {
                Component component = found[i] as Component;
                if (component != null && component.gameObject != null && component.gameObject.activeInHierarchy &&
                    IsOfType(component.GetType(), fullTypeName))
                {
                    ActiveComponents[fullTypeName] = component;
                    return component;
                }
            }

            return null;
        }

        public static void InvalidateActiveComponentCache()
        {
            ActiveComponents.Clear();
        }

        /// <summary>
        /// The say dialog's NameText, which the game sets to the character part of "name,title".
        /// Empty when the dialog shows no name.
        /// </summary>
        public static string GetSpeakerName(object sayDialog)
        {
            return AccessibleText.Clean(GetPropertyValue(sayDialog, "NameText") as string);
        }

        /// <summary>
        /// Visible text of the menu dialog outside its choice buttons, such as a question or title
        /// shown above them. Empty when the dialog holds only buttons.
        /// </summary>
        public static string GetChoicePrompt(object menuDialog)
        {
            Component dialog = menuDialog as Component;
            if (dialog == null || dialog.gameObject == null)
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            foreach (Text text in dialog.gameObject.GetComponentsInChildren<Text>(false))
            {
                AddPromptPart(parts, text, text.text);
            }

            foreach (TMP_Text text in dialog.gameObject.GetComponentsInChildren<TMP_Text>(false))
            {
                AddPromptPart(parts, text, text.text);
            }

            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// The story HUD is up while a say dialog or the game date is visible.
        /// </summary>
        public static bool IsStoryHudActive()
        {
            return IsVisible(FindFirstActiveComponent("Fungus.SayDialog")) ||
                IsVisible(FindFirstActiveComponent("Mortal.Core.GameDateTimeText"));
        }

        /// <summary>
        /// The date as the HUD shows it ("month‧stage").
        /// </summary>
        public static string GetDateText()
        {
            Component date = FindFirstActiveComponent("Mortal.Core.GameDateTimeText");
            return IsVisible(date) ? ReadText(GetFieldValue(date, "_text")) : string.Empty;
        }

        /// <summary>
        /// Health, inner strength, silver and the remaining actions from the player's stats.
        /// </summary>
        public static string GetStatusSummary()
        {
            Type managerType = FindType("Mortal.Core.PlayerStatManagerData");
            object manager = GetPropertyValue(managerType, "Instance");
            if (manager == null)
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            AddStat(parts, manager, "體力", "体力");
            AddStat(parts, manager, "內力", "内力");
            AddStat(parts, manager, "銀兩", "银两");
            object current = GetPropertyValue(manager, "CurrentActionCount");
            object max = GetPropertyValue(manager, "MaxActionCount");
            if (current is int && max is int)
            {
                parts.Add("行动次数 " + current + "/" + max);
            }

            return string.Join("，", parts.ToArray());
        }

        public static bool IsStatusPanelVisible()
        {
            return IsVisible(FindFirstActiveComponent("Mortal.Core.PlayerStatusPanel"));
        }

        /// <summary>
        /// Clicks the visible InputButton bound to this action path, as the game's own input
        /// action would. "Status" also matches "Player/Status".
        /// </summary>
        public static bool ClickVisibleInputButton(string actionName)
        {
            string action = AccessibleText.Clean(actionName);
            foreach (Component inputButton in FindVisibleComponents("Mortal.Core.InputButton"))
            {
                string path = AccessibleText.Clean(GetFieldValue(inputButton, "_actionPath") as string);
                if (action.Length > 0 && (string.Equals(path, action, StringComparison.OrdinalIgnoreCase) ||
                    path.EndsWith("/" + action, StringComparison.OrdinalIgnoreCase)) && ClickInputButton(inputButton))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ClickVisibleInputButtonByObjectName(params string[] names)
        {
            foreach (Component inputButton in FindVisibleComponents("Mortal.Core.InputButton"))
            {
                if (ButtonObjectNameMatcher.ContainsAny(inputButton.gameObject.name, names) && ClickInputButton(inputButton))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ClickVisibleButtonByObjectName(params string[] names)
        {
            foreach (Button button in FindVisibleButtons())
            {
                if (ButtonObjectNameMatcher.ContainsAny(button.gameObject.name, names))
                {
                    button.onClick.Invoke();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clicks the first usable visible button whose text is exactly the label.
        /// </summary>
        public static bool ClickVisibleButton(string label)
        {
            string clean = AccessibleText.Clean(label);
            foreach (Button button in FindVisibleButtons())
            {
                if (clean.Length > 0 && UiTextReader.GetLabel(button.gameObject) == clean)
                {
                    button.onClick.Invoke();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Log text listing the usable visible buttons as name[label].
        /// </summary>
        public static string DescribeVisibleButtonCandidates()
        {
            List<string> parts = new List<string>();
            foreach (Button button in FindVisibleButtons())
            {
                parts.Add(button.gameObject.name + "[" + UiTextReader.GetLabel(button.gameObject) + "]");
            }

            return "Visible buttons count=" + parts.Count + " " + string.Join(", ", parts.ToArray());
        }

        /// <summary>
        /// Replaces a literal "{title}" with the player's current title, as the game's intro panel
        /// does. Any other title is returned cleaned.
        /// </summary>
        public static string ResolveCharacterTitle(string title)
        {
            if ((title ?? string.Empty).Trim() != "{title}")
            {
                return AccessibleText.Clean(title);
            }

            object manager = GetPropertyValue(FindType("Mortal.Core.PlayerStatManagerData"), "Instance");
            object stat = GetStat(manager, "稱號");
            object value = GetPropertyValue(stat, "Value");
            return CharacterIntroAnnouncement.ResolveTitle(title, value == null ? string.Empty : GetLocalizedText("PlayerInfo/Title/" + value));
        }

        private static void AddStat(List<string> parts, object manager, string statName, string label)
        {
            object value = GetPropertyValue(GetStat(manager, statName), "FinalValue");
            if (value != null)
            {
                parts.Add(label + " " + value);
            }
        }

        private static object GetStat(object manager, string statName)
        {
            Type statType = FindType("Mortal.Core.GameStatType");
            object stats = GetPropertyValue(manager, "Stats");
            if (statType == null || stats == null || !Enum.IsDefined(statType, statName))
            {
                return null;
            }

            MethodInfo get = stats.GetType().GetMethod("Get", new Type[] { statType });
            return get == null ? null : get.Invoke(stats, new object[] { Enum.Parse(statType, statName) });
        }

        private static string GetLocalizedText(string key)
        {
            object manager = GetPropertyValue(FindType("Mortal.Core.LocalizationManager"), "Instance");
            object resolver = GetPropertyValue(manager, "LocaleResolver");
            MethodInfo getString = resolver == null ? null : resolver.GetType().GetMethod("GetString", new Type[] { typeof(string) });
            return getString == null ? string.Empty : AccessibleText.Clean(getString.Invoke(resolver, new object[] { key }) as string);
        }

        /// <summary>
        /// Text inside a button belongs to that choice, not to the prompt.
        /// </summary>
        private static void AddPromptPart(List<string> parts, Component text, string value)
        {
            string clean = AccessibleText.Clean(value);
            if (clean.Length > 0 && text.GetComponentInParent<Selectable>() == null && !parts.Contains(clean))
            {
                parts.Add(clean);
            }
        }

        private static bool ClickInputButton(Component inputButton)
        {
            Button button = GetFieldValue(inputButton, "_button") as Button;
            if (button == null || !Equals(GetFieldValue(inputButton, "_active"), true) || !button.IsInteractable())
            {
                return false;
            }

            button.onClick.Invoke();
            return true;
        }

        private static List<Component> FindVisibleComponents(string fullTypeName)
        {
            List<Component> result = new List<Component>();
            foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(Component)))
            {
                Component component = found as Component;
                if (component != null && IsOfType(component.GetType(), fullTypeName) && IsVisible(component))
                {
                    result.Add(component);
                }
            }

            return result;
        }

        private static List<Button> FindVisibleButtons()
        {
            List<Button> result = new List<Button>();
            foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
            {
                if (button != null && IsVisible(button) && button.IsInteractable())
                {
                    result.Add(button);
                }
            }

            return result;
        }

        private static bool IsOfType(Type type, string fullTypeName)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.FullName == fullTypeName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Active in the hierarchy and not hidden by a near-transparent CanvasGroup above it.
        /// </summary>
        private static bool IsVisible(Component component)
        {
            if (component == null || component.gameObject == null || !component.gameObject.activeInHierarchy)
            {
                return false;
            }

            foreach (CanvasGroup group in component.GetComponentsInParent<CanvasGroup>(true))
            {
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                {
                    return false;
                }
            }

            return true;
        }

        private static string ReadText(object value)
        {
            Text text = value as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }

            TMP_Text tmpText = value as TMP_Text;
            return tmpText != null ? AccessibleText.Clean(tmpText.text) : string.Empty;
        }

        private static Type FindType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        /// <summary>
        /// Passing a Type reads a static property. Getter failures and missing members give null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type;
            object target = type == null ? instance : null;
            type = type ?? (instance == null ? null : instance.GetType());
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(propertyName,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    try
                    {
                        return property.GetValue(target, null);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        private static object GetFieldValue(object instance, string fieldName)
        {
            for (Type type = instance == null ? null : instance.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field.GetValue(instance);
                }
            }

            return null;
        }
    }
}
