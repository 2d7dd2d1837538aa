/*
 * Adds keyboard navigation and spoken read-out to the player status panel. The panel is found by
 * its runtime type name, and the code reads and writes its private fields through reflection. Tick
 * attaches to the first active panel and, on every call, turns off the panel's own navigation and
 * input actions and syncs the top section from its toggles. It then handles at most one key:
 * PageUp/PageDown change section, Left/Right change inner tab or character, Up/Down step through
 * _rightItems, and Space/Enter activate the selected line. RefreshRightItems rebuilds _rightItems
 * from section-specific readers, falling back to a generic component scan and then to a
 * position-sorted text scrape. When the panel is gone, Reset re-enables the asset actions that
 * DisableBlockingActions recorded and clears all state.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Tracks one attached panel at a time. Tick and IsStatusObject attach again whenever _root is
    /// null, so one instance follows the panel across openings.
    /// </summary>
    internal sealed class PlayerStatusNavigator
    {
        /// <summary>
        /// Does not attach on its own, unlike Tick. Besides being active, the root must not sit
        /// under a CanvasGroup whose alpha is near zero (see IsVisible).
        /// </summary>
        public bool IsActive
        {
            get { return _root != null && IsVisible(_root); }
        }

        /// <summary>
        /// Only a Component whose runtime type full name matches the panel type exactly is
        /// accepted. Null or any other object returns early and keeps the current state. On success
        /// the cursors reset, the same suppression steps Tick repeats every call are applied, and
        /// section 0 is announced.
        /// </summary>
        public void Attach(object instance)
        {
            Component component = instance as Component;
            Type instanceType = instance != null ? instance.GetType() : null;
            if (component == null || instanceType == null || instanceType.FullName != "Mortal.Core.PlayerStatusPanel")
            {
                return;
            }

            _panel = component;
            _root = component.gameObject;
            _sectionIndex = 0;
            _rightIndex = -1;
            // Zero is never a live root id, so the next Tick treats this root as newly seen.
            _lastRootId = 0;
            // An empty string never equals a SectionOrder entry, so the next idle Tick rebuilds
            // the item list.
            _lastActiveSection = string.Empty;
            // Zero lets the first throttled diagnostic through at once.
            _lastDiagnosticTicks = 0L;
            DisableNativeNavigation();
            DisableSubmitAction();
            DisableBlockingActions();
            DisableCloseButtonFocus();
            ClearUnitySelectionInsideStatus();
            EnforceLockedSections();
            LogStatus("Attach root=" + SafeName(_root) + " sections=" + DescribeSections());
            AnnounceSection();
        }

        /// <summary>
        /// Returns false only after Reset, when no visible panel exists. Otherwise it returns true
        /// even when no key was pressed, so a caller can tell the panel owns the keyboard. Each key
        /// branch returns at once, so one key is handled per call, in this priority: PageUp,
        /// PageDown, Left, Right, submit, Up, Down.
        /// </summary>
        public bool Tick()
        {
            if (_root == null)
            {
                // A null or non-matching result is harmless, because Attach ignores it and _root
                // stays null.
                Attach(StoryHudReader.FindFirstActiveComponent("Mortal.Core.PlayerStatusPanel"));
            }
            if (_root == null || !IsVisible(_root))
            {
                // Reset runs on every call while the panel is hidden. With no recorded actions it
                // only clears fields.
                Reset();
                return false;
            }

            // Suppression is repeated every call rather than only on attach, so anything
            // re-enabled between calls is disabled again before keys are read.
            DisableNativeNavigation();
            DisableSubmitAction();
            DisableBlockingActions();
            DisableCloseButtonFocus();
            ClearUnitySelectionInsideStatus();
            EnforceLockedSections();
            LogStatusThrottled("Tick active section=" + CurrentSection + " currentToggle=" + GetCurrentToggleIndex()
                + " sections=" + DescribeSections());
            // A change of instance id means a different panel object is now attached, which
            // triggers exactly one section announcement.
            int rootId = _root.GetInstanceID();
            if (rootId != _lastRootId)
            {
                _lastRootId = rootId;
                AnnounceSection();
            }
            // Syncing before keys are read means PageUp/PageDown move from the section the panel
            // actually shows, not from a stale cursor.
            SyncCurrentSectionFromToggle();

            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                LogStatus("Key PageUp");
                MoveSection(-1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                LogStatus("Key PageDown");
                MoveSection(1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                LogStatus("Key LeftArrow");
                MoveInnerTab(-1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                LogStatus("Key RightArrow");
                MoveInnerTab(1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.Space)
                || Input.GetKeyDown(KeyCode.Return)
                || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                LogStatus("Key Submit rightIndex=" + _rightIndex + " section=" + CurrentSection);
                ActivateCurrentItemToggle();
                return true;
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                LogStatus("Key UpArrow");
                MoveRight(-1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                LogStatus("Key DownArrow");
                MoveRight(1);
                return true;
            }

            // This is the idle path. The list is rebuilt once per section change, and _rightIndex
            // is set back to -1 so the next Up or Down selects the first line instead of keeping
            // an old position.
            if (_lastActiveSection != CurrentSection)
            {
                RefreshRightItems();
                _rightIndex = -1;
            }
            return true;
        }

        /// <summary>
        /// Accepts a GameObject or a Component. It is true for the root itself or any descendant
        /// while the root is active in the hierarchy. Unlike IsActive, it does not check
        /// CanvasGroup alpha.
        /// </summary>
        public bool IsStatusObject(object instance)
        {
            if (_root == null)
            {
                Attach(StoryHudReader.FindFirstActiveComponent("Mortal.Core.PlayerStatusPanel"));
            }
            GameObject gameObject = ResolveGameObject(instance);
            return _root != null && _root.activeInHierarchy && gameObject != null && IsChildOf(gameObject.transform, _root.transform);
        }

        /// <summary>
        /// Indexes SectionOrder directly, so _sectionIndex must stay within 0..4 or this throws.
        /// </summary>
        private string CurrentSection
        {
            get { return SectionOrder[_sectionIndex]; }
        }

        /// <summary>
        /// StatusSectionCursor.Move gets the availability flags, so locked sections are skipped. A
        /// negative or unchanged result only repeats the current section name, which tells the user
        /// they hit an edge or have nowhere to go. On a real move the section is activated with a
        /// click. The list is emptied and _lastActiveSection blanked so the next idle Tick rebuilds
        /// it.
        /// </summary>
        private void MoveSection(int direction)
        {
            int next = StatusSectionCursor.Move(
                _sectionIndex,
                direction,
                GetAvailableSections());
            LogStatus("MoveSection direction=" + direction + " from=" + _sectionIndex + " to=" + next
                + " sections=" + DescribeSections());
            if (next < 0 || next == _sectionIndex)
            {
                AnnounceSection();
                return;
            }

            _sectionIndex = next;
            ActivateCurrentSection(playClickSound: true);
            _rightItems.Clear();
            _rightIndex = -1;
            _lastActiveSection = string.Empty;
            AnnounceSection();
        }

        /// <summary>
        /// The list is rebuilt on every press, so values follow the live UI while the index is
        /// kept. The first press from -1 selects item 0 whatever the direction. Later presses clamp
        /// without wrapping: with 5 items at index 4, Down gives 5, which clamps to 4 and repeats
        /// item 4. An empty list returns silently.
        /// </summary>
        private void MoveRight(int direction)
        {
            RefreshRightItems();
            if (_rightItems.Count == 0)
            {
                return;
            }

            if (_rightIndex < 0)
            {
                _rightIndex = 0;
            }
            else
            {
                _rightIndex += direction;
                if (_rightIndex < 0)
                {
                    _rightIndex = 0;
                }
                else if (_rightIndex >= _rightItems.Count)
                {
                    _rightIndex = _rightItems.Count - 1;
                }
            }

            AnnounceRight();
        }

        /// <summary>
        /// The toggle is picked by _sectionIndex, so the panel's _toggleButtons array must be in
        /// SectionOrder order. If the array is missing or shorter, nothing happens.
        /// </summary>
        private void ActivateCurrentSection(bool playClickSound)
        {
            UnityEngine.UI.Toggle[] toggles = GetToggles();
            UnityEngine.UI.Toggle toggle = toggles != null && _sectionIndex >= 0 && _sectionIndex < toggles.Length
                ? toggles[_sectionIndex]
                : null;

            if (toggle != null)
            {
                if (playClickSound)
                {
                    // The synthetic click runs the toggle's own pointer handler, which may flip
                    // it. isOn is therefore forced to true afterwards, and onValueChanged is
                    // invoked explicitly so listeners run even when the toggle was already on.
                    InvokePointerClick(toggle.gameObject);
                }
                toggle.isOn = true;
                toggle.onValueChanged.Invoke(true);
                // Keeps the panel's private index in step with the toggle, since
                // GetCurrentToggleIndex and the panel read it back.
                SetFieldValue(_panel, "_currentToggleIndex", _sectionIndex);
                if (!playClickSound)
                {
                    // Without a click, the panel's one-argument SetDefaultPanel is called instead.
                    // InvokeMethod skips it if no single-parameter method of that name accepts an
                    // int.
                    InvokeMethod(_panel, "SetDefaultPanel", _sectionIndex);
                }
                LogStatus("ActivateCurrentSection section=" + CurrentSection + " sound=" + playClickSound);
            }
        }

        /// <summary>
        /// In "人际", Left/Right move between characters. Only "属性" and "行囊" have inner tab panels,
        /// so every other section just repeats its name. Tabs clamp without wrapping: with 3 tabs
        /// at index 2, Right requests 3, which clamps back to 2 and re-announces the current tab.
        /// </summary>
        private void MoveInnerTab(int direction)
        {
            if (CurrentSection == "人际")
            {
                MoveSocialCharacter(direction);
                return;
            }

            Component innerPanel = GetInnerTabbedPanel();
            if (innerPanel == null)
            {
                AnnounceSection();
                return;
            }

            UnityEngine.UI.Toggle[] tabs = GetFieldValue(innerPanel, "_toggleButtons") as UnityEngine.UI.Toggle[];
            if (tabs == null || tabs.Length == 0)
            {
                AnnounceSection();
                return;
            }

            int current = GetCurrentInnerToggleIndex(innerPanel, tabs);
            int requestedIndex = current + direction;
            if (requestedIndex < 0)
            {
                requestedIndex = 0;
            }
            else if (requestedIndex >= tabs.Length)
            {
                requestedIndex = tabs.Length - 1;
            }

            if (requestedIndex == current)
            {
                AnnounceInnerTab(innerPanel, current >= 0 && current < tabs.Length ? tabs[current] : null);
                return;
            }

            UnityEngine.UI.Toggle toggle = tabs[requestedIndex];
            // A hidden or non-interactable target tab is refused. The current tab is read out so
            // the user still hears where focus is.
            if (toggle == null || !toggle.IsActive() || !toggle.IsInteractable())
            {
                AnnounceInnerTab(innerPanel, current >= 0 && current < tabs.Length ? tabs[current] : null);
                return;
            }

            InvokePointerClick(toggle.gameObject);
            toggle.isOn = true;
            toggle.onValueChanged.Invoke(true);
            // Writes both index field names the panels may use. SetFieldValue ignores a name the
            // panel does not declare.
            SetInnerToggleIndex(innerPanel, requestedIndex);
            _rightItems.Clear();
            _rightIndex = -1;
            // Rebuilt at once so the next Up/Down works on the new tab's contents. The index stays
            // at -1 until then.
            RefreshRightItems();
            AnnounceInnerTab(innerPanel, toggle);
        }

        /// <summary>
        /// Label fallbacks, in order: the toggle's visible label, then a fixed name chosen by the
        /// inner index for the two known panel types, then the section name. The ticks suffix makes
        /// every announcement key distinct.
        /// </summary>
        private void AnnounceInnerTab(Component panel, UnityEngine.UI.Toggle toggle)
        {
            string label = toggle != null ? UiTextReader.GetLabel(toggle.gameObject) : string.Empty;
            if (label.Length == 0 && panel != null && panel.GetType().FullName == "Mortal.Core.PropertyStatPanel")
            {
                int currentIndex = GetCurrentInnerToggleIndex(panel, GetFieldValue(panel, "_toggleButtons") as UnityEngine.UI.Toggle[]);
                label = currentIndex == 1 ? "技能" : "属性";
            }
            if (label.Length == 0 && panel != null && panel.GetType().FullName == "Mortal.Core.ItemStatPanel")
            {
                int currentIndex = GetCurrentInnerToggleIndex(panel, GetFieldValue(panel, "_toggleButtons") as UnityEngine.UI.Toggle[]);
                label = ItemTabName(currentIndex);
            }
            if (label.Length == 0)
            {
                label = CurrentSection;
            }
            AccessibilityRuntime.AnnounceReadOnly(
                "status-inner-tab:" + CurrentSection + ":" + DateTime.UtcNow.Ticks,
                StatusAnnouncementText.Item(label));
        }

        /// <summary>
        /// Searches the whole attached root, not the active section panel. It returns the first
        /// active component of the matching type, and null for sections without inner tabs.
        /// </summary>
        private Component GetInnerTabbedPanel()
        {
            GameObject panelRoot = _root;
            if (panelRoot == null)
            {
                return null;
            }

            if (CurrentSection == "属性")
            {
                return GetComponentByType(panelRoot, "Mortal.Core.PropertyStatPanel");
            }
            if (CurrentSection == "行囊")
            {
                return GetComponentByType(panelRoot, "Mortal.Core.ItemStatPanel");
            }
            return null;
        }

        /// <summary>
        /// Two cases. If the toggle that is on belongs to an unavailable section (for example a
        /// locked "人际"), the nearest available section to the cursor is activated quietly, falling
        /// back to 0 when none is found. If the panel switched to another valid section by other
        /// means, the cursor adopts it. In both cases the item list is reset.
        /// </summary>
        private void SyncCurrentSectionFromToggle()
        {
            UnityEngine.UI.Toggle[] toggles = GetToggles();
            int index = GetCurrentToggleIndex();
            UnityEngine.UI.Toggle currentToggle = toggles != null && index >= 0 && index < toggles.Length
                ? toggles[index]
                : null;
            if (index >= 0 && index < SectionOrder.Length && !IsSectionAvailable(index, currentToggle))
            {
                int fallback = StatusSectionCursor.FindNearestAvailable(_sectionIndex, GetAvailableSections());
                if (fallback < 0)
                {
                    fallback = 0;
                }
                LogStatus("Sync rejected unavailable currentToggle=" + index + " fallback=" + fallback
                    + " sections=" + DescribeSections());
                _sectionIndex = fallback;
                // No click here. Passing false routes through SetDefaultPanel so the panel redraws
                // the fallback section.
                ActivateCurrentSection(playClickSound: false);
                _rightItems.Clear();
                _rightIndex = -1;
                _lastActiveSection = string.Empty;
                return;
            }
            // GetCurrentToggleIndex returns _sectionIndex when no toggle is on, so that case never
            // counts as a change.
            if (index >= 0 && index < SectionOrder.Length && index != _sectionIndex)
            {
                LogStatus("Sync accepted currentToggle=" + index + " previous=" + _sectionIndex + " sections="
                    + DescribeSections());
                _sectionIndex = index;
                _rightItems.Clear();
                _rightIndex = -1;
                _lastActiveSection = string.Empty;
            }
        }

        private void AnnounceSection()
        {
            AccessibilityRuntime.AnnounceReadOnly(
                "status-section:" + CurrentSection + ":" + DateTime.UtcNow.Ticks,
                StatusAnnouncementText.Section(CurrentSection));
        }

        /// <summary>
        /// An index of -1 or one past the end announces the "无可读内容" placeholder instead of
        /// throwing.
        /// </summary>
        private void AnnounceRight()
        {
            if (_rightIndex < 0 || _rightIndex >= _rightItems.Count)
            {
                AccessibilityRuntime.AnnounceReadOnly(
                    "status-empty:" + CurrentSection + ":" + DateTime.UtcNow.Ticks,
                    StatusAnnouncementText.Item("无可读内容"));
                return;
            }

            AccessibilityRuntime.AnnounceReadOnly(
                "status-item:" + CurrentSection + ":" + _rightIndex + ":" + DateTime.UtcNow.Ticks,
                StatusAnnouncementText.Item(_rightItems[_rightIndex].Text));
        }

        /// <summary>
        /// _lastActiveSection is set first, so the idle branch of Tick does not rebuild again next
        /// call. Content comes from the panel's _panels entry for the current toggle, or from the
        /// whole root when that entry is missing or hidden. Each section reader returns true only
        /// if it added a line. A false result falls through to the generic scan and then to the
        /// text scrape. "传奇" has no reader of its own and always takes the generic path.
        /// </summary>
        private void RefreshRightItems()
        {
            _rightItems.Clear();
            _lastActiveSection = CurrentSection;
            GameObject contentRoot = FindActivePanelRoot() ?? _root;
            if (CurrentSection == "门派" && AddHomeItems(contentRoot))
            {
                return;
            }
            if (CurrentSection == "属性" && AddPropertyItems(contentRoot))
            {
                return;
            }
            if (CurrentSection == "行囊" && AddItemItems(contentRoot))
            {
                return;
            }
            if (CurrentSection == "人际" && AddSocialItems(contentRoot))
            {
                return;
            }
            if (AddStructuredItems(contentRoot))
            {
                return;
            }
            // Last resort: every visible text, sorted by screen position, then paired into
            // label/value lines.
            List<TextItem> textItems = new List<TextItem>();
            AddTextItems(contentRoot, textItems);
            textItems.Sort(CompareTextItem);
            AddGroupedTextItems(textItems);
        }

        /// <summary>
        /// Lines come in a fixed order from named private fields of the home panel, then from each
        /// facility panel. The development line reports only whether the upgrade button is active
        /// and interactable, and it carries that button as its Selectable. Lines whose text is
        /// already listed are dropped by AddStatusItem.
        /// </summary>
        private bool AddHomeItems(GameObject contentRoot)
        {
            Component home = GetComponentByType(contentRoot, "Mortal.Core.HomeStatPanel");
            if (home == null)
            {
                return false;
            }

            bool added = false;
            AddStatusItem(StatusAnnouncementText.Pair("门派等级", ReadTextObject(GetFieldValue(home, "_homeLevelText"))), null, ref added);
            AddStatusItem(BuildStatPanelLabel(GetFieldValue(home, "_fameProgress") as Component), null, ref added);
            AddStatusItem(BuildStatPanelLabel(GetFieldValue(home, "_peopleProgress") as Component), null, ref added);
            AddStatusItem(BuildStatPanelLabel(GetFieldValue(home, "_unityProgress") as Component), null, ref added);
            AddStatusItem(BuildStatPanelLabel(GetFieldValue(home, "_assetsValue") as Component), null, ref added);
            AddStatusItem(StatusAnnouncementText.Pair("门派状况", ReadTextObject(GetFieldValue(home, "_titleText"))), null, ref added);
            AddStatusItem(ReadTextObject(GetFieldValue(home, "_descText")), null, ref added);
            Component upgradeComponent = GetFieldValue(home, "_upgradeButton") as Component;
            UnityEngine.UI.Button upgradeButton = upgradeComponent != null ? GetFieldValue(upgradeComponent, "_button") as UnityEngine.UI.Button : null;
            string upgradeText = upgradeButton != null && upgradeButton.IsActive() && upgradeButton.IsInteractable()
                ? "可用"
                : "不可用";
            AddStatusItem(StatusAnnouncementText.Pair("开发项目", upgradeText), upgradeButton, ref added);
            AddFacilityItems(contentRoot, ref added);
            return added;
        }

        /// <summary>
        /// Inner tab 1 switches to the skill list. Otherwise lines are added in this order: name,
        /// title, destiny, three info panels, stat panels in fixed orders, battle stats read from
        /// screen positions, and finally every StatInfoText. The same text reached by two routes is
        /// kept once.
        /// </summary>
        private bool AddPropertyItems(GameObject contentRoot)
        {
            Component property = GetComponentByType(contentRoot, "Mortal.Core.PropertyStatPanel");
            if (property == null)
            {
                return false;
            }

            if (IsInnerTabActive(property, 1))
            {
                return AddPropertySkillItems(property);
            }

            bool added = false;
            // The name is searched under the whole root when one is attached, not only inside the
            // property panel.
            string playerName = FindPlayerNameText(_root ?? contentRoot);
            if (playerName.Length > 0)
            {
                AddStatusItem(StatusAnnouncementText.Pair("姓名", playerName), null, ref added);
            }
            AddStatusItem(StatusAnnouncementText.Pair("称号", ReadTextObject(GetFieldValue(property, "_titleText"))), null, ref added);
            AddDestinyItem(property, ref added);
            AddStatusItem(BuildStatPanelLabel(GetFieldValue(property, "_mentalInfo") as Component), null, ref added);
            AddStatusItem(BuildStatPanelLabel(GetFieldValue(property, "_internalInfo") as Component), null, ref added);
            AddStatusItem(BuildStatPanelLabel(GetFieldValue(property, "_loverInfo") as Component), null, ref added);

            // These keys are compared with the ToString of each panel's _statData.StatType, so
            // they must match those values exactly as written, not the display labels from
            // StatLabel. A key with no panel on screen is skipped.
            string[] headlineOrder = new string[]
            {
                "體力",
                "內力",
                "武功拳掌",
                "武功暗器",
                "武功刀劍",
                "輕功"
            };
            AddStatsByOrder(property, headlineOrder, ref added);
            AddVisibleBattleStats(property.gameObject, ref added);

            string[] battleOrder = new string[]
            {
                "戰役預設血量",
                "武學點數",
                "全武學點數"
            };
            AddStatsByOrder(property, battleOrder, ref added);

            string[] personalityOrder = new string[]
            {
                "魅力",
                "學問",
                "嘴力",
                "性情",
                "處世",
                "道德",
                "修養",
                "抗毒",
                "抗麻",
                "儒學",
                "道學",
                "佛學"
            };
            AddStatsByOrder(property, personalityOrder, ref added);

            AddStatInfoTexts(property, ref added);
            return added;
        }

        /// <summary>
        /// One line per visible skill toggle, built from the first non-empty entries of the
        /// PlayerSkillTextPanel's _nameText and _levelText arrays. Each line keeps its toggle, so
        /// Enter can select the skill. If nothing was added, the "没有技能" placeholder is added so the
        /// list is not left empty.
        /// </summary>
        private bool AddPropertySkillItems(Component property)
        {
            bool added = false;
            object listValue = GetFieldValue(property, "_skillToggleList");
            IList skills = listValue as IList;
            if (skills != null)
            {
                for (int i = 0; i < skills.Count; i++)
                {
                    UnityEngine.UI.Toggle toggle = skills[i] as UnityEngine.UI.Toggle;
                    if (toggle == null || toggle.gameObject == null || !IsVisible(toggle.gameObject))
                    {
                        continue;
                    }

                    Component detail = toggle.GetComponent("Mortal.Core.PlayerSkillTextPanel");
                    AddStatusItem(BuildFirstTextArray(detail, "_nameText", "_levelText"), toggle, ref added);
                }
            }
            if (!added)
            {
                AddStatusItem("没有技能", null, ref added);
            }
            LogStatus("RefreshRightItems source=propertySkill root=" + SafeName(property != null ? property.gameObject : null)
                + " count=" + _rightItems.Count);
            return added;
        }

        /// <summary>
        /// Builds a single info line for one character. The selected toggle's index (-1 when none)
        /// goes through StatusSocialCursor.Move with a zero step and the active flags to choose
        /// which character to describe. A negative result passes null data, so BuildSocialInfo uses
        /// visible texts only.
        /// </summary>
        private bool AddSocialItems(GameObject contentRoot)
        {
            Component social = GetComponentByType(contentRoot, "Mortal.Core.SocialStatPanel");
            if (social == null)
            {
                LogStatus("RefreshRightItems source=social failed=no-panel root=" + SafeName(contentRoot));
                return false;
            }

            List<SocialCharacterEntry> characters = GetSocialCharacters(social);
            bool[] active = BuildSocialActiveFlags(characters);
            int current = StatusSocialCursor.Move(
                FindSelectedSocialIndex(characters),
                0,
                active);

            bool added = false;
            string info = BuildSocialInfo(social, current >= 0 ? characters[current].Data : null);
            AddStatusItem(info, null, ref added);

            // The placeholder is added only when the info line was empty and no character is
            // active. An empty line with active characters leaves the list empty, so the caller
            // falls through to the generic scan.
            if (!added && CountActiveSocialCharacters(characters) == 0)
            {
                AddStatusItem("没有已解锁人物", null, ref added);
            }

            LogStatus("RefreshRightItems source=social root=" + SafeName(contentRoot)
                + " panel=" + SafeName(social.gameObject)
                + " totalCharacters=" + characters.Count
                + " activeCharacters=" + CountActiveSocialCharacters(characters)
                + " selected=" + current
                + " items=" + _rightItems.Count
                + " info=" + Preview(info)
                + " candidates=" + DescribeSocialCandidates(characters));
            return added;
        }

        /// <summary>
        /// Walks the property panel's active descendants, including the panel itself, and pairs
        /// _titleText with _valueText for each StatInfoText found.
        /// </summary>
        private void AddStatInfoTexts(Component property, ref bool added)
        {
            if (property == null)
            {
                return;
            }

            Component[] components = property.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.StatInfoText")
                {
                    continue;
                }

                string text = BuildTitleValue(components[i], "_titleText", "_valueText");
                AddStatusItem(text, null, ref added);
            }
        }

        /// <summary>
        /// The label list has both spellings of each stat. Each match is normalized before pairing,
        /// so two spellings on screen give the same text, and AddStatusItem keeps one line. Texts
        /// from AddTextItems are already cleaned, so exact comparison works.
        /// </summary>
        private void AddVisibleBattleStats(GameObject root, ref bool added)
        {
            List<TextItem> textItems = new List<TextItem>();
            AddTextItems(root, textItems);
            textItems.Sort(CompareTextItem);
            string[] labels = new string[]
            {
                "攻击",
                "攻擊",
                "防御",
                "防禦",
                "绝招",
                "絕招",
                "爆发",
                "爆發",
                "暗器威力",
                "暗器爆发",
                "暗器爆發"
            };

            for (int i = 0; i < textItems.Count; i++)
            {
                string text = AccessibleText.Clean(textItems[i].Text);
                if (!IsBattleStatLabel(text, labels))
                {
                    continue;
                }
                string value = FindNearestVisibleValue(textItems, i);
                if (value.Length > 0)
                {
                    AddStatusItem(StatusAnnouncementText.Pair(NormalizeBattleStatLabel(text), value), null, ref added);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match only. Surrounding punctuation such as a trailing colon makes
        /// a text miss.
        /// </summary>
        private static bool IsBattleStatLabel(string text, string[] labels)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                if (text == labels[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the traditional spellings in the label list to the simplified ones. Texts already
        /// simplified, and "暗器威力", pass through unchanged.
        /// </summary>
        private static string NormalizeBattleStatLabel(string label)
        {
            if (label == "攻擊")
            {
                return "攻击";
            }
            if (label == "防禦")
            {
                return "防御";
            }
            if (label == "絕招")
            {
                return "绝招";
            }
            if (label == "爆發")
            {
                return "爆发";
            }
            if (label == "暗器爆發")
            {
                return "暗器爆发";
            }
            return label;
        }

        /// <summary>
        /// Only texts that parse as integers once commas are removed count as values. The value
        /// must lie within 60 units vertically and between 80 units left and 120 units right of the
        /// label, and the score is |dx| + 2·|dy|. With the label at (100,200), a number at
        /// (180,200) scores 80 and one at (100,170) scores 60, so the second wins. Ties keep the
        /// earlier item. Units are world space from GetCenter, so the limits depend on canvas
        /// scale.
        /// </summary>
        private static string FindNearestVisibleValue(List<TextItem> textItems, int labelIndex)
        {
            TextItem label = textItems[labelIndex];
            int bestIndex = -1;
            float bestScore = float.MaxValue;
            for (int i = 0; i < textItems.Count; i++)
            {
                if (i == labelIndex)
                {
                    continue;
                }
                string value = AccessibleText.Clean(textItems[i].Text);
                int ignored;
                if (!int.TryParse(value.Replace(",", string.Empty), out ignored))
                {
                    continue;
                }
                float dx = textItems[i].X - label.X;
                float dy = textItems[i].Y - label.Y;
                if (Math.Abs(dy) > 60f || dx < -80f || dx > 120f)
                {
                    continue;
                }
                float score = Math.Abs(dx) + Math.Abs(dy) * 2f;
                if (score < bestScore)
                {
                    bestScore = score;
                    bestIndex = i;
                }
            }
            return bestIndex >= 0 ? AccessibleText.Clean(textItems[bestIndex].Text) : string.Empty;
        }

        /// <summary>
        /// The inner panel is looked up under the whole root first, then under the section's
        /// content root. The active inner tab picks the list panel, and each visible toggle in its
        /// _list becomes a line that keeps its toggle. A missing list panel gives a null _list,
        /// which leads to the "没有物品" placeholder.
        /// </summary>
        private bool AddItemItems(GameObject contentRoot)
        {
            Component itemPanel = GetInnerTabbedPanel();
            if (itemPanel == null)
            {
                itemPanel = GetComponentByType(contentRoot, "Mortal.Core.ItemStatPanel");
            }
            if (itemPanel == null)
            {
                return false;
            }

            bool added = false;
            Component listPanel = GetCurrentItemListPanel(itemPanel);
            object listValue = GetFieldValue(listPanel, "_list");
            IList toggles = listValue as IList;
            if (toggles != null)
            {
                for (int i = 0; i < toggles.Count; i++)
                {
                    UnityEngine.UI.Toggle toggle = toggles[i] as UnityEngine.UI.Toggle;
                    if (toggle == null || toggle.gameObject == null || !IsVisible(toggle.gameObject))
                    {
                        continue;
                    }

                    Component button = toggle.GetComponent("Mortal.Core.ItemToggleButton");
                    AddStatusItem(BuildItemToggleLabel(button), toggle, ref added);
                }
            }

            if (!added)
            {
                AddStatusItem("没有物品", null, ref added);
            }
            return added;
        }

        /// <summary>
        /// Adds a name/value line for every active FacilityPanel under the content root. A tip is
        /// added as its own line unless it is empty or the not-open text in either spelling.
        /// </summary>
        private void AddFacilityItems(GameObject contentRoot, ref bool added)
        {
            Component[] components = contentRoot.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.FacilityPanel")
                {
                    continue;
                }

                string name = ReadTextObject(GetFieldValue(components[i], "_nameText"));
                string value = ReadTextObject(GetFieldValue(components[i], "_valueText"));
                string tip = ReadTextObject(GetFieldValue(components[i], "_tipText"));
                AddStatusItem(StatusAnnouncementText.Pair(name, value), null, ref added);
                if (tip.Length > 0 && tip != "未开放" && tip != "未開放")
                {
                    AddStatusItem(tip, null, ref added);
                }
            }
        }

        /// <summary>
        /// Generic reader for any section. It walks every active component, builds labels for the
        /// known panel types, and attaches the Selectable found on the same object, if any. Other
        /// types keep an empty label. These lines are added directly, without the duplicate check
        /// AddStatusItem applies. The extra lines for "门派" and "属性" do go through that check.
        /// </summary>
        private bool AddStructuredItems(GameObject contentRoot)
        {
            bool added = false;
            Component[] components = contentRoot.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type type = component != null ? component.GetType() : null;
                if (type == null)
                {
                    continue;
                }

                string typeName = type.FullName;
                string label = string.Empty;
                if (typeName == "Mortal.Core.NormalValuePanel" || typeName == "Mortal.Core.ProgressValuePanel")
                {
                    label = BuildStatPanelLabel(component);
                }
                else if (typeName == "Mortal.Core.TwoFormValuePanel")
                {
                    label = BuildStatPanelLabel(component);
                }
                else if (typeName == "Mortal.Core.LevelStatInfoPanel")
                {
                    label = BuildStatPanelLabel(component);
                }
                else if (typeName == "Mortal.Core.LoverInfoPanel")
                {
                    label = BuildStatPanelLabel(component);
                }
                else if (typeName == "Mortal.Core.ItemToggleButton")
                {
                    label = BuildItemToggleLabel(component);
                }
                else if (typeName == "Mortal.Core.PlayerSkillTextPanel")
                {
                    label = BuildFirstTextArray(component, "_nameText", "_levelText");
                }

                label = StatusAnnouncementText.Item(label);
                if (label.Length == 0 || ShouldSkipRightText(label))
                {
                    continue;
                }

                UnityEngine.UI.Selectable selectable = component.GetComponent<UnityEngine.UI.Selectable>();
                _rightItems.Add(new StatusReadItem(label, selectable));
                added = true;
            }

            if (CurrentSection == "门派")
            {
                AddHomeDescriptionItems(contentRoot, ref added);
            }
            if (CurrentSection == "属性")
            {
                AddPropertyHeaderItems(contentRoot, ref added);
            }

            return added;
        }

        /// <summary>
        /// Passing null as the title field forces the fixed "门派等级" title for the level line.
        /// </summary>
        private void AddHomeDescriptionItems(GameObject contentRoot, ref bool added)
        {
            Component home = GetComponentByType(contentRoot, "Mortal.Core.HomeStatPanel");
            if (home == null)
            {
                return;
            }

            AddStatusItem(BuildTitleValue(home, null, "_homeLevelText", "门派等级"), null, ref added);
            AddStatusItem(ReadTextObject(GetFieldValue(home, "_titleText")), null, ref added);
            AddStatusItem(ReadTextObject(GetFieldValue(home, "_descText")), null, ref added);
        }

        /// <summary>
        /// Same approach as the home level line: the title always comes from the fixed "称号"
        /// fallback.
        /// </summary>
        private void AddPropertyHeaderItems(GameObject contentRoot, ref bool added)
        {
            Component property = GetComponentByType(contentRoot, "Mortal.Core.PropertyStatPanel");
            if (property == null)
            {
                return;
            }

            AddStatusItem(BuildTitleValue(property, null, "_titleText", "称号"), null, ref added);
        }

        /// <summary>
        /// Central entry point for readable lines. The label is normalized through
        /// StatusAnnouncementText.Item, empty and skip-list texts are dropped, and an exact
        /// duplicate of an existing line is ignored. added turns true only when a line is actually
        /// inserted, so a second identical panel leaves both the list and the flag unchanged.
        /// </summary>
        private void AddStatusItem(string label, UnityEngine.UI.Selectable selectable, ref bool added)
        {
            label = StatusAnnouncementText.Item(label);
            if (label.Length == 0 || ShouldSkipRightText(label))
            {
                return;
            }

            for (int i = 0; i < _rightItems.Count; i++)
            {
                if (_rightItems[i].Text == label)
                {
                    return;
                }
            }

            _rightItems.Add(new StatusReadItem(label, selectable));
            added = true;
        }

        /// <summary>
        /// Texts must already be in position order. A label-like text followed by a value-like one
        /// is merged and both are consumed, hence the extra i++. The result is split into lines by
        /// ReadOnlyTextItems.AddLines. Lines are not deduplicated here and carry no Selectable, so
        /// Enter does nothing on them.
        /// </summary>
        private void AddGroupedTextItems(List<TextItem> textItems)
        {
            for (int i = 0; i < textItems.Count; i++)
            {
                string text = textItems[i].Text;
                if (ShouldSkipRightText(text))
                {
                    continue;
                }

                string label = text;
                if (LooksLikeLabel(text) && i + 1 < textItems.Count && LooksLikeValue(textItems[i + 1].Text))
                {
                    label = AnnouncementText.JoinDistinct(text, textItems[i + 1].Text);
                    i++;
                }

                List<string> lines = new List<string>();
                ReadOnlyTextItems.AddLines(lines, label);
                for (int line = 0; line < lines.Count; line++)
                {
                    string normalized = StatusAnnouncementText.Item(lines[line]);
                    if (normalized.Length == 0 || ShouldSkipRightText(normalized))
                    {
                        continue;
                    }
                    _rightItems.Add(new StatusReadItem(normalized, null));
                }
            }
        }

        /// <summary>
        /// Legacy Text components are gathered first, then TextMeshPro ones. Only visible,
        /// non-empty texts are kept, each with the world-space center of its RectTransform. Callers
        /// sort the list, so gathering order does not matter.
        /// </summary>
        private void AddTextItems(GameObject root, List<TextItem> output)
        {
            UnityEngine.UI.Text[] texts = root.GetComponentsInChildren<UnityEngine.UI.Text>(false);
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i] == null || texts[i].gameObject == null || !IsVisible(texts[i].gameObject))
                {
                    continue;
                }
                string value = AccessibleText.Clean(texts[i].text);
                if (value.Length == 0)
                {
                    continue;
                }
                Vector2 center = GetCenter(texts[i].transform as RectTransform);
                output.Add(new TextItem(center.x, center.y, value));
            }

            TMPro.TMP_Text[] tmpTexts = root.GetComponentsInChildren<TMPro.TMP_Text>(false);
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                if (tmpTexts[i] == null || tmpTexts[i].gameObject == null || !IsVisible(tmpTexts[i].gameObject))
                {
                    continue;
                }
                string value = AccessibleText.Clean(tmpTexts[i].text);
                if (value.Length == 0)
                {
                    continue;
                }
                Vector2 center = GetCenter(tmpTexts[i].transform as RectTransform);
                output.Add(new TextItem(center.x, center.y, value));
            }
        }

        /// <summary>
        /// The panel's _panels array is indexed by the current top toggle, like SectionOrder. Null
        /// comes back when the array is missing, the index is out of range or the panel is hidden,
        /// and callers then use the whole root.
        /// </summary>
        private GameObject FindActivePanelRoot()
        {
            object panels = GetFieldValue(_panel, "_panels");
            Array values = panels as Array;
            int current = GetCurrentToggleIndex();
            if (values == null || current < 0 || current >= values.Length)
            {
                return null;
            }

            Component component = values.GetValue(current) as Component;
            if (component == null || component.gameObject == null || !IsVisible(component.gameObject))
            {
                return null;
            }
            return component.gameObject;
        }

        /// <summary>
        /// Returns the first toggle that is on. With no array, or no toggle on, it returns
        /// _sectionIndex, so those states read as "no change" to the sync step.
        /// </summary>
        private int GetCurrentToggleIndex()
        {
            UnityEngine.UI.Toggle[] toggles = GetToggles();
            if (toggles == null)
            {
                return _sectionIndex;
            }
            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i] != null && toggles[i].isOn)
                {
                    return i;
                }
            }
            return _sectionIndex;
        }

        /// <summary>
        /// Looks a section name up in SectionOrder and returns the toggle at the same position, or
        /// null when the array is missing or too short.
        /// </summary>
        private UnityEngine.UI.Toggle FindToggleBySection(string section)
        {
            UnityEngine.UI.Toggle[] toggles = GetToggles();
            int index = IndexOfSection(section);
            if (toggles == null || index < 0 || index >= toggles.Length)
            {
                return null;
            }
            return toggles[index];
        }

        /// <summary>
        /// Re-read on every call, so a replaced array is picked up at once. Its order is assumed to
        /// match SectionOrder everywhere.
        /// </summary>
        private UnityEngine.UI.Toggle[] GetToggles()
        {
            return GetFieldValue(_panel, "_toggleButtons") as UnityEngine.UI.Toggle[];
        }

        /// <summary>
        /// An index outside SectionOrder is never available. "人际" also needs the relationship data
        /// to report an active entry. After that, the toggle itself must pass
        /// IsTopSectionAvailable.
        /// </summary>
        private bool IsSectionAvailable(int index, UnityEngine.UI.Toggle toggle)
        {
            if (index < 0 || index >= SectionOrder.Length)
            {
                return false;
            }
            if (SectionOrder[index] == "人际" && !IsSocialUnlocked())
            {
                return false;
            }
            return IsTopSectionAvailable(toggle);
        }

        /// <summary>
        /// Always returns five flags, one per SectionOrder entry. A position with no matching
        /// toggle is marked unavailable.
        /// </summary>
        private bool[] GetAvailableSections()
        {
            bool[] flags = new bool[SectionOrder.Length];
            UnityEngine.UI.Toggle[] toggles = GetToggles();
            for (int i = 0; i < flags.Length; i++)
            {
                UnityEngine.UI.Toggle toggle = toggles != null && i < toggles.Length ? toggles[i] : null;
                flags[i] = IsSectionAvailable(i, toggle);
            }
            return flags;
        }

        /// <summary>
        /// Only a boolean true from HasAnyActive counts. A missing field, a missing method or a
        /// thrown exception all read as locked.
        /// </summary>
        private bool IsSocialUnlocked()
        {
            object relationshipData = GetFieldValue(_panel, "_relationshipData");
            object value = InvokeMethod(relationshipData, "HasAnyActive");
            return value is bool && (bool)value;
        }

        /// <summary>
        /// Runs every Tick. When relationships are locked, the "人际" toggle is made non-interactable
        /// and switched off, and its menu button gets SetActive(false) and then Init. The loop
        /// stops at the first "人际" entry either way. Switching the toggle off fires its
        /// onValueChanged(false) listeners if it was on.
        /// </summary>
        private void EnforceLockedSections()
        {
            UnityEngine.UI.Toggle[] toggles = GetToggles();
            if (toggles == null)
            {
                return;
            }

            for (int i = 0; i < toggles.Length && i < SectionOrder.Length; i++)
            {
                if (SectionOrder[i] != "人际")
                {
                    continue;
                }
                bool available = IsSocialUnlocked();
                object menu = toggles[i] != null ? toggles[i].GetComponent("Mortal.Core.MenuToggleButton") : null;
                if (available)
                {
                    break;
                }
                if (toggles[i] != null)
                {
                    toggles[i].interactable = false;
                    if (toggles[i].isOn)
                    {
                        toggles[i].isOn = false;
                    }
                }
                if (menu != null)
                {
                    InvokeMethod(menu, "SetActive", false);
                    InvokeMethod(menu, "Init");
                }
                break;
            }
        }

        /// <summary>
        /// The toggle must be active and interactable. Its menu button's Active property or _active
        /// field vetoes only when it is explicitly false, so a toggle without that component counts
        /// as available.
        /// </summary>
        private static bool IsTopSectionAvailable(UnityEngine.UI.Toggle toggle)
        {
            if (toggle == null || !toggle.IsActive() || !toggle.IsInteractable())
            {
                return false;
            }

            object menu = toggle.GetComponent("Mortal.Core.MenuToggleButton");
            object active = GetPropertyValue(menu, "Active");
            if (active is bool && !(bool)active)
            {
                return false;
            }

            active = GetFieldValue(menu, "_active");
            if (active is bool && !(bool)active)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns off the panel's two left/right navigation actions. It also sets every top toggle's
        /// navigation mode to None so Unity's selection cannot move between them while arrows are
        /// used here.
        /// </summary>
        private void DisableNativeNavigation()
        {
            SetInputActionEnabled("_navRight_1", false);
            SetInputActionEnabled("_navLeft_1", false);

            UnityEngine.UI.Toggle[] toggles = GetToggles();
            if (toggles == null)
            {
                return;
            }

            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i] == null)
                {
                    continue;
                }

                // Navigation is a struct, so it has to be copied, changed and assigned back;
                // changing the copy alone would have no effect.
                UnityEngine.UI.Navigation navigation = toggles[i].navigation;
                navigation.mode = UnityEngine.UI.Navigation.Mode.None;
                toggles[i].navigation = navigation;
            }
        }

        /// <summary>
        /// Keeps Unity navigation from landing on the close button while arrows drive this
        /// navigator.
        /// </summary>
        private void DisableCloseButtonFocus()
        {
            UnityEngine.UI.Button close = GetFieldValue(_panel, "_closeButton") as UnityEngine.UI.Button;
            if (close == null)
            {
                return;
            }

            UnityEngine.UI.Navigation navigation = close.navigation;
            navigation.mode = UnityEngine.UI.Navigation.Mode.None;
            close.navigation = navigation;
        }

        /// <summary>
        /// Calls the parameterless DisableAction on whatever object the panel keeps in this field.
        /// Exceptions are swallowed so a changed signature cannot break Tick.
        /// </summary>
        private void DisableSubmitAction()
        {
            object submitAction = GetFieldValue(_panel, "_homeToggleSelectedInputAction");
            if (submitAction == null)
            {
                return;
            }

            try
            {
                MethodInfo disableAction = submitAction.GetType().GetMethod("DisableAction", Type.EmptyTypes);
                if (disableAction != null)
                {
                    disableAction.Invoke(submitAction, null);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disables the submit, click and toggle-selected actions in the panel's input asset, so
        /// Enter/Space reach only this navigator's handling.
        /// </summary>
        private void DisableBlockingActions()
        {
            InputActionAsset asset = GetFieldValue(_panel, "_inputActionAsset") as InputActionAsset;
            if (asset == null)
            {
                return;
            }

            DisableAction(asset, "UI/Submit");
            DisableAction(asset, "UI/Click");
            DisableAction(asset, "Player/ToggleSelected");
        }

        /// <summary>
        /// FindAction is called with throwIfNotFound false, so a missing path gives null. Each
        /// action is recorded once with the enabled state it had when first seen. Later calls find
        /// it already tracked and return early, so repeated Ticks never overwrite that original
        /// state with "disabled".
        /// </summary>
        private void DisableAction(InputActionAsset asset, string path)
        {
            InputAction action = null;
            try
            {
                action = asset.FindAction(path, false);
            }
            catch
            {
            }
            if (action == null || IsActionTracked(action))
            {
                return;
            }

            bool wasEnabled = action.enabled;
            _blockedActions.Add(new ActionState(action, wasEnabled));
            if (wasEnabled)
            {
                action.Disable();
            }
        }

        private bool IsActionTracked(InputAction action)
        {
            for (int i = 0; i < _blockedActions.Count; i++)
            {
                if (object.ReferenceEquals(_blockedActions[i].Action, action))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Re-enables only actions that were enabled when first recorded. Clearing the list lets
        /// the next attach record fresh states.
        /// </summary>
        private void RestoreBlockingActions()
        {
            for (int i = 0; i < _blockedActions.Count; i++)
            {
                ActionState state = _blockedActions[i];
                try
                {
                    if (state.Action != null && state.WasEnabled)
                    {
                        state.Action.Enable();
                    }
                }
                catch
                {
                }
            }
            _blockedActions.Clear();
        }

        /// <summary>
        /// The list is rebuilt first, so the selected index points into current contents. With
        /// nothing selected (-1) the key does nothing. In "人际" the selected line is just read
        /// again. Elsewhere only a Toggle Selectable is acted on, so lines with a Button or no
        /// Selectable are silently ignored.
        /// </summary>
        private void ActivateCurrentItemToggle()
        {
            RefreshRightItems();
            if (_rightIndex < 0 || _rightIndex >= _rightItems.Count)
            {
                return;
            }

            if (CurrentSection == "人际")
            {
                LogStatus("ActivateCurrentItem social index=" + _rightIndex + " label=" + _rightItems[_rightIndex].Text);
                AnnounceRight();
                return;
            }

            UnityEngine.UI.Selectable selectable = _rightItems[_rightIndex].Selectable;
            UnityEngine.UI.Toggle toggle = selectable as UnityEngine.UI.Toggle;
            if (toggle == null || !toggle.IsActive() || !toggle.IsInteractable())
            {
                return;
            }

            InvokePointerClick(toggle.gameObject);
            toggle.isOn = true;
            toggle.onValueChanged.Invoke(true);
            LogStatus("ActivateCurrentItem section=" + CurrentSection + " index=" + _rightIndex + " label=" + _rightItems[_rightIndex].Text);
            // After selecting, a skill or an inventory item announces its detail text instead of
            // the list line.
            if (CurrentSection == "属性" && IsPropertySkillTabActive())
            {
                AnnounceSkillDetail();
                return;
            }
            if (CurrentSection == "行囊")
            {
                AnnounceItemDetail();
                return;
            }
            AnnounceRight();
        }

        private void AnnounceItemDetail()
        {
            Component itemPanel = GetInnerTabbedPanel();
            if (itemPanel == null)
            {
                AnnounceRight();
                return;
            }

            // Detail texts are read right after the click, in the same call. They are joined by
            // AnnouncementText.JoinDistinct.
            string detail = AnnouncementText.JoinDistinct(
                ReadTextObject(GetFieldValue(itemPanel, "_itemSealText")),
                ReadTextObject(GetFieldValue(itemPanel, "_itemNameText")),
                ReadTextObject(GetFieldValue(itemPanel, "_descText")));
            // An empty detail, or one identical to the line just heard, is replaced by the line
            // plus a "selected" suffix so the press still gets audible feedback.
            if (detail.Length == 0 || detail == _rightItems[_rightIndex].Text)
            {
                AccessibilityRuntime.AnnounceReadOnly(
                    "status-item-pending:" + DateTime.UtcNow.Ticks,
                    StatusAnnouncementText.Item(_rightItems[_rightIndex].Text + "，已选择"));
                return;
            }

            AccessibilityRuntime.AnnounceReadOnly(
                "status-item-detail:" + DateTime.UtcNow.Ticks,
                StatusAnnouncementText.Item(detail));
        }

        /// <summary>
        /// If the property panel is missing, the field reads give an empty description rather than
        /// null, and StatusSkillText.Detail gets just the line text and an empty string.
        /// </summary>
        private void AnnounceSkillDetail()
        {
            Component property = GetComponentByType(_root, "Mortal.Core.PropertyStatPanel");
            string description = ReadTextObject(GetFieldValue(property, "_skillDescText"));
            string detail = StatusSkillText.Detail(_rightItems[_rightIndex].Text, description);
            LogStatus("AnnounceSkillDetail index=" + _rightIndex + " label=" + _rightItems[_rightIndex].Text
                + " descLength=" + description.Length
                + " text=" + Preview(detail));
            AccessibilityRuntime.AnnounceReadOnly(
                "status-skill-detail:" + DateTime.UtcNow.Ticks,
                StatusAnnouncementText.Item(detail));
        }

        /// <summary>
        /// Inner tab 1 of the property panel is the skill tab, matching the label mapping in
        /// AnnounceInnerTab.
        /// </summary>
        private bool IsPropertySkillTabActive()
        {
            Component property = GetComponentByType(_root, "Mortal.Core.PropertyStatPanel");
            return property != null && IsInnerTabActive(property, 1);
        }

        /// <summary>
        /// current is first snapped with a zero step, so a missing or inactive selection is
        /// resolved before moving; next then takes the real step. A next outside the list announces
        /// that no character is unlocked. Only a real change activates the character and rebuilds
        /// the info line. The character at next is announced either way, so at an edge the same
        /// name is repeated.
        /// </summary>
        private void MoveSocialCharacter(int direction)
        {
            GameObject contentRoot = FindActivePanelRoot() ?? _root;
            Component social = GetComponentByType(contentRoot, "Mortal.Core.SocialStatPanel");
            if (social == null)
            {
                LogStatus("MoveSocialCharacter failed=no-panel direction=" + direction
                    + " root=" + SafeName(contentRoot));
                AnnounceSection();
                return;
            }

            List<SocialCharacterEntry> characters = GetSocialCharacters(social);
            bool[] active = BuildSocialActiveFlags(characters);
            int current = StatusSocialCursor.Move(
                FindSelectedSocialIndex(characters),
                0,
                active);
            int next = StatusSocialCursor.Move(current, direction, active);
            LogStatus("MoveSocialCharacter direction=" + direction + " current=" + current + " next=" + next
                + " total=" + characters.Count + " active=" + CountActiveSocialCharacters(characters)
                + " candidates=" + DescribeSocialCandidates(characters));
            if (next < 0 || next >= characters.Count)
            {
                AccessibilityRuntime.AnnounceReadOnly(
                    "status-social-empty:" + DateTime.UtcNow.Ticks,
                    StatusAnnouncementText.Item("没有已解锁人物"));
                return;
            }

            if (next != current)
            {
                ActivateSocialCharacter(characters[next]);
                _rightItems.Clear();
                // Starting at 0 rather than -1 means Enter right after a character change reads
                // the new info line at once.
                _rightIndex = 0;
                RefreshRightItems();
            }
            AnnounceSocialCharacter(characters[next]);
        }

        /// <summary>
        /// StatusSocialText.CharacterName combines title and name. An empty result falls back to
        /// the "未知人物" text.
        /// </summary>
        private void AnnounceSocialCharacter(SocialCharacterEntry entry)
        {
            string label = StatusSocialText.CharacterName(entry.Title, entry.Name);
            if (label.Length == 0)
            {
                label = "未知人物";
            }
            LogStatus("AnnounceSocialCharacter label=" + Preview(label) + " active=" + entry.Active
                + " object=" + SafeName(entry.GameObject));
            AccessibilityRuntime.AnnounceReadOnly(
                "status-social-character:" + DateTime.UtcNow.Ticks,
                StatusAnnouncementText.Item(label));
        }

        /// <summary>
        /// ToggleActive on the character button runs first. The click/isOn/onValueChanged sequence
        /// follows only when the toggle is not already on, so an already-selected character is not
        /// toggled off by the click.
        /// </summary>
        private void ActivateSocialCharacter(SocialCharacterEntry entry)
        {
            if (entry.Component != null)
            {
                InvokeMethod(entry.Component, "ToggleActive");
            }
            if (entry.Toggle != null && !entry.Toggle.isOn)
            {
                InvokePointerClick(entry.Toggle.gameObject);
                entry.Toggle.isOn = true;
                entry.Toggle.onValueChanged.Invoke(true);
            }
            LogStatus("ActivateSocialCharacter object=" + SafeName(entry.GameObject)
                + " title=" + Preview(entry.Title) + " name=" + Preview(entry.Name) + " active=" + entry.Active);
        }

        /// <summary>
        /// Visible panel texts are preferred. Missing title or name are looked up by localization
        /// keys built from the relationship key. When data exists, the affinity text is always
        /// rebuilt from the raw value, using the visible level text or a level derived from the
        /// data. A missing intro uses the first intro key. source only records which paths ran, for
        /// the log.
        /// </summary>
        private string BuildSocialInfo(Component social, object data)
        {
            string title = ReadTextObject(GetFieldValue(social, "_titleText"));
            string name = ReadTextObject(GetFieldValue(social, "_nameText"));
            string intro = ReadTextObject(GetFieldValue(social, "_introText"));
            string level = ReadTextObject(GetFieldValue(social, "_levelText"));
            string rawAffinity = string.Empty;
            string source = "visibleText";
            if (title.Length == 0 || name.Length == 0)
            {
                if (data != null)
                {
                    string key = ResolveRelationshipKey(data);
                    if (title.Length == 0)
                    {
                        title = ResolveLocalizedText("CharacterTitle/" + key);
                    }
                    if (name.Length == 0)
                    {
                        name = ResolveLocalizedText("Character/" + key);
                    }
                    source = "relationshipData";
                }
            }
            if (data != null)
            {
                rawAffinity = ReadRelationshipValue(data);
                level = StatusSocialText.Affinity(
                    level.Length > 0 ? level : ReadRelationshipLevel(data),
                    rawAffinity);
                source += "+affinityData";
            }
            if (intro.Length == 0 && data != null)
            {
                string key = ResolveRelationshipKey(data);
                intro = ResolveLocalizedText("CharacterIntro1/" + key);
                source += "+intro";
            }

            string result = StatusSocialText.Info("列传", GetCurrentSocialInfoIndex(social), title, name, level, intro);
            LogStatus("BuildSocialInfo source=" + source
                + " title=" + Preview(title) + " name=" + Preview(name) + " affinity=" + Preview(level)
                + " rawAffinity=" + Preview(rawAffinity)
                + " introLength=" + intro.Length + " result=" + Preview(result));
            return result;
        }

        /// <summary>
        /// Returns a 1-based position: the second info toggle being on gives 2. Without an on
        /// toggle, a positive _currentInfoIndex is returned as stored, and anything else gives 1.
        /// </summary>
        private static int GetCurrentSocialInfoIndex(Component social)
        {
            UnityEngine.UI.Toggle[] toggles = GetFieldValue(social, "_infoButtons") as UnityEngine.UI.Toggle[];
            if (toggles != null)
            {
                for (int i = 0; i < toggles.Length; i++)
                {
                    if (toggles[i] != null && toggles[i].isOn)
                    {
                        return i + 1;
                    }
                }
            }

            object value = GetFieldValue(social, "_currentInfoIndex");
            if (value is int && (int)value > 0)
            {
                return (int)value;
            }
            return 1;
        }

        /// <summary>
        /// Collects every active SocialCharacterButton under the panel. Data is read from the Data
        /// property or else the _data field. The list is sorted by screen position, and both cursor
        /// classes and FindSelectedSocialIndex index into this sorted order.
        /// </summary>
        private static List<SocialCharacterEntry> GetSocialCharacters(Component social)
        {
            List<SocialCharacterEntry> characters = new List<SocialCharacterEntry>();
            if (social == null || social.gameObject == null)
            {
                return characters;
            }

            Component[] components = social.gameObject.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.SocialCharacterButton")
                {
                    continue;
                }

                object data = GetPropertyValue(components[i], "Data");
                if (data == null)
                {
                    data = GetFieldValue(components[i], "_data");
                }

                UnityEngine.UI.Toggle toggle = GetFieldValue(components[i], "_toggleButton") as UnityEngine.UI.Toggle;
                bool active = IsSocialCharacterActive(components[i], data);
                string title = ResolveRelationshipTitle(data);
                string name = ResolveRelationshipName(data);
                Vector2 center = GetCenter(components[i].transform as RectTransform);
                characters.Add(new SocialCharacterEntry(components[i], toggle, data, active, title, name, center.x, center.y));
            }

            characters.Sort(CompareSocialCharacterEntry);
            return characters;
        }

        private static int CompareSocialCharacterEntry(SocialCharacterEntry left, SocialCharacterEntry right)
        {
            return MenuOrdering.CompareByPosition(left.X, left.Y, left.Name, right.X, right.Y, right.Name);
        }

        /// <summary>
        /// The button's own boolean Active wins. Otherwise the data's Active is used, and anything
        /// that is not a boolean true counts as inactive.
        /// </summary>
        private static bool IsSocialCharacterActive(Component component, object data)
        {
            object active = GetPropertyValue(component, "Active");
            if (active is bool)
            {
                return (bool)active;
            }

            active = GetPropertyValue(data, "Active");
            return active is bool && (bool)active;
        }

        /// <summary>
        /// One flag per entry, in the same sorted order, for the cursor calls. A null list gives an
        /// empty array.
        /// </summary>
        private static bool[] BuildSocialActiveFlags(List<SocialCharacterEntry> entries)
        {
            bool[] flags = new bool[entries != null ? entries.Count : 0];
            for (int i = 0; i < flags.Length; i++)
            {
                flags[i] = entries[i].Active;
            }
            return flags;
        }

        private static int CountActiveSocialCharacters(List<SocialCharacterEntry> entries)
        {
            int count = 0;
            if (entries == null)
            {
                return count;
            }
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].Active)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Index of the first entry whose toggle is on, or -1 when none is on or the list is null.
        /// </summary>
        private static int FindSelectedSocialIndex(List<SocialCharacterEntry> entries)
        {
            if (entries == null)
            {
                return -1;
            }
            for (int i = 0; i < entries.Count; i++)
            {
                UnityEngine.UI.Toggle toggle = entries[i].Toggle;
                if (toggle != null && toggle.isOn)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Used for diagnostics only; each entry shows index, object name, name preview, active
        /// flag and toggle state.
        /// </summary>
        private static string DescribeSocialCandidates(List<SocialCharacterEntry> entries)
        {
            if (entries == null || entries.Count == 0)
            {
                return "<none>";
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < entries.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(" | ");
                }
                builder.Append(i);
                builder.Append(":");
                builder.Append(SafeName(entries[i].GameObject));
                builder.Append(":");
                builder.Append(Preview(entries[i].Name));
                builder.Append(":active=");
                builder.Append(entries[i].Active);
                builder.Append(":on=");
                builder.Append(entries[i].Toggle != null && entries[i].Toggle.isOn);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Localized title for the relationship key. Without one it falls back to the raw Type
        /// text, which ResolveRelationshipName also uses, so title and name can end up identical.
        /// </summary>
        private static string ResolveRelationshipTitle(object data)
        {
            string key = ResolveRelationshipKey(data);
            string title = key.Length > 0 ? ResolveLocalizedText("CharacterTitle/" + key) : string.Empty;
            if (title.Length > 0)
            {
                return title;
            }

            object type = GetPropertyValue(data, "Type");
            return type != null ? AccessibleText.Clean(type.ToString()) : string.Empty;
        }

        private static string ResolveRelationshipName(object data)
        {
            string key = ResolveRelationshipKey(data);
            string name = key.Length > 0 ? ResolveLocalizedText("Character/" + key) : string.Empty;
            if (name.Length > 0)
            {
                return name;
            }

            object type = GetPropertyValue(data, "Type");
            return type != null ? AccessibleText.Clean(type.ToString()) : string.Empty;
        }

        /// <summary>
        /// Prefers a Level property. Otherwise an int Value is divided by 10 with integer division:
        /// 57 gives "5", and -5 gives "0" because C# truncates toward zero. A non-int Value is used
        /// as text.
        /// </summary>
        private static string ReadRelationshipLevel(object data)
        {
            object level = GetPropertyValue(data, "Level");
            if (level != null)
            {
                return AccessibleText.Clean(level.ToString());
            }
            object value = GetPropertyValue(data, "Value");
            return value is int ? (((int)value) / 10).ToString() : (value != null ? AccessibleText.Clean(value.ToString()) : string.Empty);
        }

        private static string ReadRelationshipValue(object data)
        {
            object value = GetPropertyValue(data, "Value");
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        /// <summary>
        /// A string-value attribute on the enum member is preferred as the localization key.
        /// Otherwise the cleaned ToString of Type is used.
        /// </summary>
        private static string ResolveRelationshipKey(object data)
        {
            object type = GetPropertyValue(data, "Type");
            string key = ResolveEnumStringValue(type);
            if (key.Length > 0)
            {
                return key;
            }
            return type != null ? AccessibleText.Clean(type.ToString()) : string.Empty;
        }

        /// <summary>
        /// Resolves the key through the static localization manager instance's
        /// LocaleResolver.GetString. A result equal to the key is treated as missing and becomes
        /// empty, so callers can test Length and fall back.
        /// </summary>
        private static string ResolveLocalizedText(string key)
        {
            key = AccessibleText.Clean(key);
            if (key.Length == 0)
            {
                return string.Empty;
            }
            Type managerType = FindType("Mortal.Core.LocalizationManager");
            object manager = GetPropertyValue(managerType, "Instance");
            object resolver = GetPropertyValue(manager, "LocaleResolver");
            object value = InvokeMethod(resolver, "GetString", key);
            string text = AccessibleText.Clean(value as string);
            return text != key ? text : string.Empty;
        }

        /// <summary>
        /// Only a named enum member can carry an attribute, so a value with no name returns empty.
        /// The attribute is found by a type name containing "StringValue", ignoring case. Its text
        /// is read from Value, then StringValue, then _value, and the first non-empty one wins.
        /// </summary>
        private static string ResolveEnumStringValue(object enumValue)
        {
            if (enumValue == null)
            {
                return string.Empty;
            }
            Type enumType = enumValue.GetType();
            string name = Enum.GetName(enumType, enumValue);
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            FieldInfo field = enumType.GetField(name);
            if (field == null)
            {
                return string.Empty;
            }
            object[] attributes = field.GetCustomAttributes(false);
            for (int i = 0; i < attributes.Length; i++)
            {
                Type type = attributes[i] != null ? attributes[i].GetType() : null;
                if (type == null || type.Name.IndexOf("StringValue", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                string value = ReadStringMember(attributes[i], "Value");
                if (value.Length == 0)
                {
                    value = ReadStringMember(attributes[i], "StringValue");
                }
                if (value.Length == 0)
                {
                    value = ReadStringMember(attributes[i], "_value");
                }
                if (value.Length > 0)
                {
                    return value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Property first, then field. A non-string or missing member gives an empty string, never
        /// null.
        /// </summary>
        private static string ReadStringMember(object instance, string memberName)
        {
            object value = GetPropertyValue(instance, memberName);
            if (value == null)
            {
                value = GetFieldValue(instance, memberName);
            }
            return value as string ?? string.Empty;
        }

        /// <summary>
        /// Clears the EventSystem selection only when it lies inside the panel. Without a selected
        /// object there, Unity's submit and navigation have no target. A selection elsewhere is
        /// left alone.
        /// </summary>
        private void ClearUnitySelectionInsideStatus()
        {
            if (_root == null || EventSystem.current == null)
            {
                return;
            }
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected != null && IsChildOf(selected.transform, _root.transform))
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Invokes the parameterless Enable or Disable on the object in the named panel field. A
        /// missing field or method does nothing, and exceptions are swallowed.
        /// </summary>
        private void SetInputActionEnabled(string fieldName, bool enabled)
        {
            object action = GetFieldValue(_panel, fieldName);
            if (action == null)
            {
                return;
            }
            try
            {
                MethodInfo method = action.GetType().GetMethod(enabled ? "Enable" : "Disable", Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(action, null);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Input actions are restored before the references are dropped. _lastDiagnosticTicks is
        /// kept, so throttling carries over to the next attach.
        /// </summary>
        private void Reset()
        {
            RestoreBlockingActions();
            _panel = null;
            _root = null;
            _rightItems.Clear();
            _rightIndex = -1;
            _lastRootId = 0;
            _lastActiveSection = string.Empty;
            _sectionIndex = 0;
        }

        /// <summary>
        /// Keeps close-button glyphs and the top section names out of the readable list, so tab
        /// labels scraped from the screen never become lines.
        /// </summary>
        private static bool ShouldSkipRightText(string text)
        {
            if (text == "X" || text == "×" || text == "关闭")
            {
                return true;
            }
            for (int i = 0; i < SectionOrder.Length; i++)
            {
                if (text == SectionOrder[i])
                {
                    return true;
                }
            }
            return false;
        }

        private static string BuildTitleValue(Component component, string titleField, string valueField)
        {
            return BuildTitleValue(component, titleField, valueField, string.Empty);
        }

        /// <summary>
        /// A null title field skips the lookup and uses the fallback title. The value is always
        /// read from valueField.
        /// </summary>
        private static string BuildTitleValue(Component component, string titleField, string valueField, string fallbackTitle)
        {
            string title = titleField != null ? ReadTextObject(GetFieldValue(component, titleField)) : string.Empty;
            if (title.Length == 0)
            {
                title = AccessibleText.Clean(fallbackTitle);
            }
            string value = ReadTextObject(GetFieldValue(component, valueField));
            return StatusAnnouncementText.Pair(title, value);
        }

        /// <summary>
        /// The value field depends on the panel type. The title is tried from _titleText, then the
        /// mapped stat type, then "心系" for lover panels, then the start of the tip for level
        /// panels. Two-form and level panels also pass the stat's final and max values to
        /// StatusAnnouncementText.LevelValue, and each such build is logged.
        /// </summary>
        private static string BuildStatPanelLabel(Component component)
        {
            if (component == null)
            {
                return string.Empty;
            }

            string typeName = component.GetType().FullName;
            string valueField = "_valueText";
            if (typeName == "Mortal.Core.TwoFormValuePanel")
            {
                valueField = "_levelText";
            }
            else if (typeName == "Mortal.Core.LoverInfoPanel")
            {
                valueField = "_text";
            }

            string title = ReadTextObject(GetFieldValue(component, "_titleText"));
            if (title.Length == 0)
            {
                title = StatLabel(GetStatTypeName(component));
            }
            if (title.Length == 0 && typeName == "Mortal.Core.LoverInfoPanel")
            {
                title = "心系";
            }
            if (title.Length == 0 && typeName == "Mortal.Core.LevelStatInfoPanel")
            {
                title = ExtractTitleFromTip(ReadTextObject(GetFieldValue(component, "_tipText")));
            }
            string value = ReadTextObject(GetFieldValue(component, valueField));
            if (typeName == "Mortal.Core.TwoFormValuePanel"
                || typeName == "Mortal.Core.LevelStatInfoPanel")
            {
                string finalValue = ReadStatFinalValue(component);
                string maxValue = ReadStatMaxValue(component);
                string label = StatusAnnouncementText.LevelValue(title, value, finalValue, maxValue);
                LogStatus("BuildStatPanelLabel level panel=" + SafeName(component != null ? component.gameObject : null)
                    + " type=" + typeName + " title=" + Preview(title)
                    + " level=" + Preview(value) + " raw=" + Preview(finalValue) + " max=" + Preview(maxValue)
                    + " text=" + Preview(label));
                return label;
            }
            return StatusAnnouncementText.Pair(title, value);
        }

        /// <summary>
        /// Pairs the title taken from the start of the tip text with _valueText.
        /// </summary>
        private static string BuildLevelStatLabel(Component component)
        {
            string value = ReadTextObject(GetFieldValue(component, "_valueText"));
            string tip = ReadTextObject(GetFieldValue(component, "_tipText"));
            string title = ExtractTitleFromTip(tip);
            return StatusAnnouncementText.Pair(title, value);
        }

        /// <summary>
        /// Reads whichever of the normal or enabled text pair is filled, first for the item name
        /// and then for the count.
        /// </summary>
        private static string BuildItemToggleLabel(Component component)
        {
            string name = ReadTextObject(GetFieldValue(component, "_normalText"));
            if (name.Length == 0)
            {
                name = ReadTextObject(GetFieldValue(component, "_enableText"));
            }
            string count = ReadTextObject(GetFieldValue(component, "_normalCountText"));
            if (count.Length == 0)
            {
                count = ReadTextObject(GetFieldValue(component, "_enableCountText"));
            }
            return StatusAnnouncementText.Pair(name, count);
        }

        private static string BuildFirstTextArray(Component component, string nameField, string valueField)
        {
            string name = ReadFirstTextInArray(GetFieldValue(component, nameField));
            string value = ReadFirstTextInArray(GetFieldValue(component, valueField));
            return StatusAnnouncementText.Pair(name, value);
        }

        /// <summary>
        /// A non-array value gives empty. Otherwise it returns the first element that reads as
        /// non-empty text.
        /// </summary>
        private static string ReadFirstTextInArray(object value)
        {
            Array values = value as Array;
            if (values == null)
            {
                return string.Empty;
            }

            for (int i = 0; i < values.Length; i++)
            {
                string text = ReadTextObject(values.GetValue(i));
                if (text.Length > 0)
                {
                    return text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Handles legacy Text and TextMeshPro. Every other value, null included, gives an empty
        /// string, so callers can test Length without a null check.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            UnityEngine.UI.Text text = value as UnityEngine.UI.Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }
            TMPro.TMP_Text tmpText = value as TMPro.TMP_Text;
            if (tmpText != null)
            {
                return AccessibleText.Clean(tmpText.text);
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds the stats in the given order; a stat with no panel on screen is skipped silently.
        /// </summary>
        private void AddStatsByOrder(Component root, string[] statTypes, ref bool added)
        {
            for (int i = 0; i < statTypes.Length; i++)
            {
                AddStatByType(root, statTypes[i], ref added);
            }
        }

        private void AddStatByType(Component root, string statType, ref bool added)
        {
            Component panel = FindStatPanel(root, statType);
            if (panel == null)
            {
                return;
            }
            AddStatusItem(BuildStatPanelLabel(panel), null, ref added);
        }

        /// <summary>
        /// The panel is looked up under both spellings of the stat key. Without a panel, the stat
        /// manager's final value is tried under both spellings, then a visible label/value pair.
        /// With a panel, the value comes from _valueText, then _statData's FinalValue, then the
        /// manager. The generic panel label is used only when all of these are empty.
        /// </summary>
        private void AddDestinyItem(Component property, ref bool added)
        {
            Component panel = FindStatPanel(property, "命運");
            if (panel == null)
            {
                panel = FindStatPanel(property, "命运");
            }
            if (panel == null)
            {
                string rawFate = ReadPlayerStatFinalValue("命運");
                if (rawFate.Length == 0)
                {
                    rawFate = ReadPlayerStatFinalValue("命运");
                }
                if (rawFate.Length > 0)
                {
                    AddStatusItem(StatusAnnouncementText.Destiny(rawFate), null, ref added);
                    return;
                }

                AddStatusItem(
                    FindVisibleDestinyPair(property != null ? property.gameObject : null),
                    null,
                    ref added);
                return;
            }

            string value = ReadTextObject(GetFieldValue(panel, "_valueText"));
            if (value.Length == 0)
            {
                value = ReadStatFinalValue(panel);
            }
            if (value.Length == 0)
            {
                value = ReadPlayerStatFinalValue("命運");
            }
            if (value.Length == 0)
            {
                AddStatusItem(BuildStatPanelLabel(panel), null, ref added);
                return;
            }
            AddStatusItem(StatusAnnouncementText.Destiny(value), null, ref added);
        }

        /// <summary>
        /// Reads FinalValue from the panel's _statData; a missing field or property gives empty.
        /// </summary>
        private static string ReadStatFinalValue(Component panel)
        {
            object statData = GetFieldValue(panel, "_statData");
            object finalValue = GetPropertyValue(statData, "FinalValue");
            return finalValue != null ? AccessibleText.Clean(finalValue.ToString()) : string.Empty;
        }

        /// <summary>
        /// Same path as the final value, reading Max instead.
        /// </summary>
        private static string ReadStatMaxValue(Component panel)
        {
            object statData = GetFieldValue(panel, "_statData");
            object maxValue = GetPropertyValue(statData, "Max");
            return maxValue != null ? AccessibleText.Clean(maxValue.ToString()) : string.Empty;
        }

        /// <summary>
        /// Reaches the stat manager singleton's Stats.Get through reflection. Get must take exactly
        /// one enum parameter, and the stat is found by parsing enumName as a member of that enum.
        /// An unknown name or a failing call gives empty. FinalValue is preferred and Value is the
        /// fallback.
        /// </summary>
        private static string ReadPlayerStatFinalValue(string enumName)
        {
            Type managerType = FindType("Mortal.Core.PlayerStatManagerData");
            object manager = GetPropertyValue(managerType, "Instance");
            object stats = GetPropertyValue(manager, "Stats");
            if (stats == null)
            {
                return string.Empty;
            }

            MethodInfo get = stats.GetType().GetMethod(
                "Get",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (get == null)
            {
                return string.Empty;
            }

            ParameterInfo[] parameters = get.GetParameters();
            if (parameters.Length != 1 || !parameters[0].ParameterType.IsEnum)
            {
                return string.Empty;
            }

            object enumValue;
            try
            {
                enumValue = Enum.Parse(parameters[0].ParameterType, enumName);
            }
            catch
            {
                return string.Empty;
            }

            object statData;
            try
            {
                statData = get.Invoke(stats, new object[] { enumValue });
            }
            catch
            {
                return string.Empty;
            }

            object finalValue = GetPropertyValue(statData, "FinalValue");
            if (finalValue == null)
            {
                finalValue = GetPropertyValue(statData, "Value");
            }
            return finalValue != null ? AccessibleText.Clean(finalValue.ToString()) : string.Empty;
        }

        /// <summary>
        /// Scans only legacy Text components, sorts them by position, and looks for a label in
        /// either spelling. The result is always labeled with the simplified spelling.
        /// </summary>
        private static string FindVisibleDestinyPair(GameObject root)
        {
            if (root == null)
            {
                return string.Empty;
            }

            List<TextItem> textItems = new List<TextItem>();
            UnityEngine.UI.Text[] texts = root.GetComponentsInChildren<UnityEngine.UI.Text>(false);
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i] == null || texts[i].gameObject == null || !IsVisible(texts[i].gameObject))
                {
                    continue;
                }

                string value = AccessibleText.Clean(texts[i].text);
                if (value.Length == 0)
                {
                    continue;
                }

                Vector2 center = GetCenter(texts[i].transform as RectTransform);
                textItems.Add(new TextItem(center.x, center.y, value));
            }

            textItems.Sort(CompareTextItem);
            for (int i = 0; i < textItems.Count; i++)
            {
                string text = textItems[i].Text;
                if (text != "命运" && text != "命運")
                {
                    continue;
                }

                string value = FindNearestValue(textItems, i);
                if (value.Length > 0)
                {
                    return StatusAnnouncementText.Pair("命运", value);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Looser than FindNearestVisibleValue. Any LooksLikeValue text within 35 units vertically
        /// qualifies, on either side, and the score is 4·|dy| + |dx|. For a label at (0,0), a text
        /// at (50,10) scores 90 and beats one at (120,0), which scores 120.
        /// </summary>
        private static string FindNearestValue(List<TextItem> textItems, int labelIndex)
        {
            TextItem label = textItems[labelIndex];
            string best = string.Empty;
            float bestScore = float.MaxValue;
            for (int i = 0; i < textItems.Count; i++)
            {
                if (i == labelIndex || !LooksLikeValue(textItems[i].Text))
                {
                    continue;
                }

                float yDistance = Math.Abs(textItems[i].Y - label.Y);
                if (yDistance > 35f)
                {
                    continue;
                }

                float xDistance = Math.Abs(textItems[i].X - label.X);
                float score = yDistance * 4f + xDistance;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = textItems[i].Text;
                }
            }
            return best;
        }

        /// <summary>
        /// Returns the first active stat panel of the five known types, including components on
        /// root itself, whose stat type text equals statType exactly.
        /// </summary>
        private static Component FindStatPanel(Component root, string statType)
        {
            if (root == null)
            {
                return null;
            }

            Component[] components = root.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                string typeName = type != null ? type.FullName : null;
                if (typeName != "Mortal.Core.NormalValuePanel"
                    && typeName != "Mortal.Core.ProgressValuePanel"
                    && typeName != "Mortal.Core.TwoFormValuePanel"
                    && typeName != "Mortal.Core.LevelStatInfoPanel"
                    && typeName != "Mortal.Core.LoverInfoPanel")
                {
                    continue;
                }
                if (GetStatTypeName(components[i]) == statType)
                {
                    return components[i];
                }
            }
            return null;
        }

        /// <summary>
        /// ToString of _statData.StatType, or empty when either is missing.
        /// </summary>
        private static string GetStatTypeName(Component component)
        {
            object statData = GetFieldValue(component, "_statData");
            object statType = GetPropertyValue(statData, "StatType");
            return statType != null ? statType.ToString() : string.Empty;
        }

        /// <summary>
        /// Maps stat type names to the labels spoken to the user. Types not listed pass through
        /// cleaned, so a new stat is still read under its raw name.
        /// </summary>
        private static string StatLabel(string statType)
        {
            switch (statType)
            {
                case "體力": return "体力";
                case "內力": return "内力";
                case "輕功": return "轻功";
                case "銀兩": return "银两";
                case "魅力": return "魅力";
                case "學問": return "学问";
                case "心理衛生": return "心相";
                case "命運": return "命运";
                case "性情": return "性情";
                case "處世": return "处世";
                case "修養": return "修养";
                case "道德": return "道德";
                case "嘴力": return "嘴力";
                case "門派規模": return "门派等级";
                case "門派名聲": return "名声";
                case "門派人數": return "门人";
                case "向心力": return "向心";
                case "鍛造": return "锻造";
                case "毒藥": return "毒药";
                case "個人貢獻度": return "贡献度";
                case "廚藝": return "厨艺";
                case "抗毒": return "抗毒";
                case "抗麻": return "抗麻";
                case "稱號": return "称号";
                case "愛人": return "心系";
                case "陰陽內功": return "阴阳";
                case "防禦": return "防御";
                case "武學點數": return "武学点数";
                case "全武學點數": return "总武学点数";
                case "門派資產": return "账房";
                case "門派貢獻": return "门派贡献";
                case "武功刀劍": return "刀剑";
                case "武功暗器": return "暗器";
                case "武功拳掌": return "拳掌";
                case "武功腿法": return "腿法";
                case "武功奇門": return "奇门";
                case "武功軟兵器": return "软兵器";
                case "武功槍棍": return "枪棍";
                case "武功內功": return "内功";
                case "儒學": return "儒学";
                case "道學": return "道学";
                case "佛學": return "佛学";
                case "戰役預設血量": return "战役血量";
                case "攻擊爆擊": return "攻击爆发";
                case "暗器爆擊": return "暗器爆发";
                default: return AccessibleText.Clean(statType);
            }
        }

        /// <summary>
        /// Returns the text before the first colon, comma, full stop or space, in either width. For
        /// "ABC：def" it returns "ABC". A tip that starts with one of those characters, or has none,
        /// is returned whole.
        /// </summary>
        private static string ExtractTitleFromTip(string tip)
        {
            tip = AccessibleText.Clean(tip);
            if (tip.Length == 0)
            {
                return string.Empty;
            }

            int punctuation = tip.IndexOfAny(new char[] { '：', ':', '，', ',', '。', '.', ' ' });
            return punctuation > 0 ? tip.Substring(0, punctuation) : tip;
        }

        private bool IsInnerTabActive(Component panel, int tabIndex)
        {
            UnityEngine.UI.Toggle[] toggles = GetFieldValue(panel, "_toggleButtons") as UnityEngine.UI.Toggle[];
            return GetCurrentInnerToggleIndex(panel, toggles) == tabIndex;
        }

        /// <summary>
        /// The first toggle that is on wins. Otherwise _currentInfoIndex, then _currentToggleIndex,
        /// then 0. A null panel and null toggles together give 0.
        /// </summary>
        private static int GetCurrentInnerToggleIndex(Component panel, UnityEngine.UI.Toggle[] toggles)
        {
            if (toggles != null)
            {
                for (int i = 0; i < toggles.Length; i++)
                {
                    if (toggles[i] != null && toggles[i].isOn)
                    {
                        return i;
                    }
                }
            }

            object value = GetFieldValue(panel, "_currentInfoIndex");
            if (value is int)
            {
                return (int)value;
            }
            value = GetFieldValue(panel, "_currentToggleIndex");
            if (value is int)
            {
                return (int)value;
            }
            return 0;
        }

        private static void SetInnerToggleIndex(Component panel, int index)
        {
            SetFieldValue(panel, "_currentInfoIndex", index);
            SetFieldValue(panel, "_currentToggleIndex", index);
        }

        /// <summary>
        /// Tab 1 maps to _misc, tab 2 to _special, and every other index to _book. This mapping
        /// must stay in step with ItemTabName.
        /// </summary>
        private static Component GetCurrentItemListPanel(Component itemPanel)
        {
            int current = GetCurrentInnerToggleIndex(itemPanel, GetFieldValue(itemPanel, "_toggleButtons") as UnityEngine.UI.Toggle[]);
            Component listPanel;
            if (current == 1)
            {
                listPanel = GetFieldValue(itemPanel, "_misc") as Component;
            }
            else if (current == 2)
            {
                listPanel = GetFieldValue(itemPanel, "_special") as Component;
            }
            else
            {
                listPanel = GetFieldValue(itemPanel, "_book") as Component;
            }
            return listPanel;
        }

        /// <summary>
        /// Uses the same index mapping as GetCurrentItemListPanel, so the tab name matches the list
        /// being read.
        /// </summary>
        private static string ItemTabName(int index)
        {
            if (index == 1)
            {
                return "杂物";
            }
            if (index == 2)
            {
                return "宝物";
            }
            return "书籍";
        }

        /// <summary>
        /// Sends a default PointerEventData (left button) to the click handlers on this object
        /// only; ExecuteEvents.Execute does not bubble to parents. Without an EventSystem nothing
        /// happens.
        /// </summary>
        private static void InvokePointerClick(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            EventSystem current = EventSystem.current;
            if (current != null)
            {
                PointerEventData eventData = new PointerEventData(current);
                ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerClickHandler);
            }
        }

        /// <summary>
        /// Returns the first visible legacy Text passing LooksLikePlayerName, in hierarchy order
        /// rather than screen order.
        /// </summary>
        private static string FindPlayerNameText(GameObject root)
        {
            if (root == null)
            {
                return string.Empty;
            }

            UnityEngine.UI.Text[] texts = root.GetComponentsInChildren<UnityEngine.UI.Text>(false);
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i] == null || texts[i].gameObject == null || !IsVisible(texts[i].gameObject))
                {
                    continue;
                }

                string text = AccessibleText.Clean(texts[i].text);
                if (LooksLikePlayerName(text))
                {
                    return text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A name must be 1–6 characters, not a section or close text, not a number, contain no "/"
        /// and not end with the currency character. It must also not be one of the listed stat or
        /// tab labels in either spelling. For example, "1,200" is rejected as a number.
        /// </summary>
        private static bool LooksLikePlayerName(string text)
        {
            if (text.Length == 0 || text.Length > 6 || ShouldSkipRightText(text))
            {
                return false;
            }

            int ignored;
            if (int.TryParse(text.Replace(",", string.Empty), out ignored)
                || text.IndexOf("/", StringComparison.Ordinal) >= 0
                || text.EndsWith("两", StringComparison.Ordinal))
            {
                return false;
            }

            return text != "命运" && text != "命運"
                && text != "心相" && text != "阴阳" && text != "陰陽"
                && text != "技能" && text != "属性" && text != "狀態" && text != "状态"
                && text != "道德" && text != "修养" && text != "修養"
                && text != "性情" && text != "处世" && text != "處世"
                && text != "学问" && text != "學問" && text != "嘴力"
                && text != "体力" && text != "體力"
                && text != "内力" && text != "內力"
                && text != "轻功" && text != "輕功"
                && text != "刀剑" && text != "刀劍"
                && text != "拳掌" && text != "暗器"
                && text != "唐门杂鱼" && text != "唐門雜魚";
        }

        /// <summary>
        /// Pairs texts the same way as AddGroupedTextItems, but goes through AddStatusItem, so
        /// lines are deduplicated. Texts already present in the list are skipped.
        /// </summary>
        private void AddSupplementalTextPairs(GameObject contentRoot, ref bool added)
        {
            List<TextItem> items = new List<TextItem>();
            AddTextItems(contentRoot, items);
            items.Sort(CompareTextItem);

            for (int i = 0; i < items.Count; i++)
            {
                string text = StatusAnnouncementText.Item(items[i].Text);
                if (ShouldSkipRightText(text) || ContainsStatusItem(text))
                {
                    continue;
                }

                string label = text;
                if (LooksLikeLabel(text) && i + 1 < items.Count && LooksLikeValue(items[i + 1].Text))
                {
                    label = StatusAnnouncementText.Pair(text, items[i + 1].Text);
                    i++;
                }
                AddStatusItem(label, null, ref added);
            }
        }

        /// <summary>
        /// Compares after the same normalization AddStatusItem applies, so the two agree on what
        /// counts as a duplicate.
        /// </summary>
        private bool ContainsStatusItem(string text)
        {
            text = StatusAnnouncementText.Item(text);
            for (int i = 0; i < _rightItems.Count; i++)
            {
                if (_rightItems[i].Text == text)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// LooksLikeValue accepts every text of four or fewer characters, so only texts of five or
        /// more characters can be labels. Among those, a trailing colon or a length of at most
        /// eight qualifies, so a five-character text becomes a label and a two-character one never
        /// does.
        /// </summary>
        private static bool LooksLikeLabel(string text)
        {
            text = AccessibleText.Clean(text);
            if (text.Length == 0 || LooksLikeValue(text))
            {
                return false;
            }
            return text.EndsWith("：", StringComparison.Ordinal)
                || text.EndsWith(":", StringComparison.Ordinal)
                || text.Length <= 8;
        }

        /// <summary>
        /// True for an integer once commas are removed ("1,250"), any text containing "/"
        /// ("30/100"), a text ending in the currency character, three fixed state words, or any
        /// text of at most four characters.
        /// </summary>
        private static bool LooksLikeValue(string text)
        {
            text = AccessibleText.Clean(text);
            if (text.Length == 0)
            {
                return false;
            }

            int ignored;
            if (int.TryParse(text.Replace(",", string.Empty), out ignored))
            {
                return true;
            }

            return text.IndexOf("/", StringComparison.Ordinal) >= 0
                || text.EndsWith("两", StringComparison.Ordinal)
                || text == "中庸" || text == "平静" || text == "日薄西山"
                || text.Length <= 4;
        }

        /// <summary>
        /// First match in GetComponentsInChildren order, which includes root's own components.
        /// Inactive objects are excluded.
        /// </summary>
        private static Component GetComponentByType(GameObject root, string fullTypeName)
        {
            if (root == null)
            {
                return null;
            }

            Component[] components = root.GetComponentsInChildren<Component>(false);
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
        /// An unknown section name maps to index 0.
        /// </summary>
        private static int IndexOfSection(string section)
        {
            for (int i = 0; i < SectionOrder.Length; i++)
            {
                if (SectionOrder[i] == section)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Walks up the base types because GetField with NonPublic does not return private fields
        /// declared on a base class. A null instance, a missing field or a failed read all give
        /// null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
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
        /// Writes to the first type in the chain that declares the field and then stops. A failed
        /// write, such as a type mismatch, is swallowed, and a missing field does nothing.
        /// </summary>
        private static void SetFieldValue(object instance, string fieldName, object value)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    try
                    {
                        field.SetValue(instance, value);
                    }
                    catch
                    {
                    }
                    return;
                }
                type = type.BaseType;
            }
        }

        /// <summary>
        /// Passing a Type reads a static property with a null target. Any other object reads an
        /// instance property. Static is included in the flags, so a static property is also found
        /// through an instance. Failures give null.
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
                PropertyInfo property = type.GetProperty(
                    propertyName,
                    BindingFlags.Public
                        | BindingFlags.NonPublic
                        | BindingFlags.Instance
                        | BindingFlags.Static);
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
        /// Searches every loaded assembly and returns the first type with this full name, or null.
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
        /// Asks for the parameterless signature explicitly, so a same-named overload with
        /// parameters is never chosen.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        return method.Invoke(instance, null);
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
        /// A method qualifies only if it has exactly one parameter that accepts the argument's
        /// runtime type; boxed int and bool match int and bool parameters. A null argument matches
        /// any single parameter. A non-matching method continues the search in the base type.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, object argument)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (method != null)
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    Type argumentType = argument != null ? argument.GetType() : null;
                    if (parameters.Length == 1
                        && (argument == null || parameters[0].ParameterType.IsAssignableFrom(argumentType)))
                    {
                        try
                        {
                            return method.Invoke(instance, new object[] { argument });
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Builds the diagnostic line listing each section's toggle state and availability, plus
        /// the relationship unlock flag.
        /// </summary>
        private string DescribeSections()
        {
            UnityEngine.UI.Toggle[] toggles = GetToggles();
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < SectionOrder.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(" | ");
                }
                UnityEngine.UI.Toggle toggle = toggles != null && i < toggles.Length ? toggles[i] : null;
                builder.Append(i);
                builder.Append(":");
                builder.Append(SectionOrder[i]);
                builder.Append(" on=");
                builder.Append(toggle != null && toggle.isOn);
                builder.Append(" interactable=");
                builder.Append(toggle != null && toggle.IsInteractable());
                builder.Append(" active=");
                builder.Append(toggle != null && toggle.IsActive());
                builder.Append(" available=");
                builder.Append(IsSectionAvailable(i, toggle));
            }
            builder.Append(" socialUnlocked=");
            builder.Append(IsSocialUnlocked());
            return builder.ToString();
        }

        /// <summary>
        /// Allows at most one message per second: TicksPerSecond is 10,000,000, so a message 0.4 s
        /// after the last one is dropped.
        /// </summary>
        private void LogStatusThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < TimeSpan.TicksPerSecond)
            {
                return;
            }
            _lastDiagnosticTicks = now;
            LogStatus(message);
        }

        private static void LogStatus(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("StatusNavigator " + message);
        }

        /// <summary>
        /// Cleaned text cut to its first 40 characters, to keep log lines short.
        /// </summary>
        private static string Preview(string text)
        {
            text = AccessibleText.Clean(text);
            return text.Length <= 40 ? text : text.Substring(0, 40);
        }

        private static string SafeName(GameObject gameObject)
        {
            return gameObject != null ? gameObject.name : "<null>";
        }

        /// <summary>
        /// Requires the object to be active in the hierarchy and to have no active CanvasGroup on
        /// itself or an ancestor with alpha of 0.01 or less. Only alpha is checked, not
        /// interactable or blocksRaycasts.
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
                if (groups[i] != null && groups[i].gameObject.activeInHierarchy && groups[i].alpha <= 0.01f)
                {
                    return false;
                }
            }
            return true;
        }

        private static GameObject ResolveGameObject(object instance)
        {
            GameObject gameObject = instance as GameObject;
            if (gameObject != null)
            {
                return gameObject;
            }
            Component component = instance as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// Also true when child is parent itself, so the root counts as part of the panel.
        /// </summary>
        private static bool IsChildOf(Transform child, Transform parent)
        {
            Transform current = child;
            while (current != null)
            {
                if (current == parent)
                {
                    return true;
                }
                current = current.parent;
            }
            return false;
        }

        /// <summary>
        /// Ordering is left to MenuOrdering.CompareByPosition, with the text passed as the last
        /// comparison key.
        /// </summary>
        private static int CompareTextItem(TextItem left, TextItem right)
        {
            return MenuOrdering.CompareByPosition(left.X, left.Y, left.Text, right.X, right.Y, right.Text);
        }

        /// <summary>
        /// Corners 0 and 2 of GetWorldCorners are opposite corners, so their midpoint is the
        /// world-space center. A null transform gives (0,0), which places such items at the origin
        /// when sorting.
        /// </summary>
        private static Vector2 GetCenter(RectTransform rectTransform)
        {
            if (rectTransform == null)
            {
                return Vector2.zero;
            }

            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Vector3 center = (corners[0] + corners[2]) * 0.5f;
            return new Vector2(center.x, center.y);
        }

        /// <summary>
        /// Remembers an action this navigator disabled and whether it was enabled before, so
        /// RestoreBlockingActions re-enables only what it turned off.
        /// </summary>
        private struct ActionState
        {
            public readonly InputAction Action;
            public readonly bool WasEnabled;

            public ActionState(InputAction action, bool wasEnabled)
            {
                Action = action;
                WasEnabled = wasEnabled;
            }
        }

        /// <summary>
        /// A visible text with its world-space center, used for sorting by position and for
        /// label/value pairing by distance.
        /// </summary>
        private struct TextItem
        {
            public readonly float X;
            public readonly float Y;
            public readonly string Text;

            public TextItem(float x, float y, string text)
            {
                X = x;
                Y = y;
                Text = text;
            }
        }

        /// <summary>
        /// One readable line. Selectable may be null, and only a Toggle is acted on when the line
        /// is submitted.
        /// </summary>
        private struct StatusReadItem
        {
            public readonly string Text;
            public readonly UnityEngine.UI.Selectable Selectable;

            public StatusReadItem(string text, UnityEngine.UI.Selectable selectable)
            {
                Text = text;
                Selectable = selectable;
            }
        }

        /// <summary>
        /// A snapshot of one character button taken when the list is built. Active and the texts
        /// are not refreshed later. X and Y set the sort order.
        /// </summary>
        private struct SocialCharacterEntry
        {
            public readonly Component Component;
            public readonly UnityEngine.UI.Toggle Toggle;
            public readonly object Data;
            public readonly bool Active;
            public readonly string Title;
            public readonly string Name;
            public readonly float X;
            public readonly float Y;
            public GameObject GameObject
            {
                get { return Component != null ? Component.gameObject : null; }
            }

            public SocialCharacterEntry(
                Component component,
                UnityEngine.UI.Toggle toggle,
                object data,
                bool active,
                string title,
                string name,
                float x,
                float y)
            {
                Component = component;
                Toggle = toggle;
                Data = data;
                Active = active;
                Title = title;
                Name = name;
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// The index order must match the panel's _toggleButtons and _panels arrays, because all
        /// three share indices. The same names are also kept out of the readable list.
        /// </summary>
        private static readonly string[] SectionOrder = new string[]
        {
            "门派",
            "属性",
            "行囊",
            "传奇",
            "人际"
        };

        /// <summary>
        /// The panel component itself, whose private fields are read and written by reflection;
        /// _root is its GameObject.
        /// </summary>
        private Component _panel;
        private GameObject _root;
        /// <summary>
        /// Position in SectionOrder that the navigator believes is shown.
        /// </summary>
        private int _sectionIndex;
        /// <summary>
        /// Instance id of the last announced root; 0 means none.
        /// </summary>
        private int _lastRootId;
        private long _lastDiagnosticTicks;
        /// <summary>
        /// The lines Up/Down step through, rebuilt from the live UI by RefreshRightItems.
        /// </summary>
        private readonly List<StatusReadItem> _rightItems = new List<StatusReadItem>();
        /// <summary>
        /// -1 means no line is selected yet, so the next Up or Down selects the first.
        /// </summary>
        private int _rightIndex = -1;
        /// <summary>
        /// Section the list was last built for; any mismatch makes the idle Tick rebuild it.
        /// </summary>
        private string _lastActiveSection = string.Empty;
        /// <summary>
        /// Input actions disabled since the last Reset, each with its original enabled state.
        /// </summary>
        private readonly List<ActionState> _blockedActions = new List<ActionState>();
    }
}
