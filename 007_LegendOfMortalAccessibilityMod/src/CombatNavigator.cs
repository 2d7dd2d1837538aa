/*
 * Speaks combat-screen information for a screen reader by polling the game's combat UI each time
 * Tick runs. Tick locates the visible CombatUIManager and queues new combat-log lines and dialog
 * text. It handles hotkeys for surrender, status panel, speed and character or round readouts,
 * then announces the focused command button when it changes. All game state is reached by
 * reflection over member names, and the helpers return null or empty on any failure, so a missing
 * member yields empty text instead of an exception. Per-screen state is re-initialised whenever
 * the UI root instance changes and cleared when it disappears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds speech state between calls to Tick. Key checks use Unity's pressed-this-frame state,
    /// so hotkeys are only seen if Tick runs on the frame the key goes down.
    /// </summary>
    internal sealed class CombatNavigator
    {
        /// <summary>
        /// Minimum gap passed to RuntimeScanPolicy.TryMarkProbe before another full-scene scan for
        /// dialog components. The scan calls FindObjectsOfType, so it is throttled rather than
        /// repeated every tick.
        /// </summary>
        private const int DialogScanIntervalMs = 300;
        /// <summary>
        /// Shared by the known-field pass and the scene scan. It records, per dialog GameObject
        /// instance ID, what has already been queued, and is cleared whenever the root changes or
        /// Reset runs.
        /// </summary>
        private readonly CombatTransientTextTracker _dialogTracker = new CombatTransientTextTracker();
        /// <summary>
        /// Instance ID (as a string) and text of the last announced command button. A button is
        /// skipped only when both match, so the same button is spoken again if its text changes.
        /// </summary>
        private string _lastCommandKey = string.Empty;
        private string _lastCommandText = string.Empty;
        /// <summary>
        /// Instance ID of the tracked CombatUIManager GameObject. Zero means nothing is attached,
        /// and Reset only writes its log line when this is nonzero.
        /// </summary>
        private int _lastRootId;
        /// <summary>
        /// Count of log entries already consumed. It is seeded from the existing log on attach, so
        /// earlier history is not read aloud.
        /// </summary>
        private int _lastLogLineCount;
        /// <summary>
        /// Time of the last LogThrottled write. It limits those diagnostics to one per second
        /// across all callers.
        /// </summary>
        private long _lastDiagnosticTicks;
        /// <summary>
        /// Stamp updated by TryMarkProbe for the dialog scan. It is set back to 0 on attach and on
        /// Reset.
        /// </summary>
        private long _lastDialogScanTicks;
        /// <summary>
        /// Speed toggle state seen at the end of the previous normal tick. ToggleSpeed compares
        /// against it to tell whether the game's own handling already flipped the toggle on this
        /// key press.
        /// </summary>
        private bool _hasSpeedStateSnapshot;
        private bool _lastSpeedState;

        /// <summary>
        /// Returns false when no visible combat UI exists (after clearing state) or while the menu
        /// or status sub panel is open, and true otherwise, including when a hotkey was handled.
        /// Log and dialog speech run before any key is checked, so they keep flowing on hotkey
        /// frames. Backspace, J and F are tested before the sub-panel check, so they still work
        /// with a panel open, while H, T and command speech do not.
        /// </summary>
        public bool Tick()
        {
            Component ui = StoryHudReader.FindFirstActiveComponent("Mortal.Combat.CombatUIManager");
            // Both a missing UI and a hidden one (inactive, or under a near-transparent
            // CanvasGroup) count as leaving combat.
            if (ui == null || !IsVisible(ui.gameObject))
            {
                Reset();
                return false;
            }

            // A different instance ID means a new or rebuilt combat screen, so all per-screen
            // state is re-seeded. For example, if the log already holds 5 entries, only the 6th
            // onward will be spoken.
            int rootId = ui.gameObject.GetInstanceID();
            if (rootId != _lastRootId)
            {
                _lastRootId = rootId;
                _lastCommandKey = string.Empty;
                _lastCommandText = string.Empty;
                _lastLogLineCount = CountCurrentLogLines(ui);
                _lastDialogScanTicks = 0L;
                // Gives the first F press of this screen a baseline to compare against.
                UpdateSpeedStateSnapshot(ui);
                _dialogTracker.Reset();
                Log("Attach root=" + ObjectName(ui) + " existingLogLines=" + _lastLogLineCount + " rightButtons=menu/status/speed");
            }

            // Can be null when the manager type is not loaded or its Instance getter fails. Every
            // consumer below handles a null manager.
            object manager = GetCombatManager();
            ProcessCombatLog(ui);
            ProcessCombatDialogs(manager);

            if (IsBackspacePressed())
            {
                SurrenderCombat(ui, manager);
                return true;
            }

            if (IsJPressed())
            {
                ToggleStatusPanel(ui, manager);
                return true;
            }

            if (IsFPressed())
            {
                ToggleSpeed(ui, manager);
                return true;
            }

            if (IsCombatSubPanelOpen(ui))
            {
                LogThrottled("Sub panel open; battle command speech suspended. root=" + ObjectName(ui));
                return false;
            }

            // Modifiers are tested in a fixed order: Shift+H gives player details, Alt+H enemy
            // details, Ctrl+H the enemy summary and plain H the player summary. With Shift and Alt
            // held together, the player detail wins.
            bool hPressed = IsHPressed();
            if (hPressed && IsShiftPressed())
            {
                AnnounceCharacterDetail(ui, manager, true);
                return true;
            }
            if (hPressed && IsAltPressed())
            {
                AnnounceCharacterDetail(ui, manager, false);
                return true;
            }
            if (hPressed && IsControlPressed())
            {
                AnnounceCharacter(ui, manager, false);
                return true;
            }
            if (hPressed)
            {
                AnnounceCharacter(ui, manager, true);
                return true;
            }

            // Round readout is only reachable while no sub panel is open and no H combination was
            // pressed.
            if (IsTPressed())
            {
                AnnounceRound(manager);
                return true;
            }

            // Command speech runs only on ticks where no hotkey consumed the frame.
            ObserveSelectedCommand(ui);
            LogThrottled("Tick root=" + ObjectName(ui)
                + " selected=" + CurrentSelectedObjectName()
                + " actionPanelVisible=" + IsActionPanelVisible(ui)
                + " logLines=" + _lastLogLineCount
                + " nativeNav=leftRightSelectOnActionButtons");
            // Refreshes the speed baseline only on this normal path. Ticks that return early on a
            // hotkey keep the older snapshot, though ToggleSpeed refreshes it itself.
            UpdateSpeedStateSnapshot(ui);
            return true;
        }

        /// <summary>
        /// True when the given Component or GameObject is a CombatActionButton or lies under one.
        /// Inactive ancestors are searched too, and any other type of argument gives false.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            Component component = instance as Component;
            GameObject gameObject = instance as GameObject;
            if (component != null)
            {
                gameObject = component.gameObject;
            }

            if (gameObject == null)
            {
                return false;
            }

            Component actionButton = FindParentComponentByType(gameObject, "Mortal.Combat.CombatActionButton");
            return actionButton != null;
        }

        /// <summary>
        /// Clears every per-screen field, and is also used by Tick when the combat UI vanishes.
        /// After this the next visible root is treated as a fresh attach.
        /// </summary>
        public void Reset()
        {
            if (_lastRootId != 0)
            {
                Log("Reset");
            }
            _lastRootId = 0;
            _lastCommandKey = string.Empty;
            _lastCommandText = string.Empty;
            _lastLogLineCount = 0;
            _lastDialogScanTicks = 0L;
            _hasSpeedStateSnapshot = false;
            _lastSpeedState = false;
            _dialogTracker.Reset();
        }

        /// <summary>
        /// Reads PlayerAction or EnemyAction from the manager and speaks a summary built from it. A
        /// null manager or a missing action only logs, with no speech.
        /// </summary>
        private void AnnounceCharacter(Component ui, object manager, bool player)
        {
            object action = GetPropertyValue(manager, player ? "PlayerAction" : "EnemyAction");
            if (action == null)
            {
                Log("AnnounceCharacter failed side=" + (player ? "player" : "enemy") + " manager=" + ObjectName(manager));
                return;
            }

            string text = BuildCharacterText(ui, action, player);
            Log("AnnounceCharacter side=" + (player ? "player" : "enemy") + " action=" + ObjectName(action) + " text=" + Preview(text));
            // The key embeds the current ticks, so every press produces a distinct announcement
            // key.
            AccessibilityRuntime.AnnounceReadOnly("combat-character:" + (player ? "player:" : "enemy:") + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Like AnnounceCharacter but speaks per-effect descriptions. Unlike the summary, a missing
        /// action is announced aloud with a side-specific message.
        /// </summary>
        private void AnnounceCharacterDetail(Component ui, object manager, bool player)
        {
            object action = GetPropertyValue(manager, player ? "PlayerAction" : "EnemyAction");
            if (action == null)
            {
                Log("AnnounceCharacterDetail failed side=" + (player ? "player" : "enemy") + " manager=" + ObjectName(manager));
                AccessibilityRuntime.AnnounceReadOnly("combat-character-detail-missing:" + DateTime.UtcNow.Ticks, player ? "没有读到己方状态详情" : "没有读到敌方状态详情");
                return;
            }

            string sources;
            List<string> details = ReadVisibleStatusDetails(action, out sources);
            string text = CombatStatusText.StatusDetail(details);
            Log("AnnounceCharacterDetail side=" + (player ? "player" : "enemy") + " action=" + ObjectName(action) + " detailCount=" + details.Count + " sources=" + sources + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("combat-character-detail:" + (player ? "player:" : "enemy:") + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Reads CurrentRounds and cleans it. When it is null or cleans to empty, a fixed message
        /// is spoken saying the round count could not be read.
        /// </summary>
        private void AnnounceRound(object manager)
        {
            object value = GetPropertyValue(manager, "CurrentRounds");
            string rounds = value == null ? string.Empty : AccessibleText.Clean(value.ToString());
            string text = rounds.Length > 0 ? "回合数 " + rounds : "没有读到回合数";
            Log("AnnounceRound manager=" + ObjectName(manager) + " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly("combat-round:" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Name comes from the action first, then from its Stat. Every part may be empty, and
        /// CombatAnnouncementText.Character decides how the pieces are joined.
        /// </summary>
        private string BuildCharacterText(Component ui, object action, bool player)
        {
            object stat = GetPropertyValue(action, "Stat");
            string name = ReadStringProperty(action, "CharacterName");
            if (name.Length == 0)
            {
                name = ReadStringProperty(stat, "CharacterName");
            }

            string health = FormatCurrentMax(stat, "CurrentHealth", "MaxHealthValue");
            string stamina = FormatCurrentMax(stat, "CurrentStamina", "MaxStamina");
            string staminaLevel = ResolveCombatStaminaLevelText(action);
            string disposition = ResolveDispositionText(stat);
            List<string> statuses = ReadVisibleStatuses(action);
            string currentAction = ReadCurrentActionName(ui, action, player);
            return CombatAnnouncementText.Character(name, health, stamina, staminaLevel, disposition, currentAction, statuses);
        }

        /// <summary>
        /// Only an int returned by GetStaminaLevel is accepted. A null or differently typed result
        /// logs and yields empty text.
        /// </summary>
        private string ResolveCombatStaminaLevelText(object action)
        {
            object value = InvokeMethod(action, "GetStaminaLevel");
            if (!(value is int))
            {
                Log("ResolveCombatStaminaLevel failed action=" + ObjectName(action) + " value=" + ObjectName(value));
                return string.Empty;
            }

            int level = (int)value;
            string text = CombatAnnouncementText.StaminaLevel(level);
            Log("ResolveCombatStaminaLevel action=" + ObjectName(action) + " level=" + level + " text=" + Preview(text));
            return text;
        }

        /// <summary>
        /// Prefers stat.Data.Disposition and falls back to stat.Disposition. The int is mapped
        /// through the game's level text for the stat parsed from the name passed below, and the
        /// raw number is used when that lookup yields nothing (for example 37 becomes "37").
        /// </summary>
        private string ResolveDispositionText(object stat)
        {
            object data = GetPropertyValue(stat, "Data");
            object value = GetPropertyValue(data, "Disposition");
            if (!(value is int))
            {
                value = GetPropertyValue(stat, "Disposition");
            }
            if (!(value is int))
            {
                return string.Empty;
            }

            string text = ResolveGameStatLevelText("性情", (int)value);
            return text.Length > 0 ? text : value.ToString();
        }

        /// <summary>
        /// Formats "current/max". A max of type CombatStatItem is replaced by its FinalValue, so
        /// current 80 with FinalValue 120 gives "80/120". A missing max gives "80", and a missing
        /// current gives empty even when max exists.
        /// </summary>
        private string FormatCurrentMax(object stat, string currentProperty, string maxProperty)
        {
            object current = GetPropertyValue(stat, currentProperty);
            object max = GetPropertyValue(stat, maxProperty);
            if (max != null && max.GetType().FullName == "Mortal.Combat.CombatStatItem")
            {
                max = GetPropertyValue(max, "FinalValue");
            }
            string currentText = current == null ? string.Empty : AccessibleText.Clean(current.ToString());
            string maxText = max == null ? string.Empty : AccessibleText.Clean(max.ToString());
            return currentText.Length > 0 && maxText.Length > 0
                ? currentText + "/" + maxText
                : currentText;
        }

        /// <summary>
        /// Reads the action's private _effects collection, skipping null or hidden effects. Labels
        /// are deduplicated while keeping first-seen order, and a missing collection yields an
        /// empty list.
        /// </summary>
        private List<string> ReadVisibleStatuses(object action)
        {
            List<string> statuses = new List<string>();
            IEnumerable effects = GetFieldValue(action, "_effects") as IEnumerable;
            if (effects == null)
            {
                return statuses;
            }

            foreach (object effect in effects)
            {
                if (effect == null || !IsVisibleCombatEffect(effect))
                {
                    continue;
                }

                string label = BuildCombatEffectLabel(effect);
                if (label.Length > 0 && !statuses.Contains(label))
                {
                    statuses.Add(label);
                }
            }

            return statuses;
        }

        /// <summary>
        /// Deduplicates on the combined label-plus-description string. The sources list is only for
        /// the diagnostic log and is capped at 12 entries, so later effects are still spoken but
        /// not listed there.
        /// </summary>
        private List<string> ReadVisibleStatusDetails(object action, out string sourceSummary)
        {
            List<string> details = new List<string>();
            List<string> sources = new List<string>();
            IEnumerable effects = GetFieldValue(action, "_effects") as IEnumerable;
            if (effects == null)
            {
                sourceSummary = "effects=missing";
                return details;
            }

            foreach (object effect in effects)
            {
                if (effect == null || !IsVisibleCombatEffect(effect))
                {
                    continue;
                }

                string label = BuildCombatEffectLabel(effect);
                string source;
                string description = ResolveCombatEffectDescription(effect, out source);
                string detail = CombatStatusText.DetailItem(label, description);
                if (detail.Length > 0 && !details.Contains(detail))
                {
                    details.Add(detail);
                    if (sources.Count < 12)
                    {
                        sources.Add(label + "=" + source);
                    }
                }
            }

            // "effects=none" also covers the case where effects exist but all are hidden or
            // produce empty detail text.
            sourceSummary = sources.Count > 0 ? string.Join(" | ", sources.ToArray()) : "effects=none";
            return details;
        }

        /// <summary>
        /// Only an explicit bool Show of false hides an effect. A missing or non-bool Show counts
        /// as visible.
        /// </summary>
        private static bool IsVisibleCombatEffect(object effect)
        {
            object show = GetPropertyValue(effect, "Show");
            return !(show is bool) || (bool)show;
        }

        /// <summary>
        /// Uses GetNameKey, else "CombatSkill/Name/" plus Key. When localization returns empty or
        /// echoes the key back, the raw Key is used instead. A positive RemainRounds is appended,
        /// so label "X" with 3 rounds becomes "X 3回合".
        /// </summary>
        private string BuildCombatEffectLabel(object effect)
        {
            string key = ReadStringProperty(effect, "Key");
            string nameKey = ReadStringMethod(effect, "GetNameKey");
            if (nameKey.Length == 0 && key.Length > 0)
            {
                nameKey = "CombatSkill/Name/" + key;
            }

            string label = ResolveLocalizedText(nameKey);
            if (!IsResolvedLocalizedText(label, nameKey))
            {
                label = key;
            }

            object remainRounds = GetPropertyValue(effect, "RemainRounds");
            if (remainRounds is int && (int)remainRounds > 0)
            {
                label = AccessibleText.Clean(label) + " " + remainRounds + "回合";
            }

            return AccessibleText.Clean(label);
        }

        /// <summary>
        /// Description lookup mirrors the label lookup but with no raw-key fallback. Source reports
        /// the key that resolved, "unresolved:" plus Key, or "missing" when there was no Key at
        /// all.
        /// </summary>
        private string ResolveCombatEffectDescription(object effect, out string source)
        {
            source = "missing";
            string key = ReadStringProperty(effect, "Key");
            string descKey = ReadStringMethod(effect, "GetDescKey");
            if (descKey.Length == 0 && key.Length > 0)
            {
                descKey = "CombatSkill/Desc/" + key;
            }

            string description = ResolveLocalizedText(descKey);
            if (IsResolvedLocalizedText(description, descKey))
            {
                source = descKey;
                return description;
            }

            if (key.Length > 0)
            {
                source = "unresolved:" + key;
            }
            return string.Empty;
        }

        /// <summary>
        /// Prefers what the on-screen info panel shows, hover text before normal text, and only
        /// when the panel is visible with a non-faded CanvasGroup. Otherwise it falls back to
        /// CurrentActionResult.Name, which is logged when non-empty.
        /// </summary>
        private string ReadCurrentActionName(Component ui, object action, bool player)
        {
            string panelName = player ? "_playerActionInfoPanel" : "_enemyActionInfoPanel";
            Component infoPanel = GetFieldValue(ui, panelName) as Component;
            if (infoPanel != null && IsVisible(infoPanel.gameObject) && IsActionInfoVisible(infoPanel))
            {
                string visibleName = ReadActiveTextField(infoPanel, "_hoverText");
                if (visibleName.Length == 0)
                {
                    visibleName = ReadActiveTextField(infoPanel, "_normalText");
                }

                if (visibleName.Length > 0)
                {
                    return visibleName;
                }
            }

            object current = GetPropertyValue(action, "CurrentActionResult");
            string fallback = ReadStringProperty(current, "Name");
            if (fallback.Length > 0)
            {
                Log("ReadCurrentActionName fallback side=" + (player ? "player" : "enemy") + " action=" + ObjectName(action) + " text=" + Preview(fallback));
            }
            return fallback;
        }

        /// <summary>
        /// A panel without a _canvasGroup field counts as shown. Otherwise the alpha must exceed
        /// 0.01.
        /// </summary>
        private static bool IsActionInfoVisible(Component panel)
        {
            CanvasGroup group = GetFieldValue(panel, "_canvasGroup") as CanvasGroup;
            return group == null || group.alpha > 0.01f;
        }

        /// <summary>
        /// Like ReadTextField, but returns empty unless the text's own GameObject is active in the
        /// hierarchy, so hidden hover labels are ignored.
        /// </summary>
        private static string ReadActiveTextField(object instance, string fieldName)
        {
            object field = GetFieldValue(instance, fieldName);
            Text text = field as Text;
            if (text != null && text.gameObject != null && text.gameObject.activeInHierarchy)
            {
                return AccessibleText.Clean(text.text);
            }

            TMP_Text tmpText = field as TMP_Text;
            if (tmpText != null && tmpText.gameObject != null && tmpText.gameObject.activeInHierarchy)
            {
                return AccessibleText.Clean(tmpText.text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Clearing the remembered key while the action panel is hidden means the focused button is
        /// announced again when the panel returns.
        /// </summary>
        private void ObserveSelectedCommand(Component ui)
        {
            if (!IsActionPanelVisible(ui))
            {
                _lastCommandKey = string.Empty;
                _lastCommandText = string.Empty;
                return;
            }

            // A null selection or one outside any CombatActionButton leaves the remembered command
            // untouched.
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            Component actionButton = FindParentComponentByType(selected, "Mortal.Combat.CombatActionButton");
            if (actionButton == null)
            {
                return;
            }

            string text = BuildCommandText(actionButton);

            string key = actionButton.gameObject.GetInstanceID().ToString();
            // Empty text is never spoken and does not update the remembered key.
            if (text.Length == 0 || (key == _lastCommandKey && text == _lastCommandText))
            {
                return;
            }

            _lastCommandKey = key;
            _lastCommandText = text;
            Log("AnnounceCommand button=" + ObjectName(actionButton) + " selected=" + CurrentSelectedObjectName() + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("combat-command:" + key + ":" + DateTime.UtcNow.Ticks, text);
        }

        private string BuildCommandText(Component actionButton)
        {
            string name = ReadTextField(actionButton, "_nameText");
            string cost = ReadTextField(actionButton, "_costText");
            string info = ReadTextField(actionButton, "_infoText");
            bool locked = IsCommandLocked(actionButton);
            return CombatAnnouncementText.Command(name, cost, info, locked);
        }

        /// <summary>
        /// Locked when any of three signals holds: _active is false, _button is inactive or
        /// non-interactable, or _disable is shown. A missing field never counts as locked.
        /// </summary>
        private bool IsCommandLocked(Component actionButton)
        {
            object active = GetFieldValue(actionButton, "_active");
            if (active is bool && !(bool)active)
            {
                return true;
            }

            Button button = GetFieldValue(actionButton, "_button") as Button;
            if (button != null && (!button.IsActive() || !button.IsInteractable()))
            {
                return true;
            }

            GameObject disable = GetFieldValue(actionButton, "_disable") as GameObject;
            return disable != null && disable.activeInHierarchy;
        }

        /// <summary>
        /// GetNewLogEntries compares the full log text against the consumed count. The count is
        /// refreshed from the whole text before speaking, so each entry is taken only once.
        /// </summary>
        private void ProcessCombatLog(Component ui)
        {
            Text logText = GetFieldValue(ui, "_logText") as Text;
            string raw = logText != null ? logText.text : string.Empty;
            string[] newEntries = CombatAnnouncementText.GetNewLogEntries(raw, _lastLogLineCount);
            if (newEntries.Length == 0)
            {
                return;
            }

            // Updated before the loop, so every key in this batch carries the new total. For
            // example, going from 5 to 7 entries gives keys with 7 and indexes 0 and 1.
            _lastLogLineCount = CombatAnnouncementText.CountLogEntries(raw);
            for (int i = 0; i < newEntries.Length; i++)
            {
                // Suppressed entries still count as consumed and are not retried.
                if (AccessibilityRuntime.ShouldSuppressCombatLogEntry(newEntries[i]))
                {
                    Log("SuppressLogDuplicate text=" + Preview(newEntries[i]));
                    continue;
                }

                Log("QueueLog line=" + _lastLogLineCount + " text=" + Preview(newEntries[i]));
                AccessibilityRuntime.AnnounceQueued("combat-log:" + _lastRootId + ":" + _lastLogLineCount + ":" + i + ":" + DateTime.UtcNow.Ticks, newEntries[i]);
            }
        }

        /// <summary>
        /// The known-field pass runs first. Its result only changes the source label used by the
        /// scan, which still runs whenever its throttle allows.
        /// </summary>
        private void ProcessCombatDialogs(object manager)
        {
            bool knownDialogsRead = ProcessKnownCombatDialogs(manager);
            ProcessScannedCombatDialogs(knownDialogsRead);
        }

        /// <summary>
        /// The non-short-circuit |= makes sure all three dialogs are processed even after one
        /// returns true. A null manager skips this pass entirely.
        /// </summary>
        private bool ProcessKnownCombatDialogs(object manager)
        {
            if (manager == null)
            {
                return false;
            }

            bool read = false;
            read |= ProcessCombatDialogComponent(GetFieldValue(manager, "_friendDialog") as Component, "friend");
            read |= ProcessCombatDialogComponent(GetFieldValue(manager, "_enemyDialog") as Component, "enemy");
            read |= ProcessCombatDialogComponent(GetFieldValue(manager, "_narrative") as Component, "narrative");
            return read;
        }

        private void ProcessScannedCombatDialogs(bool knownDialogsRead)
        {
            long now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastDialogScanTicks, DialogScanIntervalMs))
            {
                return;
            }

            // FindObjectsOfType returns active objects only, and each type is matched by full
            // name.
            Component[] components = UnityEngine.Object.FindObjectsOfType<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type == null || type.FullName != "Mortal.Combat.CombatDialogUI")
                {
                    continue;
                }

                // Dialogs already read through the manager's fields are met again here and passed
                // to the same tracker under the same instance IDs.
                ProcessCombatDialogComponent(components[i], knownDialogsRead ? "scan-fallback" : "scan");
            }
        }

        /// <summary>
        /// Returns true only when an announcement was queued. Hidden dialogs still report to the
        /// tracker so it learns they are no longer visible.
        /// </summary>
        private bool ProcessCombatDialogComponent(Component component, string source)
        {
            if (component == null || component.gameObject == null)
            {
                return false;
            }

            int id = component.gameObject.GetInstanceID();
            bool visible = IsVisible(component.gameObject);
            if (!visible)
            {
                // Reports the hidden state with empty text and speaks nothing.
                _dialogTracker.ShouldAnnounce(id, string.Empty, false);
                return false;
            }

            string name = ReadTextField(component, "_nameText");
            string text = ReadTextField(component, "_text");
            string announcement = CombatAnnouncementText.Dialogue(name, text);
            // The tracker decides on the combined name-and-text string, so a change in either can
            // trigger speech.
            if (!_dialogTracker.ShouldAnnounce(id, announcement, true))
            {
                return false;
            }

            Log("QueueDialog source=" + source + " dialog=" + ObjectName(component) + " text=" + Preview(announcement));
            AccessibilityRuntime.AnnounceQueued("combat-dialog:" + source + ":" + id + ":" + DateTime.UtcNow.Ticks, announcement);
            return true;
        }

        /// <summary>
        /// Counts entries in the current log text, or in an empty string when _logText is missing.
        /// </summary>
        private int CountCurrentLogLines(Component ui)
        {
            Text logText = GetFieldValue(ui, "_logText") as Text;
            return CombatAnnouncementText.CountLogEntries(logText != null ? logText.text : string.Empty);
        }

        /// <summary>
        /// The action panel counts as shown only when it is visible and its own CanvasGroup, if
        /// any, is interactable.
        /// </summary>
        private bool IsActionPanelVisible(Component ui)
        {
            Component panel = GetFieldValue(ui, "_actionPanel") as Component;
            return panel != null && IsVisible(panel.gameObject) && IsInteractableCanvas(panel.gameObject);
        }

        /// <summary>
        /// Either the menu or the status panel being open is enough to pause H, T and command
        /// speech.
        /// </summary>
        private static bool IsCombatSubPanelOpen(Component ui)
        {
            return IsFieldPanelVisible(ui, "_menuPanel") || IsFieldPanelVisible(ui, "_statusPanel");
        }

        private static bool IsFieldPanelVisible(Component ui, string fieldName)
        {
            Component panel = GetFieldValue(ui, fieldName) as Component;
            return panel != null && IsVisible(panel.gameObject) && IsInteractableCanvas(panel.gameObject);
        }

        /// <summary>
        /// Checks only the CanvasGroup on this object: no group means interactable, otherwise alpha
        /// must exceed 0.01 and interactable must be set. Parent groups are handled separately by
        /// IsVisible.
        /// </summary>
        private static bool IsInteractableCanvas(GameObject gameObject)
        {
            CanvasGroup group = gameObject != null ? gameObject.GetComponent<CanvasGroup>() : null;
            if (group == null)
            {
                return true;
            }

            return group.alpha > 0.01f && group.interactable;
        }

        /// <summary>
        /// Passes the Type itself so GetPropertyValue reads the static Instance property. The
        /// result is null if the type is not loaded.
        /// </summary>
        private static object GetCombatManager()
        {
            Type managerType = FindType("Mortal.Combat.CombatManager");
            return GetPropertyValue(managerType, "Instance");
        }

        /// <summary>
        /// Each key test accepts either the legacy Input manager or the Input System keyboard, so
        /// either backend can trigger it. Letter and Backspace tests use press-this-frame state.
        /// </summary>
        private static bool IsHPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.H)
                || (keyboard != null && keyboard.hKey.wasPressedThisFrame);
        }

        private static bool IsTPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.T)
                || (keyboard != null && keyboard.tKey.wasPressedThisFrame);
        }

        private static bool IsJPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.J)
                || (keyboard != null && keyboard.jKey.wasPressedThisFrame);
        }

        private static bool IsFPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.F)
                || (keyboard != null && keyboard.fKey.wasPressedThisFrame);
        }

        private static bool IsBackspacePressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.Backspace)
                || (keyboard != null && keyboard.backspaceKey.wasPressedThisFrame);
        }

        /// <summary>
        /// Modifier tests use held state, so they combine with a letter pressed on the same frame.
        /// </summary>
        private static bool IsControlPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKey(KeyCode.LeftControl)
                || Input.GetKey(KeyCode.RightControl)
                || (keyboard != null && (keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed));
        }

        private static bool IsShiftPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKey(KeyCode.LeftShift)
                || Input.GetKey(KeyCode.RightShift)
                || (keyboard != null && (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed));
        }

        private static bool IsAltPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKey(KeyCode.LeftAlt)
                || Input.GetKey(KeyCode.RightAlt)
                || (keyboard != null && (keyboard.leftAltKey.isPressed || keyboard.rightAltKey.isPressed));
        }

        /// <summary>
        /// Refuses when the manager is null or EnableHotKey is explicitly false. A missing or
        /// non-bool EnableHotKey does not block. Otherwise it calls the UI's Giveup method by
        /// reflection and speaks the surrender message.
        /// </summary>
        private void SurrenderCombat(Component ui, object manager)
        {
            if (manager == null)
            {
                Log("Backspace surrender ignored; CombatManager missing. ui=" + ObjectName(ui));
                AccessibilityRuntime.AnnounceReadOnly("combat-surrender-missing:" + DateTime.UtcNow.Ticks, "当前不能认输");
                return;
            }

            object enableHotKey = GetPropertyValue(manager, "EnableHotKey");
            if (enableHotKey is bool && !(bool)enableHotKey)
            {
                Log("Backspace surrender ignored; EnableHotKey=false. ui=" + ObjectName(ui));
                AccessibilityRuntime.AnnounceReadOnly("combat-surrender-disabled:" + DateTime.UtcNow.Ticks, "当前不能认输");
                return;
            }

            Log("Backspace surrender invoking CombatUIManager.Giveup ui=" + ObjectName(ui)
                + " manager=" + ObjectName(manager)
                + " menuOpen=" + IsToggleOn(ui, "_menuButtonToggle")
                + " statusOpen=" + IsToggleOn(ui, "_statusButtonToggle"));
            InvokeMethod(ui, "Giveup");
            AccessibilityRuntime.AnnounceReadOnly("combat-surrender:" + DateTime.UtcNow.Ticks, CombatAnnouncementText.Surrender());
        }

        /// <summary>
        /// Flips the status toggle directly. Setting a Unity Toggle's isOn raises its
        /// onValueChanged, so the game's listeners react as to a click. The spoken message follows
        /// the new state.
        /// </summary>
        private void ToggleStatusPanel(Component ui, object manager)
        {
            if (!CanUseCombatHotkey(ui, manager, false))
            {
                Log("J ignored for combat status. menuOpen=" + IsToggleOn(ui, "_menuButtonToggle")
                    + " enableHotKey=" + GetPropertyValue(manager, "EnableHotKey"));
                return;
            }

            Toggle toggle = GetFieldValue(ui, "_statusButtonToggle") as Toggle;
            if (toggle == null)
            {
                Log("J failed; _statusButtonToggle missing.");
                return;
            }

            toggle.isOn = !toggle.isOn;
            string message = toggle.isOn ? "战斗状态已打开" : "战斗状态已关闭";
            Log("J toggled combat status isOn=" + toggle.isOn);
            AccessibilityRuntime.AnnounceReadOnly("combat-status-toggle:" + DateTime.UtcNow.Ticks, message);
        }

        /// <summary>
        /// The game may react to F itself. If isOn already differs from last tick's snapshot, this
        /// code only announces. Otherwise it submits the toggle through the EventSystem, or flips
        /// isOn directly when no EventSystem exists. For example, snapshot false and isOn true
        /// gives no click and announces the on state, while snapshot false and isOn false submits
        /// and the toggle becomes true.
        /// </summary>
        private void ToggleSpeed(Component ui, object manager)
        {
            if (!CanUseCombatHotkey(ui, manager, true))
            {
                Log("F ignored for combat speed. menuOpen=" + IsToggleOn(ui, "_menuButtonToggle")
                    + " enableHotKey=" + GetPropertyValue(manager, "EnableHotKey"));
                return;
            }

            Toggle toggle = GetFieldValue(ui, "_speedButtonToggle") as Toggle;
            if (toggle == null)
            {
                Log("F failed; _speedButtonToggle missing.");
                return;
            }

            bool before = _hasSpeedStateSnapshot ? _lastSpeedState : toggle.isOn;
            bool beforeAction = toggle.isOn;
            bool nativeChangedSinceLastFrame = _hasSpeedStateSnapshot && beforeAction != _lastSpeedState;
            bool clicked = false;
            if (!nativeChangedSinceLastFrame)
            {
                clicked = SubmitToggle(toggle);
                if (!clicked)
                {
                    toggle.isOn = !toggle.isOn;
                }
            }
            // Refreshing here keeps the next F press from mistaking this change for a native one.
            UpdateSpeedStateSnapshot(ui);
            string message = CombatSpeedText.State(toggle.isOn);
            Log("F toggled combat speed beforeSnapshot=" + before + " beforeAction=" + beforeAction + " nativeAlreadyChanged=" + nativeChangedSinceLastFrame + " clicked=" + clicked + " final=" + toggle.isOn);
            AccessibilityRuntime.AnnounceReadOnly("combat-speed-toggle:" + DateTime.UtcNow.Ticks, message);
        }

        /// <summary>
        /// A missing speed toggle marks the snapshot invalid, so ToggleSpeed then uses the toggle's
        /// current state as its baseline.
        /// </summary>
        private void UpdateSpeedStateSnapshot(Component ui)
        {
            Toggle toggle = GetFieldValue(ui, "_speedButtonToggle") as Toggle;
            if (toggle == null)
            {
                _hasSpeedStateSnapshot = false;
                return;
            }

            _lastSpeedState = toggle.isOn;
            _hasSpeedStateSnapshot = true;
        }

        /// <summary>
        /// Selects the toggle, which moves EventSystem focus, then sends a submit event so it
        /// behaves like a UI press. Returns true when the event was dispatched, not when the state
        /// changed.
        /// </summary>
        private static bool SubmitToggle(Toggle toggle)
        {
            EventSystem eventSystem = EventSystem.current;
            if (toggle == null || eventSystem == null)
            {
                return false;
            }

            toggle.Select();
            ExecuteEvents.Execute(toggle.gameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
            return true;
        }

        /// <summary>
        /// Hotkeys are blocked when EnableHotKey is explicitly false or the menu toggle is on.
        /// </summary>
        private static bool CanUseCombatHotkey(Component ui, object manager, bool allowStatusOpen)
        {
            object enableHotKey = GetPropertyValue(manager, "EnableHotKey");
            if (enableHotKey is bool && !(bool)enableHotKey)
            {
                return false;
            }

            if (IsToggleOn(ui, "_menuButtonToggle"))
            {
                return false;
            }

            return allowStatusOpen || !IsToggleOn(ui, "_statusButtonToggle") || true;
        }

        /// <summary>
        /// A missing toggle reads as off.
        /// </summary>
        private static bool IsToggleOn(Component ui, string fieldName)
        {
            Toggle toggle = GetFieldValue(ui, fieldName) as Toggle;
            return toggle != null && toggle.isOn;
        }

        /// <summary>
        /// Searches the object itself first and then its ancestors, including inactive ones, and
        /// returns the first component whose full type name matches. Matching by name needs no
        /// compile-time reference to the game's types.
        /// </summary>
        private static Component FindParentComponentByType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }

            Component[] components = gameObject.GetComponentsInParent<Component>(true);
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
        /// Visible means active in the hierarchy with no active CanvasGroup on the object or its
        /// ancestors at alpha 0.01 or below. Interactable is not considered here.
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

        /// <summary>
        /// Reads either a legacy UI Text or a TextMeshPro text from the named field, whether or not
        /// it is active. Anything else gives empty.
        /// </summary>
        private static string ReadTextField(object instance, string fieldName)
        {
            object field = GetFieldValue(instance, fieldName);
            Text text = field as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }

            TMP_Text tmpText = field as TMP_Text;
            if (tmpText != null)
            {
                return AccessibleText.Clean(tmpText.text);
            }

            return string.Empty;
        }

        private static string ReadStringProperty(object instance, string propertyName)
        {
            object value = GetPropertyValue(instance, propertyName);
            return value == null ? string.Empty : AccessibleText.Clean(value.ToString());
        }

        private static string ReadStringMethod(object instance, string methodName)
        {
            object value = InvokeMethod(instance, methodName);
            return value == null ? string.Empty : AccessibleText.Clean(value.ToString());
        }

        /// <summary>
        /// Walks base types because GetField with NonPublic does not return private fields declared
        /// on base classes. A missing field or a getter exception both give null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance == null ? null : instance.GetType();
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
        /// Accepts an instance or a Type. A Type means a static lookup with a null target. The
        /// base-type walk finds inherited non-public properties, and lookup or getter failures
        /// return null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type;
            object target = instance as Type != null ? null : instance;
            if (type == null)
            {
                type = instance == null ? null : instance.GetType();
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
        /// Chains LocalizationManager.Instance, its LocaleResolver and GetString(key). An empty
        /// key, an unloaded type or any null link along the way yields empty text.
        /// </summary>
        private static string ResolveLocalizedText(string key)
        {
            key = AccessibleText.Clean(key);
            if (key.Length == 0)
            {
                return string.Empty;
            }

            Type managerType = FindType("Mortal.Core.LocalizationManager");
            if (managerType == null)
            {
                return string.Empty;
            }

            object instance = GetPropertyValue(managerType, "Instance");
            object resolver = GetPropertyValue(instance, "LocaleResolver");
            object value = InvokeMethod(resolver, "GetString", key);
            return value == null ? string.Empty : AccessibleText.Clean(value.ToString());
        }

        /// <summary>
        /// Text identical to its key counts as unresolved, as does empty text.
        /// </summary>
        private static bool IsResolvedLocalizedText(string text, string key)
        {
            string cleanText = AccessibleText.Clean(text);
            string cleanKey = AccessibleText.Clean(key);
            return cleanText.Length > 0 && cleanText != cleanKey;
        }

        /// <summary>
        /// Uses the same instance-or-Type convention as GetPropertyValue. The first compatible
        /// method found while walking up the type chain is invoked, and exceptions from the call
        /// become null.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            Type type = instance as Type;
            object target = instance as Type != null ? null : instance;
            if (type == null)
            {
                type = instance == null ? null : instance.GetType();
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
        /// Matches on name and argument count. Each non-null argument must be an instance of its
        /// parameter type, and null arguments match any parameter. The first match in GetMethods
        /// order wins, so overloads with equal arity depend on that order.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string methodName, object[] args)
        {
            MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                if (method == null || method.Name != methodName)
                {
                    continue;
                }

                ParameterInfo[] parameters = method.GetParameters();
                int argCount = args == null ? 0 : args.Length;
                if (parameters.Length != argCount)
                {
                    continue;
                }

                bool match = true;
                for (int p = 0; p < parameters.Length; p++)
                {
                    if (args[p] != null && !parameters[p].ParameterType.IsInstanceOfType(args[p]))
                    {
                        match = false;
                        break;
                    }
                }

                if (match)
                {
                    return method;
                }
            }

            return null;
        }

        /// <summary>
        /// Parses the stat enum by name and fetches that stat from
        /// PlayerStatManagerData.Instance.Stats. GameStatUtils.GetGameStatLevel, given the value,
        /// Max and level count, picks an index into LevelText. The chosen key is localized under
        /// "StatLevel/" or returned raw, and an out-of-range index or any missing piece yields
        /// empty.
        /// </summary>
        private static string ResolveGameStatLevelText(string enumName, int value)
        {
            Type statTypeType = FindType("Mortal.Core.GameStatType");
            Type dataManagerType = FindType("Mortal.Core.PlayerStatManagerData");
            Type utilsType = FindType("Mortal.Core.GameStatUtils");
            if (statTypeType == null || dataManagerType == null || utilsType == null)
            {
                return string.Empty;
            }

            object statType;
            try
            {
                statType = Enum.Parse(statTypeType, enumName);
            }
            catch
            {
                return string.Empty;
            }

            object instance = GetPropertyValue(dataManagerType, "Instance");
            object stats = GetPropertyValue(instance, "Stats");
            object gameStat = InvokeMethod(stats, "Get", statType);
            object max = GetPropertyValue(gameStat, "Max");
            object levelTextObject = GetPropertyValue(gameStat, "LevelText");
            Array levelText = levelTextObject as Array;
            if (!(max is int) || levelText == null || levelText.Length == 0)
            {
                return string.Empty;
            }

            object levelValue = InvokeMethod(utilsType, "GetGameStatLevel", value, (int)max, levelText.Length);
            if (!(levelValue is int))
            {
                return string.Empty;
            }

            int level = (int)levelValue;
            if (level < 0 || level >= levelText.Length)
            {
                return string.Empty;
            }

            object textKeyValue = levelText.GetValue(level);
            string textKey = textKeyValue == null ? string.Empty : AccessibleText.Clean(textKeyValue.ToString());
            if (textKey.Length == 0)
            {
                return string.Empty;
            }

            string localized = ResolveLocalizedText("StatLevel/" + textKey);
            return IsResolvedLocalizedText(localized, "StatLevel/" + textKey)
                ? localized
                : textKey;
        }

        /// <summary>
        /// Scans every loaded assembly and returns the first match, or null when no loaded assembly
        /// defines the name.
        /// </summary>
        private static Type FindType(string fullName)
        {
            System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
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
        /// Drops a message when the previous throttled one was under a second ago. Callers share
        /// one timestamp, so a busy caller can mute another.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < TimeSpan.FromSeconds(1).Ticks)
            {
                return;
            }

            _lastDiagnosticTicks = now;
            Log(message);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("CombatNavigator " + message);
        }

        private static string CurrentSelectedObjectName()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
            {
                return "<null>";
            }

            GameObject gameObject = eventSystem.currentSelectedGameObject;
            return gameObject.name + "#" + gameObject.GetInstanceID();
        }

        /// <summary>
        /// Unity objects print as name#id. Because the as-cast uses Unity's overloaded null check,
        /// a destroyed object falls through and prints only its type's full name.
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

        /// <summary>
        /// Cleans the text and truncates it to 80 characters for diagnostic lines.
        /// </summary>
        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean.Length <= 80 ? clean : clean.Substring(0, 80);
        }
    }
}
