using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal static class CombatSpeedText
    {
        public static string State(bool active)
        {
            return active ? "战斗加速已开启" : "战斗加速已关闭";
        }
    }

    internal sealed class CombatStatusNavigator
    {
        private const int SideUnknown = -1;
        private const int SidePlayer = 0;
        private const int SideEnemy = 1;
        private readonly List<Item> _items = new List<Item>();
        private int _rootId;
        private int _characterId;
        private int _side = -1;
        private int _page;
        private int _index = -1;
        private long _lastDiagnosticTicks;

        public bool Tick()
        {
            // Returning false lets other handlers take the keys whenever the combat status panel
            // is absent or hidden; the navigator state is dropped so reopening starts a fresh
            // attach.
            Component statusPanel = StoryHudReader.FindFirstActiveComponent("Mortal.Combat.CombatStatusPanel");
            if (statusPanel == null || !IsStatusPanelVisible(statusPanel))
            {
                Reset();
                return false;
            }

            int side;
            Component character = FindVisibleCharacterStatus(statusPanel, out side);
            // The panel is open but neither side's character view is visible yet; input is still
            // claimed so keys do not reach other handlers.
            if (character == null)
            {
                LogThrottled("Active but no visible CombatCharacterStatusUI root=" + ObjectName(statusPanel) + " candidates=" + DescribeSideCandidates(statusPanel));
                return true;
            }

            int rootId = statusPanel.gameObject.GetInstanceID();
            int characterId = character.gameObject.GetInstanceID();
            // A new instance id for either the panel or the shown character counts as a fresh
            // attach: page and cursor restart at the first attribute entry and the side is
            // announced along with it.
            if (rootId != _rootId || characterId != _characterId)
            {
                _rootId = rootId;
                _characterId = characterId;
                _side = side;
                _page = 0;
                _index = -1;
                ShowPage(character, _page);
                Refresh(character);
                if (_items.Count > 0)
                {
                    _index = 0;
                    AnnounceCurrent(character, true);
                }
                Log("Attach root=" + ObjectName(statusPanel) + " side=" + SideName() + " character=" + ObjectName(character) + " items=" + _items.Count + " page=attribute changeButton=" + ObjectName(GetFieldValue(statusPanel, "_changeButton")) + " candidates=" + DescribeSideCandidates(statusPanel));
            }

            LogThrottled("Tick root=" + ObjectName(statusPanel) + " side=" + SideName() + " character=" + ObjectName(character) + " page=" + PageName() + " items=" + _items.Count + " index=" + _index + " labels=" + DescribeItems());

            // Each key is handled in isolation and returns right away, so only one action runs per
            // frame; PageUp selects the player side and PageDown the enemy side.
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                SwitchSide(statusPanel, SidePlayer, "PageUp");
                return true;
            }
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                SwitchSide(statusPanel, SideEnemy, "PageDown");
                return true;
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                SwitchPage(character, -1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                SwitchPage(character, 1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Move(character, -1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Move(character, 1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                SubmitCurrent(character);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Logs only when something was attached, since Tick calls this every frame while the panel
        /// is closed.
        /// </summary>
        public void Reset()
        {
            if (_rootId != 0)
            {
                Log("Reset");
            }
            _items.Clear();
            _rootId = 0;
            _characterId = 0;
            _side = SideUnknown;
            _page = 0;
            _index = -1;
        }

        private void Refresh(Component character)
        {
            _items.Clear();
            if (_page == 0)
            {
                AddAttributeItems(character);
            }
            else
            {
                AddSkillItems(character);
            }

            // Clamp the cursor after the list is rebuilt: a list that shrank moves it to the last
            // entry, an empty list leaves -1 so nothing is announced.
            if (_index >= _items.Count)
            {
                _index = _items.Count - 1;
            }
            // A cursor of -1 with a non-empty list means nothing was selected yet, so it starts at
            // the first entry.
            if (_index < 0 && _items.Count > 0)
            {
                _index = 0;
            }
        }

        private void AddAttributeItems(Component character)
        {
            object actionController = GetFieldValue(character, "_actionController");
            object stat = GetPropertyValue(actionController, "Stat");

            AddItem("姓名", ReadTextField(character, "_nameText"));
            AddItem("称号", ReadTextField(character, "_titleText"));
            AddItem("生命", FormatCurrentMax(stat, "CurrentHealth", "MaxHealthValue"));
            AddItem("内力", FormatCurrentMax(stat, "CurrentStamina", "MaxStamina"));
            AddItem("体力", ReadTextField(character, "_strValue"));
            AddItem("轻功", ReadTextField(character, "_dexValue"));
            AddItem("内力属性", ReadTextField(character, "_staminaValue"));
            AddItem("刀剑", ReadTextField(character, "_swordValue"));
            AddItem("暗器", ReadTextField(character, "_weaponValue"));
            AddItem("拳掌", ReadTextField(character, "_fistValue"));
            AddItem("攻击", ReadTextField(character, "_attackValue"));
            AddItem("防御", ReadTextField(character, "_defenceValue"));
            AddItem("绝招", ReadTextField(character, "_ultimateValue"));
            AddItem("爆发", ReadTextField(character, "_attackDiceValue"));
            AddItem("暗器威力", ReadTextField(character, "_weaponAttackValue"));
            AddItem("暗器爆发", ReadTextField(character, "_weaponDiceValue"));
            AddItem("毒药", ReadBarValue(character, "_poisonValue"));
            AddItem("麻痹", ReadBarValue(character, "_paralyzedValue"));
            AddItem("抗毒", ReadBarValue(character, "_poisonResistValue"));
            AddItem("抗麻", ReadBarValue(character, "_paralyzedResistValue"));
            AddItem("嘴力", ReadBarValue(character, "_talkValue"));
            AddItem("性情", ReadSliderValue(character, "_dispositionValue"));
            AddItem("处世", ReadSliderValue(character, "_behaviorValue"));
            AddItem("道德", ReadSliderValue(character, "_karmaValue"));
            AddItem("修养", ReadSliderValue(character, "_trainingValue"));
            AddItem("阴阳", ReadSliderValue(character, "_internalValue"));
        }

        /// <summary>
        /// Each child of the skill toggle group becomes one entry; an absent or empty group yields
        /// a single "没有技能" entry with no target, so submitting it only re-reads it.
        /// </summary>
        private void AddSkillItems(Component character)
        {
            Component toggleGroup = GetFieldValue(character, "_skillToggleGroup") as Component;
            Transform root = toggleGroup != null ? toggleGroup.transform : null;
            if (root == null || root.childCount == 0)
            {
                _items.Add(new Item("没有技能", null, string.Empty, "empty"));
                return;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                // The skill text panel is looked up under two namespaces, the Core one first.
                Component panel = GetComponentByType(child.gameObject, "Mortal.Core.CombatSkillTextPanel");
                if (panel == null)
                {
                    panel = GetComponentByType(child.gameObject, "Mortal.Combat.CombatSkillTextPanel");
                }
                string skillName = ReadFirstTextArray(panel, "_nameText");
                string skillLevel = ReadFirstTextArray(panel, "_levelText");
                string label = CombatStatusText.JoinSkillName(skillName, skillLevel);
                // With no name or level text, the entry falls back to the generic label read from
                // the child object.
                if (label.Length == 0)
                {
                    label = UiTextReader.GetLabel(child.gameObject);
                }

                string descSource;
                string description = ResolveCombatSkillDescription(panel, out descSource);
                _items.Add(new Item(label, child.gameObject, description, descSource));
            }
        }

        /// <summary>
        /// Attributes whose label and value both clean to empty are skipped, so the attribute list
        /// can be shorter than the fields listed.
        /// </summary>
        private void AddItem(string label, string value)
        {
            string text = CombatStatusText.Item(label, value);
            if (text.Length > 0)
            {
                _items.Add(new Item(text, null, string.Empty, "attribute"));
            }
        }

        /// <summary>
        /// Cursor stops at either end rather than wrapping; pressing past the end re-reads the same
        /// entry.
        /// </summary>
        private void Move(Component character, int direction)
        {
            if (_items.Count == 0)
            {
                return;
            }

            _index += direction;
            if (_index < 0)
            {
                _index = 0;
            }
            else if (_index >= _items.Count)
            {
                _index = _items.Count - 1;
            }

            AnnounceCurrent(character);
        }

        private void SwitchPage(Component character, int direction)
        {
            // Only the sign of direction counts: left always means the attribute page (0) and
            // right the skill page (1); there is no wrap between the two.
            int nextPage = direction < 0 ? 0 : 1;
            // Pressing toward the page already shown re-reads the current entry instead of
            // rebuilding the list.
            if (nextPage == _page)
            {
                AnnounceCurrent(character);
                return;
            }

            _page = nextPage;
            _index = 0;
            ShowPage(character, _page);
            Refresh(character);
            Log("SwitchPage page=" + PageName() + " character=" + ObjectName(character) + " items=" + _items.Count);
            AnnounceCurrent(character);
        }

        private void SwitchSide(Component root, int nextSide, string keyName)
        {
            Component nextCharacter = FindCharacterStatus(root, nextSide);
            if (nextCharacter == null)
            {
                string missingText = nextSide == SideEnemy ? "没有读到敌方状态面板" : "没有读到己方状态面板";
                Log("SwitchSide failed key=" + keyName + " targetSide=" + SideLogName(nextSide) + " currentSide=" + SideName() + " candidates=" + DescribeSideCandidates(root));
                // Tick count in the key lets the same missing-side message be spoken on every key
                // press.
                AccessibilityRuntime.AnnounceReadOnly("combat-status-side-missing:" + nextSide + ":" + DateTime.UtcNow.Ticks, missingText);
                return;
            }

            if (_side == nextSide)
            {
                Log("SwitchSide key=" + keyName + " already side=" + SideName() + " character=" + ObjectName(nextCharacter));
                // Asking for the side already shown repeats the current entry with the side prefix
                // and does not press the change button, which would flip to the other side.
                AnnounceCurrent(nextCharacter, true);
                return;
            }

            // Visible side and character are sampled before and after the button click only so the
            // diagnostic log can show whether the click took effect.
            int beforeSide;
            Component beforeCharacter = FindVisibleCharacterStatus(root, out beforeSide);
            bool clicked = InvokeChangeButton(root);
            int afterSide;
            Component afterCharacter = FindVisibleCharacterStatus(root, out afterSide);
            // The change button may not flip the panel within the same frame, so when the visible
            // side still differs from the request the target side found before clicking is used,
            // keeping the spoken side in step with the key pressed.
            if (afterCharacter == null || afterSide != nextSide)
            {
                afterCharacter = nextCharacter;
                afterSide = nextSide;
            }

            _side = afterSide;
            // The character id is updated here so the next Tick does not treat the side change as
            // a fresh attach and reset the page back to attributes.
            _characterId = afterCharacter.gameObject.GetInstanceID();
            _index = 0;
            ShowPage(afterCharacter, _page);
            Refresh(afterCharacter);
            Log("SwitchSide key=" + keyName
                + " requested=" + SideLogName(nextSide)
                + " beforeSide=" + SideLogName(beforeSide)
                + " beforeCharacter=" + ObjectName(beforeCharacter)
                + " clickedChangeButton=" + clicked
                + " afterSide=" + SideName()
                + " afterCharacter=" + ObjectName(afterCharacter)
                + " page=" + PageName()
                + " items=" + _items.Count
                + " candidates=" + DescribeSideCandidates(root));
            AnnounceCurrent(afterCharacter, true);
        }

        /// <summary>
        /// Each entry of _panels is shown only when its index equals the page, so index 0 is the
        /// attribute view and index 1 the skill view.
        /// </summary>
        private void ShowPage(Component character, int page)
        {
            object panels = GetFieldValue(character, "_panels");
            Array array = panels as Array;
            if (array == null)
            {
                Log("ShowPage failed; _panels missing character=" + ObjectName(character));
                return;
            }

            for (int i = 0; i < array.Length; i++)
            {
                object panel = array.GetValue(i);
                InvokeMethod(panel, "Show", i == page);
            }
        }

        private void SubmitCurrent(Component character)
        {
            // Only skill entries can be submitted; on the attribute page or with no valid cursor,
            // Space and Enter re-read the current entry.
            if (_page != 1 || _index < 0 || _index >= _items.Count)
            {
                AnnounceCurrent(character);
                return;
            }

            Item item = _items[_index];
            GameObject target = item.Target;
            if (target == null)
            {
                AnnounceCurrent(character);
                return;
            }

            // The toggle is switched on and selected before the submit event so the game's own
            // skill selection and description panel follow the spoken choice.
            Toggle toggle = target.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = true;
                toggle.Select();
            }

            UnityEngine.EventSystems.EventSystem current = UnityEngine.EventSystems.EventSystem.current;
            if (current != null)
            {
                UnityEngine.EventSystems.ExecuteEvents.Execute(
                    target,
                    new UnityEngine.EventSystems.BaseEventData(current),
                    UnityEngine.EventSystems.ExecuteEvents.submitHandler);
            }

            string detail = item.Description;
            string source = item.DescriptionSource;
            // When no localized description was found while building the list, fall back to the
            // description text the panel shows after the submit above.
            if (detail.Length == 0)
            {
                detail = ReadTextField(character, "_skillDescText");
                source = "_skillDescText";
            }
            string text = CombatStatusText.SkillDetail(item.Text, detail);
            Log("SubmitSkill index=" + _index + " target=" + ObjectName(target) + " descSource=" + source + " descLength=" + detail.Length + " detail=" + Preview(text));
            // Key includes character, index and ticks so selecting the same skill twice is
            // announced both times.
            AccessibilityRuntime.AnnounceReadOnly("combat-status-skill-detail:" + _characterId + ":" + _index + ":" + DateTime.UtcNow.Ticks, text);
        }

        private void AnnounceCurrent(Component character)
        {
            AnnounceCurrent(character, false);
        }

        private void AnnounceCurrent(Component character, bool includeSide)
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }

            string text = includeSide ? CombatStatusText.SideNavigationItem(SideName(), PageName(), _items[_index].Text) : CombatStatusText.NavigationItem(PageName(), _items[_index].Text);
            Log("Announce side=" + SideName() + " page=" + PageName() + " index=" + _index + " includeSide=" + includeSide + " text=" + Preview(text));
            // The announcement key ends with the current tick count, so repeating the same entry
            // still produces a distinct key and is spoken again rather than treated as a
            // duplicate.
            AccessibilityRuntime.AnnounceReadOnly("combat-status:" + _characterId + ":" + _side + ":" + _page + ":" + _index + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// The panel counts as visible only when its own object is visible and, if the panel has a
        /// _commonPanel, that one is visible too.
        /// </summary>
        private static bool IsStatusPanelVisible(Component statusPanel)
        {
            if (statusPanel == null || statusPanel.gameObject == null || !IsVisible(statusPanel.gameObject))
            {
                return false;
            }

            Component commonPanel = GetFieldValue(statusPanel, "_commonPanel") as Component;
            return commonPanel == null || IsVisible(commonPanel.gameObject);
        }

        /// <summary>
        /// The player side is checked first, so if both characters are visible the player side
        /// wins.
        /// </summary>
        private static Component FindVisibleCharacterStatus(Component statusPanel, out int side)
        {
            side = SideUnknown;
            Component player = FindCharacterStatus(statusPanel, SidePlayer);
            Component enemy = FindCharacterStatus(statusPanel, SideEnemy);
            if (player != null && IsVisible(player.gameObject))
            {
                side = SidePlayer;
                return player;
            }
            if (enemy != null && IsVisible(enemy.gameObject))
            {
                side = SideEnemy;
                return enemy;
            }
            return null;
        }

        private static Component FindCharacterStatus(Component statusPanel, int side)
        {
            string fieldName = side == SideEnemy ? "_enemyPanel" : "_playerPanel";
            Component panel = GetFieldValue(statusPanel, fieldName) as Component;
            return FindChildComponentByType(panel, "Mortal.Combat.CombatCharacterStatusUI");
        }

        /// <summary>
        /// Returns true only when the button field exists and was clicked; otherwise the panel's
        /// ChangeButtonClick method is tried by reflection and false is returned either way.
        /// </summary>
        private static bool InvokeChangeButton(Component statusPanel)
        {
            Button changeButton = GetFieldValue(statusPanel, "_changeButton") as Button;
            if (changeButton != null)
            {
                changeButton.onClick.Invoke();
                return true;
            }

            InvokeMethod(statusPanel, "ChangeButtonClick");
            return false;
        }

        /// <summary>
        /// Reads current and maximum by reflection; a maximum of type CombatStatItem is unwrapped
        /// to its FinalValue. Example: 80 and 120 give "80/120"; with no maximum only "80" is
        /// returned.
        /// </summary>
        private static string FormatCurrentMax(object stat, string currentProperty, string maxProperty)
        {
            object current = GetPropertyValue(stat, currentProperty);
            object max = GetPropertyValue(stat, maxProperty);
            if (max != null && max.GetType().FullName == "Mortal.Combat.CombatStatItem")
            {
                max = GetPropertyValue(max, "FinalValue");
            }

            string currentText = current != null ? AccessibleText.Clean(current.ToString()) : string.Empty;
            string maxText = max != null ? AccessibleText.Clean(max.ToString()) : string.Empty;
            if (currentText.Length > 0 && maxText.Length > 0)
            {
                return currentText + "/" + maxText;
            }
            return currentText;
        }

        private static string ReadBarValue(object instance, string fieldName)
        {
            object bar = GetFieldValue(instance, fieldName);
            object value = GetFieldValue(bar, "Value");
            return ReadTextObject(value);
        }

        private static string ReadSliderValue(object instance, string fieldName)
        {
            object slider = GetFieldValue(instance, fieldName);
            object text = GetFieldValue(slider, "Text");
            return ReadTextObject(text);
        }

        private static string ReadTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        /// <summary>
        /// Handles both UI Text and TextMeshPro labels; any other object reads as empty.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text text = value as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }

            TMPro.TMP_Text tmp = value as TMPro.TMP_Text;
            if (tmp != null)
            {
                return AccessibleText.Clean(tmp.text);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first non-empty text in the array, trying UI Text arrays before TextMeshPro
        /// arrays.
        /// </summary>
        private static string ReadFirstTextArray(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            Text[] texts = value as Text[];
            if (texts != null)
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    string text = ReadTextObject(texts[i]);
                    if (text.Length > 0)
                    {
                        return text;
                    }
                }
            }

            TMPro.TMP_Text[] tmpTexts = value as TMPro.TMP_Text[];
            if (tmpTexts != null)
            {
                for (int i = 0; i < tmpTexts.Length; i++)
                {
                    string text = ReadTextObject(tmpTexts[i]);
                    if (text.Length > 0)
                    {
                        return text;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Tries three keys in order and returns the first that localizes: the panel's _descKey,
        /// the data's GetDescKey() result, then a key built from the data Id. Source names the key
        /// that won, or "missing" with an empty result.
        /// </summary>
        private static string ResolveCombatSkillDescription(object skill, out string source)
        {
            source = "missing";
            string directKey = ReadStringField(skill, "_descKey");
            string resolvedDirect = ResolveLocalizedText(directKey);
            if (IsResolvedLocalizedText(resolvedDirect, directKey))
            {
                source = directKey;
                return resolvedDirect;
            }

            object data = GetFieldValue(skill, "_data");
            object keyObject = InvokeMethod(data, "GetDescKey");
            string key = keyObject != null ? AccessibleText.Clean(keyObject.ToString()) : string.Empty;
            string resolvedKey = ResolveLocalizedText(key);
            if (IsResolvedLocalizedText(resolvedKey, key))
            {
                source = key;
                return resolvedKey;
            }

            string id = ReadStringProperty(data, "Id");
            if (id.Length > 0)
            {
                // Example: an Id of "abc" gives the key "PlayerTalent/Desc/abc".
                string generatedKey = "PlayerTalent/Desc/" + id;
                string resolvedGenerated = ResolveLocalizedText(generatedKey);
                if (IsResolvedLocalizedText(resolvedGenerated, generatedKey))
                {
                    source = generatedKey;
                    return resolvedGenerated;
                }
            }

            return string.Empty;
        }

        private static string ReadStringField(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        private static string ReadStringProperty(object instance, string propertyName)
        {
            object value = GetPropertyValue(instance, propertyName);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        /// <summary>
        /// Keys are resolved through LocalizationManager.Instance.LocaleResolver.GetString; an
        /// empty key or a missing manager type yields an empty string.
        /// </summary>
        private static string ResolveLocalizedText(string key)
        {
            key = AccessibleText.Clean(key);
            if (key.Length == 0)
            {
                return string.Empty;
            }

            Type localizationManagerType = FindType("Mortal.Core.LocalizationManager");
            if (localizationManagerType == null)
            {
                return string.Empty;
            }

            object manager = GetPropertyValue(localizationManagerType, "Instance");
            object resolver = GetPropertyValue(manager, "LocaleResolver");
            object resolved = InvokeMethod(resolver, "GetString", key);
            return resolved != null ? AccessibleText.Clean(resolved.ToString()) : string.Empty;
        }

        /// <summary>
        /// A lookup that returns the key itself is treated as unresolved, so a raw key is never
        /// read out as a description.
        /// </summary>
        private static bool IsResolvedLocalizedText(string text, string key)
        {
            string cleanText = AccessibleText.Clean(text);
            string cleanKey = AccessibleText.Clean(key);
            return cleanText.Length > 0 && cleanText != cleanKey;
        }

        private static Component FindChildComponentByType(Component root, string fullTypeName)
        {
            if (root == null || root.gameObject == null)
            {
                return null;
            }

            Component[] components = root.gameObject.GetComponentsInChildren<Component>(true);
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return components[i];
                }
            }
            return null;
        }

        private static Component GetComponentByType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }

            Component[] components = gameObject.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return components[i];
                }
            }
            return null;
        }

        /// <summary>
        /// An active object still counts as hidden when any active CanvasGroup above it has alpha
        /// at or below 0.01, since faded panels stay active in the hierarchy.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }

            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int i = 0; i < groups.Length; i++)
            {
                CanvasGroup group = groups[i];
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks up the base types because private fields declared on a base class are not returned
        /// for the derived type. Any missing field, null instance or read error yields null, so
        /// chained reads degrade to empty text.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    try
                    {
                        return field.GetValue(instance);
                    }
                    catch
                    {
                        return null;
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// A Type argument means a static lookup with a null target, as used for
        /// LocalizationManager.Instance.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type;
            object target = null;
            if (type == null)
            {
                target = instance;
                type = instance != null ? instance.GetType() : null;
            }

            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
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
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Failures in lookup or invocation return null instead of throwing, which callers treat as
        /// "no value".
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            Type type = instance as Type;
            object target = null;
            if (type == null)
            {
                target = instance;
                type = instance != null ? instance.GetType() : null;
            }

            while (type != null)
            {
                MethodInfo method = FindMethod(type, methodName, args);
                if (method != null)
                {
                    try
                    {
                        return method.Invoke(target, args);
                    }
                    catch
                    {
                        return null;
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Searches every loaded assembly because the game types are referenced only by name.
        /// </summary>
        private static Type FindType(string fullName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                Type type = assemblies[i].GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Overloads are matched by name and argument count only, so the first method with that
        /// count is taken regardless of parameter types.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string methodName, object[] args)
        {
            MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                if (method == null || method.Name != methodName)
                {
                    continue;
                }

                ParameterInfo[] parameters = method.GetParameters();
                int argCount = args != null ? args.Length : 0;
                if (parameters.Length == argCount)
                {
                    return method;
                }
            }
            return null;
        }

        private string PageName()
        {
            return _page == 0 ? "attribute" : "skill";
        }

        private string SideName()
        {
            return SideLogName(_side);
        }

        private static string SideLogName(int side)
        {
            if (side == SideEnemy)
            {
                return "enemy";
            }
            if (side == SidePlayer)
            {
                return "player";
            }
            return "unknown";
        }

        private string DescribeItems()
        {
            List<string> parts = new List<string>();
            // Logs at most the first 24 entries, each cut to 80 characters by Preview.
            for (int i = 0; i < _items.Count && i < 24; i++)
            {
                parts.Add(i + ":" + Preview(_items[i].Text));
            }
            return string.Join(" | ", parts.ToArray());
        }

        private static string DescribeSideCandidates(Component statusPanel)
        {
            Component playerPanel = GetFieldValue(statusPanel, "_playerPanel") as Component;
            Component enemyPanel = GetFieldValue(statusPanel, "_enemyPanel") as Component;
            Component playerCharacter = FindCharacterStatus(statusPanel, SidePlayer);
            Component enemyCharacter = FindCharacterStatus(statusPanel, SideEnemy);
            Button changeButton = GetFieldValue(statusPanel, "_changeButton") as Button;
            return "playerPanel=" + ObjectName(playerPanel)
                + ",playerCharacter=" + ObjectName(playerCharacter)
                + ",playerVisible=" + (playerCharacter != null && IsVisible(playerCharacter.gameObject))
                + ",enemyPanel=" + ObjectName(enemyPanel)
                + ",enemyCharacter=" + ObjectName(enemyCharacter)
                + ",enemyVisible=" + (enemyCharacter != null && IsVisible(enemyCharacter.gameObject))
                + ",changeButton=" + ObjectName(changeButton);
        }

        /// <summary>
        /// Limits the per-frame diagnostics to at most one line per second; the throttle is shared
        /// by all throttled messages.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < TimeSpan.TicksPerSecond)
            {
                return;
            }
            _lastDiagnosticTicks = now;
            Log(message);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("CombatStatusNavigator " + message);
        }

        /// <summary>
        /// A Component is a UnityEngine.Object, so the first branch already covers it and names the
        /// component by its own instance id.
        /// </summary>
        private static string ObjectName(object value)
        {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null)
            {
                return unityObject.name + "#" + unityObject.GetInstanceID();
            }

            Component component = value as Component;
            if (component != null && component.gameObject != null)
            {
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
            }

            return value == null ? "<null>" : value.GetType().FullName;
        }

        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean.Length <= 80 ? clean : clean.Substring(0, 80);
        }

        /// <summary>
        /// Target is the skill row to submit and is null for attribute and empty entries; all
        /// strings are cleaned on construction.
        /// </summary>
        private struct Item
        {
            public readonly string Text;
            public readonly GameObject Target;
            public readonly string Description;
            public readonly string DescriptionSource;

            public Item(string text, GameObject target, string description, string descriptionSource)
            {
                Text = AccessibleText.Clean(text);
                Target = target;
                Description = AccessibleText.Clean(description);
                DescriptionSource = AccessibleText.Clean(descriptionSource);
            }
        }
    }

#if COPY_007 // CombatStatusText and ConfirmDialogCursor below repeat their 001 copies (001/CombatStatusText.cs, 001/ConfirmDialogNavigator.cs), which are built
    internal static class CombatStatusText
    {
        public static string Item(string label, string value)
        {
            string cleanLabel = AccessibleText.Clean(label);
            string cleanValue = AccessibleText.Clean(value);
            if (cleanLabel.Length == 0)
            {
                return cleanValue;
            }
            if (cleanValue.Length == 0)
            {
                return cleanLabel;
            }
            return cleanLabel + " " + cleanValue;
        }

        /// <summary>
        /// With no description the skill is read with "，已选择" so the player still hears that it was
        /// chosen.
        /// </summary>
        public static string SkillDetail(string skill, string description)
        {
            string cleanSkill = AccessibleText.Clean(skill);
            string cleanDescription = AccessibleText.Clean(description);
            if (cleanSkill.Length == 0)
            {
                return cleanDescription;
            }
            if (cleanDescription.Length == 0)
            {
                return cleanSkill + "，已选择";
            }
            return cleanSkill + "，" + cleanDescription;
        }

        public static string DetailItem(string label, string description)
        {
            string cleanLabel = AccessibleText.Clean(label);
            string cleanDescription = AccessibleText.Clean(description);
            if (cleanLabel.Length == 0)
            {
                return cleanDescription;
            }
            if (cleanDescription.Length == 0 || cleanDescription == cleanLabel)
            {
                return cleanLabel;
            }
            return cleanLabel + "：" + cleanDescription;
        }

        public static string StatusDetail(IEnumerable<string> detailItems)
        {
            List<string> lines = new List<string>();
            if (detailItems != null)
            {
                foreach (string item in detailItems)
                {
                    Add(lines, item);
                }
            }

            if (lines.Count == 0)
            {
                return "没有读到状态详情";
            }
            return string.Join("，", lines.ToArray());
        }

        public static string NavigationItem(string pageName, string item)
        {
            return AccessibleText.Clean(item);
        }

        /// <summary>
        /// Empty parts are dropped before joining, so an unknown page name still yields a valid
        /// phrase.
        /// </summary>
        public static string SideNavigationItem(string sideName, string pageName, string item)
        {
            List<string> parts = new List<string>();
            Add(parts, SideLabel(sideName));
            Add(parts, PageLabel(pageName));
            Add(parts, item);
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// Example: name and level joined as "name：level"; either alone is returned without the
        /// separator.
        /// </summary>
        public static string JoinSkillName(string name, string level)
        {
            List<string> parts = new List<string>();
            Add(parts, name);
            Add(parts, level);
            return string.Join("：", parts.ToArray());
        }

        /// <summary>
        /// Unrecognized names are returned lowercased as they are.
        /// </summary>
        private static string SideLabel(string sideName)
        {
            string clean = AccessibleText.Clean(sideName).ToLowerInvariant();
            if (clean == "enemy")
            {
                return "敌方";
            }
            if (clean == "player" || clean == "ally")
            {
                return "己方";
            }
            return clean;
        }

        private static string PageLabel(string pageName)
        {
            string clean = AccessibleText.Clean(pageName).ToLowerInvariant();
            if (clean == "attribute")
            {
                return "属性";
            }
            if (clean == "skill")
            {
                return "技能";
            }
            return clean;
        }

        private static void Add(List<string> parts, string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length > 0)
            {
                parts.Add(clean);
            }
        }
    }
    internal static class ConfirmDialogCursor
    {
        /// <summary>
        /// Returns -1 for an empty list; with no current selection, a forward move starts at the
        /// first entry and a backward move at the last. Moves clamp at both ends instead of
        /// wrapping; example: index 2 with direction 5 and count 4 gives 3.
        /// </summary>
        public static int Move(int currentIndex, int direction, int count)
        {
            if (count <= 0)
            {
                return -1;
            }
            if (currentIndex < 0)
            {
                return direction >= 0 ? 0 : count - 1;
            }
            int next = currentIndex + direction;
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
    }
#endif
}
