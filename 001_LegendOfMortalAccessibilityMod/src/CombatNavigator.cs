/*
 * Gives screen-reader speech and keyboard shortcuts for the combat screen, reaching the game's
 * combat UI and combat objects only through reflection by type and member name. Each Tick call
 * finds the visible combat UI manager and, when a new one appears, re-seeds per-battle state and
 * announces the battle mode. It then polls the log text and dialog boxes for new content, handles
 * the hotkeys (Backspace, J, F, H with modifiers, T), and otherwise speaks the focused action
 * button when its text changes. State kept between ticks (root id, command, log snapshot, probe
 * timestamps, dialog tracker, speed snapshot) is cleared by Reset whenever the combat UI is gone.
 * Log and dialog text goes through AnnounceQueued, on-demand reports through AnnounceReadOnly, and
 * most keys embed the current UTC ticks so each announcement gets its own key.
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
    /// Stateful poller: its fields hold what was last seen so each Tick can detect changes in the
    /// log, dialogs, focused button and speed toggle since the previous call.
    /// </summary>
    internal sealed class CombatNavigator
    {
        /// <summary>
        /// Instance id of the combat UI root currently attached; 0 means detached, and Reset uses
        /// that to decide whether to log.
        /// </summary>
        private int _lastRootId;
        /// <summary>
        /// Instance id (as a string) of the last announced action button; paired with the text
        /// below, the same button with the same text is not spoken again, but a text change on it
        /// is.
        /// </summary>
        private string _lastCommandKey = string.Empty;
        private string _lastCommandText = string.Empty;
        /// <summary>
        /// Entry count and full text of the log at the last read; new entries are taken relative to
        /// this count, and an unchanged text skips all parsing.
        /// </summary>
        private int _lastLogLineCount;
        private string _lastLogText = string.Empty;
        /// <summary>
        /// UTC ticks of the last log probe, used with a 250 ms interval; set to 0 on attach and on
        /// Reset.
        /// </summary>
        private long _lastLogProbeTicks;
        /// <summary>
        /// Per-dialog-instance record of what was announced, shared by the known-field path and the
        /// scene scan.
        /// </summary>
        private readonly CombatTransientTextTracker _dialogTracker = new CombatTransientTextTracker();
        /// <summary>
        /// Mode label read on attach, empty when the setting is not a bool; it prefixes the round
        /// announcement.
        /// </summary>
        private string _battleMode = string.Empty;
        /// <summary>
        /// Scene scans for dialog components are throttled to one per DialogScanIntervalMs because
        /// each scan enumerates every active component.
        /// </summary>
        private long _lastDialogScanTicks;
        private const int DialogScanIntervalMs = 300;
        /// <summary>
        /// Speed toggle state seen on the previous poll; ToggleSpeed compares against it to tell
        /// whether the game already flipped the toggle during the same F press.
        /// </summary>
        private bool _hasSpeedStateSnapshot;
        private bool _lastSpeedState;

        /// <summary>
        /// Returns false when there is no visible combat UI, or when the menu or status panel is
        /// open and no earlier hotkey fired; true otherwise. Backspace, J and F are checked before
        /// the sub-panel gate so they still work with those panels open, while H, T and focus
        /// announcements are not.
        /// </summary>
        public bool Tick()
        {
            // Missing or hidden UI clears all state, so the next appearance is treated as a fresh
            // battle.
            Component ui = StoryHudReader.FindFirstActiveComponent("Mortal.Combat.CombatUIManager");
            if (ui == null || !IsVisible(ui.gameObject))
            {
                Reset();
                return false;
            }

            // A different instance id means a new combat UI object, so command, log, dialog and
            // speed state are re-seeded against it.
            int rootId = ui.gameObject.GetInstanceID();
            if (rootId != _lastRootId)
            {
                _lastRootId = rootId;
                _lastCommandKey = string.Empty;
                _lastCommandText = string.Empty;
                // Seeding the snapshot from the log already on screen means only entries added
                // after attaching are spoken.
                Text logText = GetFieldValue(ui, "_logText") as Text;
                _lastLogText = logText != null ? logText.text : string.Empty;
                _lastLogLineCount = CombatAnnouncementText.CountLogEntries(_lastLogText);
                _lastLogProbeTicks = 0;
                // BraveMode is read as a static property off the SystemSettings type; a non-bool
                // result leaves the mode empty and no mode announcement is made.
                object braveMode = GetPropertyValue(FindType("Mortal.Core.SystemSettings"), "BraveMode");
                _battleMode = braveMode is bool ? ((bool)braveMode ? "勇者模式" : "普通模式") : string.Empty;
                if (_battleMode.Length > 0)
                {
                    AccessibilityRuntime.AnnounceQueued(
                        "combat-mode:" + rootId,
                        "决斗，" + _battleMode);
                }

                _lastDialogScanTicks = 0;
                // Snapshot taken on attach so the first F press has a baseline to compare against.
                UpdateSpeedStateSnapshot(ui);
                _dialogTracker.Reset();
                Log("Attach root=" + ObjectName(ui) + " existingLogLines=" + _lastLogLineCount + " rightButtons=menu/status/speed");
            }

            // Log and dialog polling run before any hotkey check, so new text is still queued on a
            // frame where a key is handled.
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
                return false;
            }

            // H variants in precedence order: Shift gives player detail, Alt enemy detail, Ctrl
            // enemy summary, plain H player summary; with Shift and Alt both held, Shift wins.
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

            if (IsTPressed())
            {
                AnnounceRound(manager);
                return true;
            }

            // Reached only when no hotkey fired; refreshing the speed snapshot each such frame
            // keeps the baseline current if the toggle is changed by other means between F
            // presses.
            ObserveSelectedCommand(ui);
            UpdateSpeedStateSnapshot(ui);
            return true;
        }

        /// <summary>
        /// True when the object, or the GameObject of a component, has a CombatActionButton on
        /// itself or any parent (inactive ones included); null or other object types return false.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            Component component = instance as Component;
            GameObject go = instance as GameObject;
            if (component != null)
            {
                go = component.gameObject;
            }

            if (go == null)
            {
                return false;
            }

            Component button = FindParentComponentByType(go, "Mortal.Combat.CombatActionButton");
            return button != null;
        }

        /// <summary>
        /// Clears every tracked value back to its detached default; logging happens only if a root
        /// was attached, so repeated calls while no combat UI exists stay quiet.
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
            _lastLogText = string.Empty;
            _lastLogProbeTicks = 0;
            _battleMode = string.Empty;
            _lastDialogScanTicks = 0;
            _hasSpeedStateSnapshot = false;
            _lastSpeedState = false;
            _dialogTracker.Reset();
        }

        /// <summary>
        /// Speaks a one-line summary for one side. A null manager makes the action lookup return
        /// null, which is logged without any speech.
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
            AccessibilityRuntime.AnnounceReadOnly(
                "combat-character:" + (player ? "player:" : "enemy:") + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Speaks each visible status effect with its description; unlike the summary, a missing
        /// action is spoken as a failure message.
        /// </summary>
        private void AnnounceCharacterDetail(Component ui, object manager, bool player)
        {
            object action = GetPropertyValue(manager, player ? "PlayerAction" : "EnemyAction");
            if (action == null)
            {
                Log("AnnounceCharacterDetail failed side=" + (player ? "player" : "enemy") + " manager=" + ObjectName(manager));
                AccessibilityRuntime.AnnounceReadOnly(
                    "combat-character-detail-missing:" + DateTime.UtcNow.Ticks,
                    player ? "没有读到己方状态详情" : "没有读到敌方状态详情");
                return;
            }

            string sourceSummary;
            List<string> details = ReadVisibleStatusDetails(action, out sourceSummary);
            string text = CombatStatusText.StatusDetail(details);
            Log("AnnounceCharacterDetail side=" + (player ? "player" : "enemy") + " action=" + ObjectName(action) + " detailCount=" + details.Count + " sources=" + sourceSummary + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly(
                "combat-character-detail:" + (player ? "player:" : "enemy:") + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Reads CurrentRounds off the manager and prefixes the mode label when known, giving mode,
        /// a full-width comma, then the round text; an unreadable count produces the not-found
        /// message instead.
        /// </summary>
        private void AnnounceRound(object manager)
        {
            object value = GetPropertyValue(manager, "CurrentRounds");
            string label = value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
            string text = label.Length > 0
                ? "回合数 " + label
                : "没有读到回合数";
            if (_battleMode.Length > 0)
            {
                text = _battleMode + "，" + text;
            }

            Log("AnnounceRound manager=" + ObjectName(manager) + " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly(
                "combat-round:" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Name comes from the action, falling back to its Stat object; any mechanics found are
        /// appended after the base sentence, each joined with a full-width comma.
        /// </summary>
        private string BuildCharacterText(Component ui, object action, bool player)
        {
            object stat = GetPropertyValue(action, "Stat");
            string name = ReadStringProperty(action, "CharacterName");
            if (name.Length == 0)
            {
                name = ReadStringProperty(stat, "CharacterName");
            }

            string hp = FormatCurrentMax(stat, "CurrentHealth", "MaxHealthValue");
            string stamina = FormatCurrentMax(stat, "CurrentStamina", "MaxStamina");
            string staminaLevel = ResolveCombatStaminaLevelText(action);
            string disposition = ResolveDispositionText(stat);
            List<string> statuses = ReadVisibleStatuses(action);
            string actionName = ReadCurrentActionName(ui, action, player);
            string text = CombatAnnouncementText.Character(name, hp, stamina, staminaLevel, disposition, actionName, statuses);
            string[] mechanics = ReadCombatMechanics(stat);
            return mechanics.Length > 0 ? text + "，" + string.Join("，", mechanics) : text;
        }

        /// <summary>
        /// Collects optional combat traits from a stat object, adding each only when the reflected
        /// value has the expected type, so a null stat yields an empty array since every nested
        /// read returns null. A damage cap of 50 adds a 50% entry, while a negative cap such as -1
        /// is left out.
        /// </summary>
        internal static string[] ReadCombatMechanics(object stat)
        {
            List<string> values = new List<string>();
            object fate = GetPropertyValue(GetPropertyValue(stat, "Fate"), "FinalValue");
            object intention = GetPropertyValue(GetPropertyValue(stat, "Intention"), "FinalValue");
            object martial = GetFieldValue(GetPropertyValue(stat, "Data"), "TotalMartial");

            if (fate is int) values.Add("命运 " + fate);
            if (intention is int) values.Add("杀意 " + intention);
            if (martial is int) values.Add("全武学点数 " + martial);
            if (object.Equals(GetPropertyValue(stat, "BlockDefence"), true)) values.Add("防御封锁");
            if (object.Equals(GetPropertyValue(stat, "IgnoreTalkDebuff"), true)) values.Add("免疫嘴攻负面效果");
            if (object.Equals(GetPropertyValue(stat, "IgnoreDamageAbsorb"), true)) values.Add("无视伤害吸收");

            object damageCap = GetPropertyValue(stat, "CurrentMaxDamagePercentCap");
            if (damageCap is int && (int)damageCap >= 0) values.Add("伤害比例上限 " + damageCap + "%");

            return values.ToArray();
        }

        /// <summary>
        /// Calls GetStaminaLevel on the action; a non-int result (missing method or failed call)
        /// logs and returns empty so the caller omits the level.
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
        /// Prefers Data.Disposition and falls back to a Disposition property on the stat itself;
        /// when a level label cannot be resolved the raw number is spoken.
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
        /// Joins current and max as "current/max", e.g. 45 and 100 give "45/100". A max wrapped in
        /// a CombatStatItem is unwrapped to its FinalValue first. With no max only the current
        /// value is returned; with no current the result is empty even if max is known.
        /// </summary>
        private string FormatCurrentMax(object stat, string currentProperty, string maxProperty)
        {
            object current = GetPropertyValue(stat, currentProperty);
            object max = GetPropertyValue(stat, maxProperty);
            if (max != null && max.GetType().FullName == "Mortal.Combat.CombatStatItem")
            {
                max = GetPropertyValue(max, "FinalValue");
            }

            string currentText = current != null ? AccessibleText.Clean(current.ToString()) : string.Empty;
            string maxText = max != null ? AccessibleText.Clean(max.ToString()) : string.Empty;
            return currentText.Length > 0 && maxText.Length > 0
                ? currentText + "/" + maxText
                : currentText;
        }

        /// <summary>
        /// Enumerates the action's private _effects collection, skipping hidden or removed entries
        /// and empty labels, then groups the labels through CombatStatusText.
        /// </summary>
        private List<string> ReadVisibleStatuses(object action)
        {
            List<string> labels = new List<string>();
            IEnumerable effects = GetFieldValue(action, "_effects") as IEnumerable;
            if (effects == null)
            {
                return labels;
            }

            foreach (object effect in effects)
            {
                if (effect == null || !IsVisibleCombatEffect(effect))
                {
                    continue;
                }

                string label = BuildCombatEffectLabel(effect);
                if (label.Length > 0)
                {
                    labels.Add(label);
                }
            }

            return new List<string>(CombatStatusText.GroupEffects(labels));
        }

        /// <summary>
        /// Same filtering as ReadVisibleStatuses but pairs each label with its description;
        /// sourceSummary records where each description came from for the diagnostic log, capped at
        /// 12 entries, and reads "effects=missing" with no collection or "effects=none" when
        /// nothing qualified.
        /// </summary>
        private List<string> ReadVisibleStatusDetails(object action, out string sourceSummary)
        {
            List<string> labels = new List<string>();
            List<string> sourceParts = new List<string>();
            IEnumerable effects = GetFieldValue(action, "_effects") as IEnumerable;
            if (effects == null)
            {
                sourceSummary = "effects=missing";
                return labels;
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
                if (detail.Length > 0)
                {
                    labels.Add(detail);
                    if (sourceParts.Count < 12)
                    {
                        sourceParts.Add(label + "=" + source);
                    }
                }
            }

            sourceSummary = sourceParts.Count > 0 ? string.Join(" | ", sourceParts.ToArray()) : "effects=none";
            return new List<string>(CombatStatusText.GroupEffects(labels));
        }

        /// <summary>
        /// An effect is hidden only when Show is exactly false or IsRemove is exactly true; missing
        /// properties read as null, so such effects count as visible.
        /// </summary>
        private static bool IsVisibleCombatEffect(object effect)
        {
            object show = GetPropertyValue(effect, "Show");
            if (object.Equals(show, false))
            {
                return false;
            }

            return !object.Equals(GetPropertyValue(effect, "IsRemove"), true);
        }

        /// <summary>
        /// Name key comes from GetNameKey, or is built from Key under the CombatSkill/Name/ prefix.
        /// If localization returns nothing or echoes the key back, the raw Key is spoken. Remaining
        /// rounds and display count are passed only when they are ints; otherwise null.
        /// </summary>
        private string BuildCombatEffectLabel(object effect)
        {
            string key = ReadStringProperty(effect, "Key");
            string nameKey = ReadStringMethod(effect, "GetNameKey");
            if (nameKey.Length == 0 && key.Length > 0)
            {
                nameKey = "CombatSkill/Name/" + key;
            }

            string name = ResolveLocalizedText(nameKey);
            if (!IsResolvedLocalizedText(name, nameKey))
            {
                name = key;
            }

            object remain = GetPropertyValue(effect, "RemainRounds");
            object display = GetPropertyValue(effect, "DisplayCount");
            return CombatStatusText.Effect(
                name,
                ReadStringProperty(effect, "Type"),
                remain is int ? (int?)remain : null,
                display is int ? (int?)display : null,
                object.Equals(GetPropertyValue(effect, "Disable"), true));
        }

        /// <summary>
        /// Mirrors the label lookup for descriptions. source ends up as the resolved key,
        /// "unresolved:" plus the raw key, or "missing" when the effect has no key at all;
        /// unresolved descriptions return empty.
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
        /// Prefers the text shown on that side's action info panel (hover text, then normal text),
        /// used only when the panel is active, not faded by its own canvas group and not hidden by
        /// parents. Otherwise falls back to the name of CurrentActionResult, logging when that
        /// fallback supplies text.
        /// </summary>
        private string ReadCurrentActionName(Component ui, object action, bool player)
        {
            Component actionPanel = GetFieldValue(ui, player ? "_playerActionInfoPanel" : "_enemyActionInfoPanel") as Component;
            if (actionPanel != null && IsVisible(actionPanel.gameObject) && IsActionInfoVisible(actionPanel))
            {
                string panel = ReadActiveTextField(actionPanel, "_hoverText");
                if (panel.Length == 0)
                {
                    panel = ReadActiveTextField(actionPanel, "_normalText");
                }

                if (panel.Length > 0)
                {
                    return panel;
                }
            }

            object result = GetPropertyValue(action, "CurrentActionResult");
            string fallback = ReadStringProperty(result, "Name");
            if (fallback.Length > 0)
            {
                Log("ReadCurrentActionName fallback side=" + (player ? "player" : "enemy") + " action=" + ObjectName(action) + " text=" + Preview(fallback));
            }

            return fallback;
        }

        /// <summary>
        /// A panel with no _canvasGroup field counts as visible; one with alpha at or below 0.01
        /// counts as hidden.
        /// </summary>
        private static bool IsActionInfoVisible(Component panel)
        {
            CanvasGroup group = GetFieldValue(panel, "_canvasGroup") as CanvasGroup;
            return group == null || group.alpha > 0.01f;
        }

        /// <summary>
        /// Like ReadTextField but returns text only when the Text or TMP_Text object is active in
        /// the hierarchy, so stale text on a disabled label is ignored.
        /// </summary>
        private static string ReadActiveTextField(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            Text uiText = value as Text;
            if (uiText != null && uiText.gameObject != null && uiText.gameObject.activeInHierarchy)
            {
                return AccessibleText.Clean(uiText.text);
            }

            TMP_Text tmp = value as TMP_Text;
            if (tmp != null && tmp.gameObject != null && tmp.gameObject.activeInHierarchy)
            {
                return AccessibleText.Clean(tmp.text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Announces the action button that holds EventSystem focus, found by walking up from the
        /// selected object. Hiding the action panel clears the last command, so reopening it speaks
        /// the same button again.
        /// </summary>
        private void ObserveSelectedCommand(Component ui)
        {
            if (!IsActionPanelVisible(ui))
            {
                _lastCommandKey = string.Empty;
                _lastCommandText = string.Empty;
                return;
            }

            GameObject go = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            Component actionButton = FindParentComponentByType(go, "Mortal.Combat.CombatActionButton");
            if (actionButton == null)
            {
                return;
            }

            string text = BuildCommandText(actionButton);
            string key = actionButton.gameObject.GetInstanceID().ToString();
            if (text.Length == 0 || (key == _lastCommandKey && text == _lastCommandText))
            {
                return;
            }

            _lastCommandKey = key;
            _lastCommandText = text;
            Log("AnnounceCommand button=" + ObjectName(actionButton) + " selected=" + CurrentSelectedObjectName() + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly(
                "combat-command:" + key + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Name, cost and info labels plus the locked flag are composed into one sentence by
        /// CombatAnnouncementText.
        /// </summary>
        private string BuildCommandText(Component actionButton)
        {
            string name = ReadTextField(actionButton, "_nameText");
            string cost = ReadTextField(actionButton, "_costText");
            string status = ReadTextField(actionButton, "_infoText");
            bool locked = IsCommandLocked(actionButton);

            return CombatAnnouncementText.Command(name, cost, status, locked);
        }

        /// <summary>
        /// Any one signal marks the command locked: _active is false, the button is inactive or not
        /// interactable, or the _disable overlay object is active.
        /// </summary>
        private bool IsCommandLocked(Component actionButton)
        {
            object active = GetFieldValue(actionButton, "_active");
            if (active is bool && !(bool)active) return true;

            Button button = GetFieldValue(actionButton, "_button") as Button;
            if (button != null && (!button.IsActive() || !button.IsInteractable())) return true;

            GameObject disable = GetFieldValue(actionButton, "_disable") as GameObject;
            return disable != null && disable.activeInHierarchy;
        }

        /// <summary>
        /// Polled at most every 250 ms. New entries are computed against the previous count, then
        /// the count is updated before speaking, so each queued key carries the new total plus the
        /// entry's index within this batch. Entries the runtime flags for suppression are logged
        /// and skipped.
        /// </summary>
        private void ProcessCombatLog(Component ui)
        {
            long now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastLogProbeTicks, 250))
            {
                return;
            }

            Text logText = GetFieldValue(ui, "_logText") as Text;
            string text = logText != null ? logText.text : string.Empty;
            if (text == _lastLogText)
            {
                return;
            }

            string[] newEntries = CombatAnnouncementText.GetNewLogEntries(text, _lastLogLineCount);
            _lastLogText = text;
            _lastLogLineCount = CombatAnnouncementText.CountLogEntries(text);
            for (int i = 0; i < newEntries.Length; i++)
            {
                if (AccessibilityRuntime.ShouldSuppressCombatLogEntry(newEntries[i]))
                {
                    Log("SuppressLogDuplicate text=" + Preview(newEntries[i]));
                    continue;
                }

                Log("QueueLog line=" + _lastLogLineCount + " text=" + Preview(newEntries[i]));
                AccessibilityRuntime.AnnounceQueued(
                    "combat-log:" + _lastRootId + ":" + _lastLogLineCount + ":" +
                    i + ":" + DateTime.UtcNow.Ticks,
                    newEntries[i]);
            }
        }

        /// <summary>
        /// Known dialogs on the manager are read first; the scan then looks at every
        /// CombatDialogUI, and the result of the first step only changes the source label used in
        /// logs and keys.
        /// </summary>
        private void ProcessCombatDialogs(object manager)
        {
            bool knownDialogsRead = ProcessKnownCombatDialogs(manager);
            ProcessScannedCombatDialogs(knownDialogsRead);
        }

        /// <summary>
        /// Each call sits before the || so all three dialogs are processed even after one has
        /// already returned true.
        /// </summary>
        private bool ProcessKnownCombatDialogs(object manager)
        {
            if (manager == null)
            {
                return false;
            }

            bool handled = false;
            handled = ProcessCombatDialogComponent(
                GetFieldValue(manager, "_friendDialog") as Component,
                "friend") || handled;
            handled = ProcessCombatDialogComponent(
                GetFieldValue(manager, "_enemyDialog") as Component,
                "enemy") || handled;
            handled = ProcessCombatDialogComponent(
                GetFieldValue(manager, "_narrative") as Component,
                "narrative") || handled;
            return handled;
        }

        /// <summary>
        /// Throttled scan of all active components for CombatDialogUI by exact type name; the same
        /// dialog objects the manager exposes can also appear here and go through the shared
        /// tracker.
        /// </summary>
        private void ProcessScannedCombatDialogs(bool knownDialogsRead)
        {
            long now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastDialogScanTicks, DialogScanIntervalMs))
            {
                return;
            }

            Component[] components = UnityEngine.Object.FindObjectsOfType<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Combat.CombatDialogUI")
                {
                    continue;
                }

                ProcessCombatDialogComponent(component, knownDialogsRead ? "scan-fallback" : "scan");
            }
        }

        /// <summary>
        /// Hidden dialogs are still reported to the tracker with empty text and visible=false, so
        /// it sees them disappear. Visible ones are announced as name plus text when the tracker
        /// accepts the text; returns true only when something was queued.
        /// </summary>
        private bool ProcessCombatDialogComponent(Component component, string source)
        {
            if (component == null || component.gameObject == null)
            {
                return false;
            }

            int instanceId = component.gameObject.GetInstanceID();
            bool visible = IsVisible(component.gameObject);
            if (!visible)
            {
                _dialogTracker.ShouldAnnounce(instanceId, string.Empty, false);
                return false;
            }

            string name = ReadTextField(component, "_nameText");
            string text = ReadTextField(component, "_text");
            string announcement = CombatAnnouncementText.Dialogue(name, text);
            if (!_dialogTracker.ShouldAnnounce(instanceId, announcement, true))
            {
                return false;
            }

            Log("QueueDialog source=" + source + " dialog=" + ObjectName(component) + " text=" + Preview(announcement));
            AccessibilityRuntime.AnnounceQueued(
                "combat-dialog:" + source + ":" + instanceId + ":" +
                DateTime.UtcNow.Ticks,
                announcement);
            return true;
        }

        /// <summary>
        /// The action panel counts only when visible through its parents and its own canvas group
        /// (if any) is both shown and interactable.
        /// </summary>
        private bool IsActionPanelVisible(Component ui)
        {
            Component actionPanel = GetFieldValue(ui, "_actionPanel") as Component;
            return actionPanel != null && IsVisible(actionPanel.gameObject) && IsInteractableCanvas(actionPanel.gameObject);
        }

        /// <summary>
        /// True when either the menu or status panel is open by the same visibility rules; Tick
        /// then stops handling H, T and focus announcements.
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
        /// Checks only the object's own CanvasGroup; none means interactable, otherwise alpha must
        /// exceed 0.01 and interactable must be set.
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
        /// Reads the static Instance property of CombatManager; null when the type is not loaded or
        /// the property read fails.
        /// </summary>
        private static object GetCombatManager()
        {
            Type type = FindType("Mortal.Combat.CombatManager");
            return GetPropertyValue(type, "Instance");
        }

        /// <summary>
        /// Each key check accepts either the legacy Input manager or the Input System keyboard, so
        /// it works with whichever backend reports the press; letters use pressed-this-frame edges.
        /// </summary>
        private static bool IsHPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.H) || (keyboard != null && keyboard.hKey.wasPressedThisFrame);
        }

        private static bool IsTPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.T) || (keyboard != null && keyboard.tKey.wasPressedThisFrame);
        }

        private static bool IsJPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.J) || (keyboard != null && keyboard.jKey.wasPressedThisFrame);
        }

        private static bool IsFPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.F) || (keyboard != null && keyboard.fKey.wasPressedThisFrame);
        }

        private static bool IsBackspacePressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.Backspace) || (keyboard != null && keyboard.backspaceKey.wasPressedThisFrame);
        }

        /// <summary>
        /// Modifiers use held state rather than pressed-this-frame, so they only need to be down
        /// when H is pressed.
        /// </summary>
        private static bool IsControlPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                (keyboard != null && (keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed));
        }

        private static bool IsShiftPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ||
                (keyboard != null && (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed));
        }

        private static bool IsAltPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) ||
                (keyboard != null && (keyboard.leftAltKey.isPressed || keyboard.rightAltKey.isPressed));
        }

        /// <summary>
        /// Refused with a spoken message when there is no manager or EnableHotKey is exactly false;
        /// a missing or non-bool EnableHotKey does not block. Otherwise Giveup is invoked on the
        /// combat UI by reflection and the surrender text is spoken.
        /// </summary>
        private void SurrenderCombat(Component ui, object manager)
        {
            if (manager == null)
            {
                Log("Backspace surrender ignored; CombatManager missing. ui=" + ObjectName(ui));
                AccessibilityRuntime.AnnounceReadOnly(
                    "combat-surrender-missing:" + DateTime.UtcNow.Ticks,
                    "当前不能认输");
                return;
            }

            object enabled = GetPropertyValue(manager, "EnableHotKey");
            if (enabled is bool && !(bool)enabled)
            {
                Log("Backspace surrender ignored; EnableHotKey=false. ui=" + ObjectName(ui));
                AccessibilityRuntime.AnnounceReadOnly(
                    "combat-surrender-disabled:" + DateTime.UtcNow.Ticks,
                    "当前不能认输");
                return;
            }

            Log(
                "Backspace surrender invoking CombatUIManager.Giveup ui=" + ObjectName(ui) +
                " manager=" + ObjectName(manager) + " menuOpen=" + IsToggleOn(ui, "_menuButtonToggle") +
                " statusOpen=" + IsToggleOn(ui, "_statusButtonToggle"));
            InvokeMethod(ui, "Giveup");
            AccessibilityRuntime.AnnounceReadOnly(
                "combat-surrender:" + DateTime.UtcNow.Ticks,
                CombatAnnouncementText.Surrender());
        }

        /// <summary>
        /// Flips the status toggle by setting isOn directly, which in Unity raises the toggle's
        /// onValueChanged when the value changes, then speaks the new open or closed state.
        /// </summary>
        private void ToggleStatusPanel(Component ui, object manager)
        {
            if (!CanUseCombatHotkey(ui, manager, false))
            {
                Log(
                    "J ignored for combat status. menuOpen=" + IsToggleOn(ui, "_menuButtonToggle") +
                    " enableHotKey=" + GetPropertyValue(manager, "EnableHotKey"));
                return;
            }

            Toggle toggle = GetFieldValue(ui, "_statusButtonToggle") as Toggle;
            if (toggle == null)
            {
                Log("J failed; _statusButtonToggle missing.");
                return;
            }

            toggle.isOn = !toggle.isOn;
            string text = toggle.isOn ? "战斗状态已打开" : "战斗状态已关闭";
            Log("J toggled combat status isOn=" + toggle.isOn);
            AccessibilityRuntime.AnnounceReadOnly(
                "combat-status-toggle:" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Worked case: the snapshot says off, and the toggle already reads on during this F press,
        /// so the game's own handling flipped it and it is only announced. If both agree, the
        /// toggle is submitted through the EventSystem as a UI press would be, or its isOn is
        /// flipped directly when no EventSystem exists. The snapshot is refreshed afterwards so the
        /// next press compares against the final state.
        /// </summary>
        private void ToggleSpeed(Component ui, object manager)
        {
            if (!CanUseCombatHotkey(ui, manager, true))
            {
                Log(
                    "F ignored for combat speed. menuOpen=" + IsToggleOn(ui, "_menuButtonToggle") +
                    " enableHotKey=" + GetPropertyValue(manager, "EnableHotKey"));
                return;
            }

            Toggle toggle = GetFieldValue(ui, "_speedButtonToggle") as Toggle;
            if (toggle == null)
            {
                Log("F failed; _speedButtonToggle missing.");
                return;
            }

            bool beforeSnapshot = _hasSpeedStateSnapshot ? _lastSpeedState : toggle.isOn;
            bool beforeNative = toggle.isOn;
            bool nativeAlreadyChanged = _hasSpeedStateSnapshot && beforeNative != _lastSpeedState;
            bool submitted = false;
            if (!nativeAlreadyChanged)
            {
                submitted = SubmitToggle(toggle);
                if (!submitted)
                {
                    toggle.isOn = !toggle.isOn;
                }
            }

            UpdateSpeedStateSnapshot(ui);
            string text = CombatSpeedText.State(toggle.isOn);
            Log(
                "F toggled combat speed beforeSnapshot=" + beforeSnapshot +
                " beforeAction=" + beforeNative +
                " nativeAlreadyChanged=" + nativeAlreadyChanged +
                " clicked=" + submitted +
                " final=" + toggle.isOn);
            AccessibilityRuntime.AnnounceReadOnly(
                "combat-speed-toggle:" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// A missing toggle clears the snapshot flag, so ToggleSpeed then treats the toggle's
        /// current value as its before state.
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
        /// Selects the toggle, moving UI focus to it, then sends a submit event, which a Unity
        /// Toggle handles by flipping itself and running its listeners. Returns false only when the
        /// toggle or the EventSystem is missing.
        /// </summary>
        private static bool SubmitToggle(Toggle toggle)
        {
            EventSystem system = EventSystem.current;
            if (toggle == null || system == null)
            {
                return false;
            }

            toggle.Select();
            ExecuteEvents.Execute(
                toggle.gameObject,
                new BaseEventData(system),
                ExecuteEvents.submitHandler);
            return true;
        }

        /// <summary>
        /// Blocks a hotkey when EnableHotKey is exactly false or the menu toggle is on.
        /// </summary>
        private static bool CanUseCombatHotkey(Component ui, object manager, bool allowStatusOpen)
        {
            object enabled = GetPropertyValue(manager, "EnableHotKey");
            if (enabled is bool && !(bool)enabled)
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
        /// A missing field or non-Toggle value counts as off.
        /// </summary>
        private static bool IsToggleOn(Component ui, string fieldName)
        {
            Toggle toggle = GetFieldValue(ui, fieldName) as Toggle;
            return toggle != null && toggle.isOn;
        }

        /// <summary>
        /// Searches the object itself and then its parents, inactive ones included, matching the
        /// exact full type name, so subclasses of the named type do not match.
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
        /// Visible means active in the hierarchy and no active CanvasGroup on the object or any
        /// parent has alpha at or below 0.01; a group on an inactive object is not counted.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }

            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int j = 0; j < groups.Length; j++)
            {
                if (groups[j] != null && groups[j].gameObject.activeInHierarchy && groups[j].alpha <= 0.01f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads either a legacy Text or a TMP_Text field, regardless of whether the label is
        /// active, and returns cleaned text or empty.
        /// </summary>
        private static string ReadTextField(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            Text uiText = value as Text;
            if (uiText != null)
            {
                return AccessibleText.Clean(uiText.text);
            }

            TMP_Text tmp = value as TMP_Text;
            return tmp != null ? AccessibleText.Clean(tmp.text) : string.Empty;
        }

        /// <summary>
        /// Cleaned ToString of the property value; empty for a null instance, missing property or
        /// null value.
        /// </summary>
        private static string ReadStringProperty(object instance, string propertyName)
        {
            object value = GetPropertyValue(instance, propertyName);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        private static string ReadStringMethod(object instance, string methodName)
        {
            object value = InvokeMethod(instance, methodName);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        /// <summary>
        /// Walks up the base types because GetField on a derived type does not return private
        /// fields declared on its ancestors. A null instance, missing field or throwing read all
        /// give null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(
                    fieldName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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
        /// Accepts either an instance or a Type; with a Type the property is read with a null
        /// target, which is how static properties such as Instance are reached. Failures give null
        /// rather than throwing.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type ?? (instance != null ? instance.GetType() : null);
            object target = instance is Type ? null : instance;
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(
                    propertyName,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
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
        /// Resolves a key through the LocaleResolver on the LocalizationManager singleton; an empty
        /// key, missing type or failed call gives empty.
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

            object manager = GetPropertyValue(managerType, "Instance");
            object resolver = GetPropertyValue(manager, "LocaleResolver");
            object value = InvokeMethod(resolver, "GetString", key);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        /// <summary>
        /// Treats an empty result, or one equal to the key itself, as not translated.
        /// </summary>
        private static bool IsResolvedLocalizedText(string text, string key)
        {
            string cleanedText = AccessibleText.Clean(text);
            string cleanedKey = AccessibleText.Clean(key);
            return cleanedText.Length > 0 && cleanedText != cleanedKey;
        }

        /// <summary>
        /// Same Type-or-instance convention as GetPropertyValue; a missing method, a thrown
        /// exception and a void return all produce null.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            Type type = instance as Type ?? (instance != null ? instance.GetType() : null);
            object target = instance is Type ? null : instance;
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
        /// Picks the first method with the given name whose parameter count equals the argument
        /// count and whose parameter types accept each non-null argument; a null argument matches
        /// any parameter. A boxed int matches an int parameter because IsInstanceOfType is true for
        /// it.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string methodName, object[] args)
        {
            MethodInfo[] methods = type.GetMethods(
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                if (method == null || method.Name != methodName)
                {
                    continue;
                }

                ParameterInfo[] parameters = method.GetParameters();
                int argCount = args != null ? args.Length : 0;
                if (parameters.Length != argCount)
                {
                    continue;
                }

                bool matches = true;
                for (int j = 0; j < parameters.Length; j++)
                {
                    if (args[j] != null && !parameters[j].ParameterType.IsInstanceOfType(args[j]))
                    {
                        matches = false;
                        break;
                    }
                }

                if (matches)
                {
                    return method;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a raw stat value to its level label: the enum name is parsed into GameStatType, the
        /// player's stat item gives Max and its LevelText array, and GameStatUtils.GetGameStatLevel
        /// picks an index. With a five-entry array, an index of -1 or 5 is rejected. The label is
        /// localized under the StatLevel/ prefix, falling back to the raw label text.
        /// </summary>
        private static string ResolveGameStatLevelText(string enumName, int value)
        {
            Type enumType = FindType("Mortal.Core.GameStatType");
            Type dataType = FindType("Mortal.Core.PlayerStatManagerData");
            Type utilsType = FindType("Mortal.Core.GameStatUtils");
            if (enumType == null || dataType == null || utilsType == null)
            {
                return string.Empty;
            }

            object enumValue;
            try
            {
                enumValue = Enum.Parse(enumType, enumName);
            }
            catch
            {
                return string.Empty;
            }

            object playerData = GetPropertyValue(dataType, "Instance");
            object stats = GetPropertyValue(playerData, "Stats");
            object statItem = InvokeMethod(stats, "Get", enumValue);
            object max = GetPropertyValue(statItem, "Max");
            object levels = GetPropertyValue(statItem, "LevelText");
            Array array = levels as Array;
            if (!(max is int) || array == null || array.Length == 0)
            {
                return string.Empty;
            }

            object index = InvokeMethod(utilsType, "GetGameStatLevel", value, (int)max, array.Length);
            if (!(index is int))
            {
                return string.Empty;
            }

            int level = (int)index;
            if (level < 0 || level >= array.Length)
            {
                return string.Empty;
            }

            object label = array.GetValue(level);
            string levelText = label != null ? AccessibleText.Clean(label.ToString()) : string.Empty;
            if (levelText.Length == 0)
            {
                return string.Empty;
            }

            string localized = ResolveLocalizedText("StatLevel/" + levelText);
            return IsResolvedLocalizedText(localized, "StatLevel/" + levelText) ? localized : levelText;
        }

        /// <summary>
        /// Returns the first loaded assembly's type with that full name, or null when none defines
        /// it; names must be namespace-qualified.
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
        /// Prefixes every diagnostic line with the class name so its entries can be filtered in the
        /// shared log.
        /// </summary>
        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("CombatNavigator " + message);
        }

        private static string CurrentSelectedObjectName()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.currentSelectedGameObject == null)
            {
                return "<null>";
            }

            GameObject go = system.currentSelectedGameObject;
            return go.name + "#" + go.GetInstanceID();
        }

        /// <summary>
        /// Unity objects give name#id, other values their full type name, null gives
        /// "&lt;null&gt;". A destroyed Unity object compares equal to null under Unity's overloaded
        /// operator, so it is reported by its type name instead.
        /// </summary>
        private static string ObjectName(object value)
        {
            UnityEngine.Object obj = value as UnityEngine.Object;
            if (obj != null)
            {
                return obj.name + "#" + obj.GetInstanceID();
            }

            Component component = value as Component;
            if (component != null && component.gameObject != null)
            {
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
            }

            return value == null ? "<null>" : value.GetType().FullName;
        }

        /// <summary>
        /// Cleans the text and cuts it to its first 80 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            return cleaned.Length > 80 ? cleaned.Substring(0, 80) : cleaned;
        }
    }
}
