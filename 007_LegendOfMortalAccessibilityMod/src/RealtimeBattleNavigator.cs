/*
 * Gives keyboard control and spoken feedback for the realtime battle scene. Each Tick finds the
 * active Mortal.Battle.GameLevelManager by reflection and hands the frame to exactly one mode: the
 * key-binding panel, the pre-battle ready panel with its region/item cursor, the game-over
 * announcement, a waiting state, or live battle. Live battle runs automatic announcements (money,
 * dialog panels, boundaries, obstacles) and then single-key hotkeys. All game members are reached
 * through the string-named reflection helpers near the end, which return null or Missing.Value
 * instead of throwing. Cursors, snapshots and throttle timestamps live in instance fields; Tick
 * clears most of them when the manager instance changes, and Reset clears them when no manager is
 * active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class RealtimeBattleNavigator
    {
        /// <summary>
        /// Intervals in milliseconds handed to RuntimeScanPolicy.TryMarkProbe, one for each costly
        /// scene search (manager lookup, speech panels, boundary check, Shift skill guard,
        /// key-binding panel), so these searches are not repeated on every frame.
        /// </summary>
        private const int ManagerProbeIntervalMs = 250;
        private const int PanelScanIntervalMs = 300;
        private const int BoundaryScanIntervalMs = 250;
        private const int SkillGuardScanIntervalMs = 250;
        private const int KeyboardPanelProbeIntervalMs = 250;

        /// <summary>
        /// Manager found by the last successful search; it is reused without a new search for as
        /// long as its GameObject stays active in the hierarchy.
        /// </summary>
        private Component _cachedManager;
        /// <summary>
        /// Key-binding panel found by the last probe; it is reused while IsVisible still holds for
        /// it.
        /// </summary>
        private Component _cachedKeyboardPanel;
        /// <summary>
        /// Dedup keys of the form "instanceId:text" for speech-panel texts already queued.
        /// ProcessBattlePanels caps the list at 48 and drops the oldest entry first.
        /// </summary>
        private readonly List<string> _recentPanelTexts = new List<string>();
        /// <summary>
        /// Original _active flag of each Mortal.Battle.SkillButton, keyed by GameObject instance
        /// id. It is captured only the first time the Shift guard touches that button, so later
        /// scans cannot overwrite it with the forced false value, and RestoreSkillHotkeys writes it
        /// back.
        /// </summary>
        private readonly Dictionary<int, bool> _skillActiveSnapshot = new Dictionary<int, bool>();
        /// <summary>
        /// Original enabled state of each skill button's _inputAction, keyed like
        /// _skillActiveSnapshot. RestoreSkillHotkeys re-enables only the actions recorded here as
        /// true.
        /// </summary>
        private readonly Dictionary<int, bool> _skillInputEnabledSnapshot = new Dictionary<int, bool>();
        /// <summary>
        /// Ready-panel SetSkillButton components indexed by slot number 1-4 (Q, W, E, R). Index 0
        /// is never filled because slots are 1-based, which is why the array has five entries.
        /// </summary>
        private readonly Component[] _readySetSkillButtonsBySlot = new Component[5];
        /// <summary>
        /// Index into the sorted list from CollectTargets; -1 means no target chosen yet. It is
        /// reset whenever the type filter or the manager changes.
        /// </summary>
        private int _targetIndex = -1;
        /// <summary>
        /// Target type filter cycled by M; the value "全部" makes MatchesTypeFilter accept every
        /// type.
        /// </summary>
        private string _targetType = "全部";
        private int _lastRootId = 0;
        private int _readyRegionIndex = 0;
        private int _readyItemIndex = 0;
        private int _keyboardItemIndex = 0;
        /// <summary>
        /// _lastReadyRootId goes into announcement keys, while _cachedReadyRootId records which
        /// ready panel _cachedReadyRegions was built for. Setting the latter to 0 forces
        /// TickReadyPanel to rebuild on the next tick.
        /// </summary>
        private int _lastReadyRootId = 0;
        private int _cachedReadyRootId = 0;
        /// <summary>
        /// Instance id of the key-binding panel currently attached. While it is nonzero,
        /// ShouldSearchKeyboardPanel keeps the panel search running every tick.
        /// </summary>
        private int _lastKeyboardPanelId = 0;
        /// <summary>
        /// Instance id of the game-over panel already announced, so each panel instance is spoken
        /// once.
        /// </summary>
        private int _lastGameOverRootId = 0;
        /// <summary>
        /// Money total at the previous ProcessMoney call. It only means something once
        /// _hasMoneySnapshot is true.
        /// </summary>
        private int _lastMoney = 0;
        private bool _hasMoneySnapshot;
        /// <summary>
        /// True while the Shift guard has forced skill buttons inactive.
        /// ReadOriginalSkillButtonActive then reads the snapshot instead of the live flag.
        /// </summary>
        private bool _shiftGuardActive;
        /// <summary>
        /// Player position at the previous boundary scan, compared with the current one to infer
        /// that movement is blocked.
        /// </summary>
        private Vector3 _lastPlayerPosition;
        /// <summary>
        /// Single timestamp shared by ShouldLogThrottled and LogReadyTransitionThrottled, so
        /// together they emit at most about one throttled diagnostic per second.
        /// </summary>
        private long _lastDiagnosticTicks;
        private long _lastBoundaryTicks;
        private long _lastObstacleTicks;
        private long _lastPanelScanTicks;
        private long _lastBoundaryScanTicks;
        private long _lastKeyDiagnosticTicks;
        /// <summary>
        /// Tick deadline up to which the key-binding panel is searched for even though none is
        /// attached; 0 means no watch is armed. SubmitReadyItem sets it 4 s ahead and a keyboard
        /// save sets it 2 s ahead.
        /// </summary>
        private long _keyboardPanelWatchUntilTicks;
        private long _lastKeyboardPanelSearchTicks;
        private long _lastManagerSearchTicks;
        private long _lastSkillGuardScanTicks;
        private long _lastSuppressedPanelTicks;
        /// <summary>
        /// Manager instance id whose input bindings have already been logged, so
        /// LogInputBindingsOnce writes once per battle.
        /// </summary>
        private int _lastBindingSnapshotRootId;
        /// <summary>
        /// True while SynchronizeRawMoveInput has written its own value into the controller's
        /// _moveDelta.
        /// </summary>
        private bool _rawMoveFallbackActive;
        /// <summary>
        /// Set when a ready skill slot is submitted. The next skill-list submit assigns into that
        /// slot and then clears this flag.
        /// </summary>
        private bool _readySkillSettingMode;
        /// <summary>
        /// Makes the next ready-panel rebuild skip its spoken summary once, so a summary does not
        /// follow every skill assignment.
        /// </summary>
        private bool _suppressReadySummaryOnce;
        /// <summary>
        /// Slot text, button, skill panel and player-slot snapshot captured by SubmitReadySkillSlot
        /// and consumed by SubmitReadySkillListItem. All four are cleared after a successful
        /// assignment or a reset.
        /// </summary>
        private string _readySetSkillSlotText = string.Empty;
        private Component _readySetSkillButton;
        private Component _readyBattleSkillPanel;
        private string[] _readySkillBeforeSlotSnapshot;
        /// <summary>
        /// Last boundary phrase spoken; the same phrase is spoken again only after 2 s.
        /// </summary>
        private string _lastBoundaryText = string.Empty;
        private string _lastObstacleText = string.Empty;
        /// <summary>
        /// Regions built for the ready panel identified by _cachedReadyRootId. The list instance is
        /// replaced on rebuild and cleared on invalidation.
        /// </summary>
        private List<ReadyRegion> _cachedReadyRegions = new List<ReadyRegion>();

        /// <summary>
        /// Runs one frame of navigation. It returns false only when no active manager exists, after
        /// calling Reset; otherwise it returns true. Checks run in priority order: key-binding
        /// panel, ready panel, game over, not-yet-ready, entry ReadyState, then live battle. Every
        /// hotkey branch returns, so at most one hotkey action happens per tick.
        /// </summary>
        public bool Tick()
        {
            var manager = FindActiveGameLevelManager();
            // A missing or inactive manager means the battle is gone, so all state is cleared and
            // the caller learns that the navigator did nothing.
            if (manager == null || manager.gameObject == null || !manager.gameObject.activeInHierarchy)
            {
                Reset();
                return false;
            }

            var rootId = manager.gameObject.GetInstanceID();
            // A different manager instance means a new battle. Cursors, caches and snapshots from
            // the previous one are dropped here, and clearing _hasMoneySnapshot makes the first
            // money reading a silent baseline.
            if (rootId != _lastRootId)
            {
                _lastRootId = rootId;
                _targetIndex = -1;
                _targetType = "全部";
                _readyRegionIndex = 0;
                _readyItemIndex = 0;
                _keyboardItemIndex = 0;
                _lastReadyRootId = 0;
                _cachedReadyRootId = 0;
                _lastKeyboardPanelId = 0;
                _lastGameOverRootId = 0;
                _hasMoneySnapshot = false;
                _lastKeyDiagnosticTicks = 0;
                _keyboardPanelWatchUntilTicks = 0;
                _lastKeyboardPanelSearchTicks = 0;
                _cachedKeyboardPanel = null;
                _lastSuppressedPanelTicks = 0;
                _lastBindingSnapshotRootId = 0;
                _rawMoveFallbackActive = false;
                _readySkillSettingMode = false;
                _suppressReadySummaryOnce = false;
                _readySetSkillSlotText = string.Empty;
                _readySetSkillButton = null;
                _readyBattleSkillPanel = null;
                _readySkillBeforeSlotSnapshot = null;
                ClearReadySetSkillButtonCache();
                _cachedReadyRegions.Clear();
                _recentPanelTexts.Clear();
                // Seeds the obstacle baseline with the new battle's position, so the first
                // boundary scan does not compare against a position from an earlier battle.
                _lastPlayerPosition = GetPlayerPosition(manager);
                Log("Attach root=" + ObjectName(manager));
            }

            // Read once here because both the ready-panel check and TickReadyPanel need it.
            var readyPanel = GetFieldValue(manager, "_readyPanel") as Component;

            // The key-binding panel is searched for before the ready panel because it opens on top
            // of it. Searching only while attached or during the armed watch window avoids a scene
            // scan on every frame.
            if (ShouldSearchKeyboardPanel())
            {
                var keyboardPanel = FindKeyboardBindingPanelForTick();
                if (keyboardPanel != null)
                {
                    TickKeyboardBindingPanel(keyboardPanel);
                    return true;
                }

                // The attached panel has closed. Clearing the ready cache makes the next ready
                // tick rebuild its regions, whose slot texts include key labels that may have just
                // changed.
                if (_lastKeyboardPanelId != 0)
                {
                    Log("Keyboard panel closed; ready cache invalidated.");
                    _lastKeyboardPanelId = 0;
                    _cachedKeyboardPanel = null;
                    _cachedReadyRootId = 0;
                    _cachedReadyRegions.Clear();
                }
            }

            if (IsReadyPanelActive(manager, readyPanel))
            {
                TickReadyPanel(manager, readyPanel);
                return true;
            }

            if (IsGameOverPanelActive(manager))
            {
                ProcessGameOver(manager);
                return true;
            }

            var ready = GetPropertyValue(manager, "IsReady");
            // IsReady blocks only when it reads as a bool false; if the property is missing, this
            // check does not block.
            if (ready is bool && !(bool)ready)
            {
                LogThrottled("Waiting for realtime battle ready. root=" + ObjectName(manager));
                return true;
            }

            // While the player state machine is in its entry ReadyState, scanners and hotkeys stay
            // suspended and only a throttled diagnostic is written.
            if (IsPlayerInEntryReadyState(manager))
            {
                LogReadyTransitionThrottled(manager);
                return true;
            }

            // Automatic announcements and the Shift guard run before hotkeys, so the guard has
            // disabled skill buttons before Shift+Q/W/E/R is read below.
            ProcessAutomaticAnnouncements(manager);
            GuardSkillHotkeysWhenShiftHeld();

            // Backspace is checked before the pause test, so surrender is still reachable while
            // the game is paused.
            if (IsBackspacePressed())
            {
                SurrenderBattle(manager);
                return true;
            }

            var paused = GetPropertyValue(manager, "IsPause");
            if (paused is bool && (bool)paused)
            {
                LogThrottled("Battle paused; realtime hotkeys suspended.");
                return true;
            }

            LogInputBindingsOnce(manager);
            LogRawBattleKeysIfPressed(manager);

            // Ctrl+H must be tested before plain H, because IsHPressed is also true when Control
            // is held.
            if (IsHPressed() && IsControlPressed())
            {
                AnnounceBattleSummary(manager);
                return true;
            }

            if (IsHPressed())
            {
                AnnouncePlayer(manager);
                return true;
            }

            if (IsVPressed())
            {
                AnnouncePosition(manager);
                return true;
            }

            if (IsUPressed())
            {
                ToggleDamageAnnouncements();
                return true;
            }

            if (IsTPressed())
            {
                AnnounceTimeAndMoney(manager);
                return true;
            }

            // ReadShiftSkillKey returns an empty string unless Shift is held together with Q, W, E
            // or R.
            var skillKey = ReadShiftSkillKey();
            if (skillKey.Length > 0)
            {
                AnnounceSkillSlot(skillKey);
                return true;
            }

            if (IsMPressed())
            {
                // Changing the type filter resets the index to -1, so the next G or F starts from
                // the ends of the new list instead of an index from the old one.
                _targetType = RealtimeBattleTargetCursor.MoveType(_targetType, 1);
                _targetIndex = -1;
                Log("Target type changed type=" + _targetType);
                AccessibilityRuntime.AnnounceReadOnly("realtime-target-type:" + DateTime.UtcNow.Ticks, "目标类型 " + _targetType);
                return true;
            }

            if (IsGPressed())
            {
                MoveTarget(manager, 1);
                return true;
            }

            if (IsFPressed())
            {
                MoveTarget(manager, -1);
                return true;
            }

            if (IsYPressed())
            {
                AnnounceCurrentTarget(manager);
                return true;
            }

            if (IsJPressed())
            {
                AnnounceCurrentTargetDetails(manager);
                return true;
            }

            // Periodic idle diagnostic, written at most about once per second through the shared
            // throttle.
            if (ShouldLogThrottled())
            {
                var playerController = GetFieldValue(manager, "_playerController");
                Log(
                    "Idle tick root=" + ObjectName(manager) +
                    " targetType=" + _targetType +
                    " targetIndex=" + _targetIndex +
                    " actions=" + ReadPlayerActionState(manager) +
                    " actionMove=" + FormatVector2(ReadMoveActionValue(playerController)) +
                    " rawMove=" + FormatVector2(ReadRawMoveInput(playerController)) +
                    " keys=" + ReadRawKeyState() +
                    " playerState=" + ReadPlayerBattleState(manager) +
                    " move=" + FormatVector(ReadPlayerMoveInput(manager)) +
                    " player=" + FormatVector(GetPlayerPosition(manager)) +
                    " positionState=" + ReadPlayerPositionState(manager));
            }

            return true;
        }

        /// <summary>
        /// Returns the cached manager while it stays active. Otherwise a new scene search runs only
        /// when RuntimeScanPolicy.TryMarkProbe allows it for ManagerProbeIntervalMs; when the probe
        /// is declined, null comes back and Tick treats the battle as absent for that frame.
        /// </summary>
        private Component FindActiveGameLevelManager()
        {
            if (_cachedManager != null &&
                _cachedManager.gameObject != null &&
                _cachedManager.gameObject.activeInHierarchy)
            {
                return _cachedManager;
            }

            var now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(
                now,
                ref _lastManagerSearchTicks,
                ManagerProbeIntervalMs))
            {
                return null;
            }

            _cachedManager = StoryHudReader.FindFirstActiveComponent("Mortal.Battle.GameLevelManager");
            return _cachedManager;
        }

        /// <summary>
        /// Clears every per-battle field. It writes a log line only if a battle had been attached.
        /// </summary>
        public void Reset()
        {
            if (_lastRootId != 0)
            {
                Log("Reset");
            }

            // Must run before the snapshots are cleared, so skill buttons disabled by the Shift
            // guard get their original _active flag and input state back.
            RestoreSkillHotkeys();
            _cachedManager = null;
            _lastRootId = 0;
            _targetIndex = -1;
            _targetType = "全部";
            _readyRegionIndex = 0;
            _readyItemIndex = 0;
            _keyboardItemIndex = 0;
            _lastReadyRootId = 0;
            _cachedReadyRootId = 0;
            _lastKeyboardPanelId = 0;
            _lastGameOverRootId = 0;
            _lastMoney = 0;
            _hasMoneySnapshot = false;
            _lastBoundaryText = string.Empty;
            _lastObstacleText = string.Empty;
            _lastPanelScanTicks = 0;
            _lastBoundaryScanTicks = 0;
            _lastKeyDiagnosticTicks = 0;
            _keyboardPanelWatchUntilTicks = 0;
            _lastKeyboardPanelSearchTicks = 0;
            _lastManagerSearchTicks = 0;
            _lastSkillGuardScanTicks = 0;
            _lastSuppressedPanelTicks = 0;
            _lastBindingSnapshotRootId = 0;
            _rawMoveFallbackActive = false;
            _readySkillSettingMode = false;
            _suppressReadySummaryOnce = false;
            _readySetSkillSlotText = string.Empty;
            _readySetSkillButton = null;
            _readyBattleSkillPanel = null;
            _readySkillBeforeSlotSnapshot = null;
            ClearReadySetSkillButtonCache();
            _cachedKeyboardPanel = null;
            _cachedReadyRegions.Clear();
            _recentPanelTexts.Clear();
        }

        /// <summary>
        /// True while a key-binding panel is attached, or while the watch deadline armed by a
        /// ready-panel or keyboard submit has not passed.
        /// </summary>
        private bool ShouldSearchKeyboardPanel()
        {
            var now = DateTime.UtcNow.Ticks;
            return _lastKeyboardPanelId != 0 ||
                (_keyboardPanelWatchUntilTicks != 0 && now <= _keyboardPanelWatchUntilTicks);
        }

        /// <summary>
        /// Reuses the cached panel while it is visible. Otherwise it scans the scene for a visible
        /// Mortal.Core.KeyboradBindingPanel at most once per KeyboardPanelProbeIntervalMs, and
        /// returns null between probes.
        /// </summary>
        private Component FindKeyboardBindingPanelForTick()
        {
            if (_cachedKeyboardPanel != null &&
                _cachedKeyboardPanel.gameObject != null &&
                IsVisible(_cachedKeyboardPanel.gameObject))
            {
                return _cachedKeyboardPanel;
            }

            _cachedKeyboardPanel = null;
            var now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(
                now,
                ref _lastKeyboardPanelSearchTicks,
                KeyboardPanelProbeIntervalMs))
            {
                return null;
            }

            _cachedKeyboardPanel = FindVisibleKeyboardBindingPanel();
            return _cachedKeyboardPanel;
        }

        /// <summary>
        /// Handles one frame of the pre-battle ready panel. It rebuilds the region list when the
        /// panel instance changes or the cache was invalidated, announces a summary, clamps the
        /// cursor, and then acts on at most one of Left, Right, Up, Down or Space.
        /// </summary>
        private void TickReadyPanel(Component manager, Component readyPanel)
        {
            // Switches off the start button's Mortal.Core.InputButton hotkey through its
            // SetActive(false) on every tick, before any navigation is handled.
            DisableReadyStartInputHotkey(readyPanel);
            var rootId = readyPanel.gameObject.GetInstanceID();
            // The build time is measured in milliseconds only for the diagnostic line.
            if (_cachedReadyRootId != rootId)
            {
                var readyState = ReadReadyTransitionState(manager);
                var buildStarted = DateTime.UtcNow;
                var buildTicks = buildStarted.Ticks;
                var regions = BuildReadyRegions(manager, readyPanel);
                var buildMs = (DateTime.UtcNow.Ticks - buildTicks) / TimeSpan.TicksPerMillisecond;
                // With no regions the cache stays invalid, so the build is retried on the next
                // tick.
                if (regions.Count == 0)
                {
                    LogThrottled("ReadyPanel active but no regions. panel=" + ObjectName(readyPanel) + " state=" + readyState + " buildMs=" + buildMs);
                    return;
                }

                _cachedReadyRootId = rootId;
                _lastReadyRootId = rootId;
                // After a rebuild in skill-setting mode the cursor goes back to the skill list
                // region. FindReadyRegionIndex returns -1 when that region is absent, which the
                // next check turns into 0.
                _readyRegionIndex = _readySkillSettingMode ?
                    FindReadyRegionIndex(regions, "技能列表") :
                    0;
                if (_readyRegionIndex < 0)
                {
                    _readyRegionIndex = 0;
                }
                _readyItemIndex = 0;
                _cachedReadyRegions = regions;
                var summary = BuildReadySummary(manager, regions);
                Log("Ready attach panel=" + ObjectName(readyPanel) + " regions=" + regions.Count + " buildMs=" + buildMs + " state=" + readyState + " summary=" + Preview(summary));
                // A rebuild caused by InvalidateReadyCache(suppressSummary: true) after a skill
                // assignment skips the summary exactly once, then clears the flag.
                if (_suppressReadySummaryOnce)
                {
                    Log("Ready summary suppressed once after interactive skill setting.");
                    _suppressReadySummaryOnce = false;
                }
                else if (summary.Length > 0)
                {
                    AccessibilityRuntime.AnnounceQueued("realtime-ready-summary:" + rootId + ":" + DateTime.UtcNow.Ticks, summary);
                }
            }

            var regionsNow = _cachedReadyRegions;
            if (regionsNow.Count == 0)
            {
                LogThrottled("ReadyPanel active but cached regions empty. panel=" + ObjectName(readyPanel));
                return;
            }

            // Region and item counts can change between rebuilds, so the cursor is clamped before
            // it indexes the lists below.
            ClampReadyCursor(regionsNow);

            if (IsLeftPressed())
            {
                MoveReadyRegion(regionsNow, -1);
                return;
            }
            if (IsRightPressed())
            {
                MoveReadyRegion(regionsNow, 1);
                return;
            }
            if (IsUpPressed())
            {
                MoveReadyItem(regionsNow, -1);
                return;
            }
            if (IsDownPressed())
            {
                MoveReadyItem(regionsNow, 1);
                return;
            }
            if (IsSpacePressed())
            {
                // The clamp above keeps both indices in range, and AddRegion admits only regions
                // with at least one item, so this lookup is always valid.
                SubmitReadyItem(regionsNow[_readyRegionIndex].Items[_readyItemIndex]);
            }
        }

        /// <summary>
        /// Moves between regions without wrapping. For example, with 5 regions, index 4 plus 1
        /// stays at 4. It always resets to the first item and speaks the region name with it.
        /// </summary>
        private void MoveReadyRegion(List<ReadyRegion> regions, int delta)
        {
            var next = _readyRegionIndex + delta;
            if (next < 0)
            {
                next = 0;
            }
            if (next >= regions.Count)
            {
                next = regions.Count - 1;
            }
            _readyRegionIndex = next;
            _readyItemIndex = 0;
            AnnounceReadyItem(regions, true);
        }

        /// <summary>
        /// Moves within the current region without wrapping. For example, with 3 items, index 0
        /// minus 1 stays at 0. The region name is not repeated.
        /// </summary>
        private void MoveReadyItem(List<ReadyRegion> regions, int delta)
        {
            var region = regions[_readyRegionIndex];
            var next = _readyItemIndex + delta;
            if (next < 0)
            {
                next = 0;
            }
            if (next >= region.Items.Count)
            {
                next = region.Items.Count - 1;
            }
            _readyItemIndex = next;
            AnnounceReadyItem(regions, false);
        }

        /// <summary>
        /// Speaks the item under the cursor and plays a hover sound for its target. The
        /// announcement key contains the ready root, region, item and current ticks, so each call
        /// gets a distinct key.
        /// </summary>
        private void AnnounceReadyItem(List<ReadyRegion> regions, bool includeRegion)
        {
            var region = regions[_readyRegionIndex];
            var item = region.Items[_readyItemIndex];
            var text = RealtimeBattleText.ReadyBrowse(
                region.Name,
                item.Text,
                includeRegion);
            Log(
                "Ready announce region=" + region.Name +
                " item=" + _readyItemIndex +
                " includeRegion=" + includeRegion +
                " text=" + Preview(text));
            PlayHoverSound(item.Target);
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-ready:" + _lastReadyRootId + ":" + _readyRegionIndex + ":" +
                _readyItemIndex + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Chooses the submit path from components on the item's target: a SetSkillButton enters
        /// slot setting, a BattleSkillInfoButton assigns a skill, and anything else goes through
        /// the EventSystem submit. Team items have a null target and are skipped with a log line.
        /// </summary>
        private void SubmitReadyItem(ReadyItem item)
        {
            if (item == null || item.Target == null)
            {
                Log("Ready submit skipped; no target.");
                return;
            }

            var setSkillButton = GetComponentByTypeName(item.Target, "Mortal.Core.SetSkillButton");
            if (setSkillButton != null)
            {
                SubmitReadySkillSlot(item, setSkillButton);
                return;
            }

            var skillInfoButton = GetComponentByTypeName(item.Target, "Mortal.Core.BattleSkillInfoButton");
            if (skillInfoButton != null)
            {
                SubmitReadySkillListItem(item, skillInfoButton);
                return;
            }

            // The keyboard-setting check uses the item text or the cleaned object name and is
            // taken before submitting, because it decides whether to arm the panel watch
            // afterwards.
            var isKeyboardSetting = LooksLikeKeyboardSettingButton(item.Text)
                || LooksLikeKeyboardSettingButton(CleanObjectName(item.Target.name));

            var submitted = SubmitGameObject(item.Target);
            Log("Ready submit target=" + ObjectName(item.Target) + " submitted=" + submitted + " text=" + Preview(item.Text));
            if (submitted)
            {
                if (isKeyboardSetting)
                {
                    // Arms a 4 s window in which Tick searches for the key-binding panel this
                    // click is expected to open.
                    _keyboardPanelWatchUntilTicks = DateTime.UtcNow.Ticks
                        + TimeSpan.TicksPerMillisecond * 4000;
                    Log("Keyboard panel watch armed by ready item target=" + ObjectName(item.Target)
                        + " untilTicks=" + _keyboardPanelWatchUntilTicks);
                }
            }
            if (!submitted)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-ready-submit-failed:" + DateTime.UtcNow.Ticks, "当前项目不能点击");
            }
        }

        /// <summary>
        /// Starts interactive slot setting. It snapshots the player's four skill slots, optionally
        /// calls the game's Toggle, remembers the slot text, button and skill panel, and moves the
        /// cursor to the first skill-list item so the next Space picks a skill.
        /// </summary>
        private void SubmitReadySkillSlot(ReadyItem item, Component setSkillButton)
        {
            // The snapshot is taken before Toggle runs, so it reflects the slots as they were
            // before anything in this operation changed them. ApplyDirectReadySkillAssignment
            // later restores or counts against it.
            _readySkillBeforeSlotSnapshot = ReadPlayerBattleSkillSnapshot();
            var sound = InvokeMethod(setSkillButton, "PlayPressSound");

            var originalToggleAllowed =
                RealtimeBattleSkillAssignment.ShouldInvokeOriginalSlotToggleForAccessibleSelection();

            var toggled = originalToggleAllowed ?
                InvokeMethod(setSkillButton, "Toggle", true) :
                Missing.Value;
            _readySkillSettingMode = true;
            _readySetSkillSlotText = item.Text;
            _readySetSkillButton = setSkillButton;
            _readyBattleSkillPanel = FindReadyBattleSkillPanelFromRegions();
            // Clears the panel's _currentSetSkillButton field when RealtimeBattleSkillAssignment
            // permits it. The result is logged only.
            var nativeCurrentCleared = ClearNativeReadySkillPanelCurrentSetSkill(_readyBattleSkillPanel);
            var spoken = RealtimeBattleText.ReadySetSkillPrompt(item.Text);
            var skillListRegion = FindReadyRegionIndex(_cachedReadyRegions, "技能列表");
            // When the skill list exists and has items, the cursor jumps to its first item and
            // that item's text is appended to the prompt. Otherwise a no-skills phrase is
            // appended.
            if (_readySkillSettingMode && skillListRegion >= 0 && _cachedReadyRegions[skillListRegion].Items.Count > 0)
            {
                _readyRegionIndex = skillListRegion;
                _readyItemIndex = 0;
                var skillItem = _cachedReadyRegions[skillListRegion].Items[0];
                PlayHoverSound(skillItem.Target);
                spoken += "，" + RealtimeBattleText.ReadyBrowse("技能列表", skillItem.Text, true);
            }
            else if (_readySkillSettingMode)
            {
                spoken += "，没有可选技能";
            }

            Log(
                "Ready submit set-skill-slot" +
                " target=" + ObjectName(item.Target) +
                " sound=" + (sound != Missing.Value) +
                " originalToggle=" + originalToggleAllowed +
                " toggled=" + (toggled != Missing.Value) +
                " settingMode=" + _readySkillSettingMode +
                " nativeCurrentCleared=" + nativeCurrentCleared +
                " skillListIndex=" + skillListRegion +
                " slotFromText=" + RealtimeBattleSkillAssignment.ResolveTargetSlotIndex(item.Text, 0) +
                " slotFromComponent=" + ReadSkillSlotIndex(setSkillButton) +
                " beforeSlots=" + FormatSkillSnapshot(_readySkillBeforeSlotSnapshot) +
                " buttons=" + DescribeReadySetSkillButtons() +
                " text=" + Preview(spoken));
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-ready-set-skill:" + item.Target.GetInstanceID() + ":" + DateTime.UtcNow.Ticks,
                spoken);
        }

        /// <summary>
        /// Assigns the chosen skill to the slot picked earlier. It resolves the target slot, reads
        /// the skill key, writes the player's slot keys directly, leaves setting mode on success,
        /// and invalidates the ready cache so the next tick rebuilds the lists quietly.
        /// </summary>
        private void SubmitReadySkillListItem(ReadyItem item, Component skillInfoButton)
        {
            // Without a prior slot selection there is nothing to assign into, so the player is
            // told to pick a slot first.
            if (!_readySkillSettingMode)
            {
                Log("Ready submit skill-list rejected=no-slot target=" + ObjectName(item.Target) + " text=" + Preview(item.Text));
                AccessibilityRuntime.AnnounceReadOnly(
                    "realtime-ready-skill-no-slot:" + DateTime.UtcNow.Ticks,
                    "请先选择技能槽");
                return;
            }

            // The panel is taken from the item's own ancestors first, and the one remembered at
            // slot selection is used when none is found.
            var skillPanel = FindParentComponentByTypeName(item.Target, "Mortal.Core.BattleSkillPanel") ??
                _readyBattleSkillPanel;
            var fallbackSlotIndex = ReadSkillSlotIndex(_readySetSkillButton);
            // The slot is parsed from the remembered slot text, with the button's Index/_index
            // used as fallback. A result outside 1-4 makes ApplyDirectReadySkillAssignment restore
            // the snapshot and fail.
            var targetSlotIndex = RealtimeBattleSkillAssignment.ResolveTargetSlotIndex(
                _readySetSkillSlotText,
                fallbackSlotIndex);
            // The snapshot from slot selection is preferred. If it is missing, the current slots
            // are read instead.
            var beforeSlots = _readySkillBeforeSlotSnapshot ?? ReadPlayerBattleSkillSnapshot();
            var skillData = GetPropertyValue(skillInfoButton, "Data");
            if (skillData == null)
            {
                skillData = GetFieldValue(skillInfoButton, "_data");
            }
            var assignedKey = ReadPropertyString(skillData, "Key");
            // The native selection is cleared both before and after the direct write. Both results
            // only go to the log.
            var nativeCurrentClearedBefore = ClearNativeReadySkillPanelCurrentSetSkill(skillPanel);

            var submitted = ApplyDirectReadySkillAssignment(
                skillPanel,
                beforeSlots,
                targetSlotIndex,
                assignedKey,
                skillData,
                out var noChange,
                out var directAssigned,
                out var restoredSlots,
                out var duplicateClearedSlots,
                out var postVisualReappliedSlots);
            var nativeCurrentClearedAfter = ClearNativeReadySkillPanelCurrentSetSkill(skillPanel);
            var eventSelectionCleared = ClearEventSystemSelectionAfterReadySkillSubmit();
            // Read back from player data after the write, for the log only; the spoken result
            // depends on submitted.
            var targetAssigned = submitted && ReadPlayerBattleSkill(targetSlotIndex) == assignedKey;
            var afterSlots = ReadPlayerBattleSkillSnapshot();
            Log(
                "Ready submit skill-list target=" + ObjectName(item.Target) +
                " submitted=" + submitted +
                " slot=" + Preview(_readySetSkillSlotText) +
                " targetSlot=" + targetSlotIndex +
                " fallbackSlot=" + fallbackSlotIndex +
                " assignedKey=" + CleanDiagnosticValue(assignedKey) +
                " restoredSlots=" + restoredSlots +
                " targetAssigned=" + targetAssigned +
                " directAssigned=" + directAssigned +
                " duplicateClearedSlots=" + duplicateClearedSlots +
                " postVisualReappliedSlots=" + postVisualReappliedSlots +
                " nativeCurrentClearedBefore=" + nativeCurrentClearedBefore +
                " nativeCurrentClearedAfter=" + nativeCurrentClearedAfter +
                " eventSelectionCleared=" + eventSelectionCleared +
                " noChange=" + noChange +
                " beforeSlots=" + FormatSkillSnapshot(beforeSlots) +
                " afterSlots=" + FormatSkillSnapshot(afterSlots) +
                " buttons=" + DescribeReadySetSkillButtons() +
                " skillPanel=" + ObjectName(skillPanel) +
                " skill=" + Preview(item.Text));
            if (!submitted)
            {
                AccessibilityRuntime.AnnounceReadOnly(
                    "realtime-ready-skill-submit-failed:" + DateTime.UtcNow.Ticks,
                    "设置技能失败");
                return;
            }

            // The label is the slot text up to its first full-width comma; when that is empty, a
            // generic slot word is used.
            var slotLabel = ReadySlotLabel(_readySetSkillSlotText);
            var spoken = "已设置" + (slotLabel.Length > 0 ? slotLabel : "技能槽") + "，" + item.Text;
            _readySkillSettingMode = false;
            _readySetSkillSlotText = string.Empty;
            _readySetSkillButton = null;
            _readyBattleSkillPanel = null;
            _readySkillBeforeSlotSnapshot = null;
            // suppressSummary keeps the rebuild from speaking the full summary over the
            // confirmation. Because setting mode is now off, the rebuilt cursor starts at region
            // 0.
            InvalidateReadyCache(suppressSummary: true);
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-ready-skill-set:" + item.Target.GetInstanceID() + ":" + DateTime.UtcNow.Ticks,
                spoken);
        }

        /// <summary>
        /// Reads the four player skill keys into a 5-element array indexed 1-4, matching slot
        /// numbers. Index 0 stays null, and a missing key reads as an empty string.
        /// </summary>
        private static string[] ReadPlayerBattleSkillSnapshot()
        {
            var data = new string[5];
            for (var i = 1; i <= 4; i++)
            {
                data[i] = ReadPlayerBattleSkill(i);
            }
            return data;
        }

        /// <summary>
        /// Formats a snapshot as Q/W/E/R pairs for logs. Anything shorter than five entries prints
        /// "missing".
        /// </summary>
        private static string FormatSkillSnapshot(string[] values)
        {
            if (values == null || values.Length < 5)
            {
                return "missing";
            }
            return "Q=" + CleanDiagnosticValue(values[1]) +
                ",W=" + CleanDiagnosticValue(values[2]) +
                ",E=" + CleanDiagnosticValue(values[3]) +
                ",R=" + CleanDiagnosticValue(values[4]);
        }

        /// <summary>
        /// Diagnostic listing, for each cached slot button, the key of its Data (or _currentData),
        /// its index and its object name.
        /// </summary>
        private string DescribeReadySetSkillButtons()
        {
            var parts = new List<string>();
            for (var slot = 1; slot <= 4; slot++)
            {
                var button = FindCachedSetSkillButton(slot);
                var data = GetPropertyValue(button, "Data");
                if (data == null)
                {
                    data = GetFieldValue(button, "_currentData");
                }
                parts.Add(
                    SlotName(slot) + "=" + CleanDiagnosticValue(ReadPropertyString(data, "Key")) +
                    "@idx" + ReadSkillSlotIndex(button) +
                    ":" + ObjectName(button));
            }
            return string.Join("|", parts.ToArray());
        }

        /// <summary>
        /// Maps slot numbers 1-4 to Q, W, E, R. Any other number is printed as it is.
        /// </summary>
        private static string SlotName(int slotIndex)
        {
            switch (slotIndex)
            {
                case 1: return "Q";
                case 2: return "W";
                case 3: return "E";
                case 4: return "R";
                default: return slotIndex.ToString();
            }
        }

        /// <summary>
        /// Writes the desired four slot keys straight into player data and refreshes the slot
        /// button visuals. It returns true when the target slot ends up holding assignedKey, or
        /// when no change is needed. The out values are counters and flags for the diagnostic log.
        /// </summary>
        private bool ApplyDirectReadySkillAssignment(
            Component skillPanel,
            string[] before,
            int targetSlotIndex,
            string assignedKey,
            object assignedData,
            out bool noChange,
            out bool directAssigned,
            out int restoredSlots,
            out int duplicateClearedSlots,
            out int postVisualReappliedSlots)
        {
            // All outputs are set first, so every early return leaves them defined.
            noChange = false;
            directAssigned = false;
            restoredSlots = 0;
            duplicateClearedSlots = 0;
            postVisualReappliedSlots = 0;
            // Bad input restores the pre-operation snapshot, undoing anything the game's Toggle
            // may have changed, and reports failure.
            if (before == null || before.Length < 5 ||
                targetSlotIndex < 1 || targetSlotIndex > 4 ||
                AccessibleText.Clean(assignedKey).Length == 0)
            {
                RestoreReadySkillSnapshot(skillPanel, before);
                return false;
            }

            // If the slot already holds this skill, nothing is written; the snapshot is restored
            // and usage marks refreshed, and the call still counts as success.
            if (!RealtimeBattleSkillAssignment.ShouldAssignTargetSlot(before[targetSlotIndex], assignedKey))
            {
                // Preserve a saved bind when the player leaves or re-presses the same skill.
                noChange = true;
                RestoreReadySkillSnapshot(skillPanel, before);
                RefreshReadySkillInfoUsage(skillPanel);
                return true;
            }

            // Desired slots come from RealtimeBattleSkillAssignment, which also reports how many
            // other slots it cleared as duplicates. A null result is treated as failure.
            var desired = RealtimeBattleSkillAssignment.BuildDesiredSlotSnapshot(
                before,
                targetSlotIndex,
                assignedKey,
                out duplicateClearedSlots);
            if (desired == null)
            {
                RestoreReadySkillSnapshot(skillPanel, before);
                return false;
            }

            // Writes only slots whose current key differs from the desired one, and then refreshes
            // every slot's button visual.
            for (var i = 1; i <= 4; i++)
            {
                var key = desired[i];
                if (AccessibleText.Clean(ReadPlayerBattleSkill(i)) != AccessibleText.Clean(key))
                {
                    // Only report clear-backs from before this operation; a target-slot write is an assignment.
                    if (i != targetSlotIndex &&
                        AccessibleText.Clean(key) == AccessibleText.Clean(before[i]))
                    {
                        restoredSlots++;
                    }
                    SetPlayerBattleSkill(i, key);
                }
                // The target slot is set up from the skill data already held from the list button,
                // so no lookup by key is needed; other slots go through the lookup path.
                if (i == targetSlotIndex && assignedData != null && assignedData != Missing.Value)
                {
                    RestoreSetSkillButtonVisual(skillPanel, i, key, assignedData);
                }
                else
                {
                    RestoreSetSkillButtonVisual(skillPanel, i, key);
                }
            }

            // Reapply any slot that the visual refresh changed back.
            for (var i = 1; i <= 4; i++)
            {
                var key = desired[i];
                if (AccessibleText.Clean(ReadPlayerBattleSkill(i)) != AccessibleText.Clean(key))
                {
                    postVisualReappliedSlots++;
                    SetPlayerBattleSkill(i, key);
                }
            }

            // The second pass above rewrites any slot that a button Setup or Init changed in
            // player data, and counts it in postVisualReappliedSlots.
            directAssigned = true;
            RefreshReadySkillInfoUsage(skillPanel);
            // ReadPlayerBattleSkill already returns cleaned text, so it is compared with the
            // cleaned key.
            return ReadPlayerBattleSkill(targetSlotIndex) == AccessibleText.Clean(assignedKey);
        }

        /// <summary>
        /// Writes all four snapshot keys back into player data and into the button visuals. Null or
        /// short snapshots are ignored.
        /// </summary>
        private void RestoreReadySkillSnapshot(Component skillPanel, string[] before)
        {
            if (before == null || before.Length < 5)
            {
                return;
            }
            for (var i = 1; i <= 4; i++)
            {
                SetPlayerBattleSkill(i, before[i]);
                RestoreSetSkillButtonVisual(skillPanel, i, before[i]);
            }
        }

        /// <summary>
        /// Sets the skill panel's _currentSetSkillButton field to null, only when
        /// RealtimeBattleSkillAssignment asks for it and a panel exists. It returns whether the
        /// field was written.
        /// </summary>
        private static bool ClearNativeReadySkillPanelCurrentSetSkill(Component skillPanel)
        {
            if (!RealtimeBattleSkillAssignment.ShouldSuppressNativeSkillPanelSubmitDuringDirectAssignment() ||
                skillPanel == null)
            {
                return false;
            }

            return SetFieldValue(skillPanel, "_currentSetSkillButton", null);
        }

        /// <summary>
        /// Clears the EventSystem's selected object when RealtimeBattleSkillAssignment asks for it.
        /// It returns false when that is not requested or there is no EventSystem.
        /// </summary>
        private static bool ClearEventSystemSelectionAfterReadySkillSubmit()
        {
            if (!RealtimeBattleSkillAssignment.ShouldClearEventSelectionAfterAccessibleSkillSubmit())
            {
                return false;
            }

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }

            eventSystem.SetSelectedGameObject(null);
            return true;
        }

        /// <summary>
        /// Reads the player's BattleSkill_1 to BattleSkill_4 property by name. Missing data yields
        /// an empty string.
        /// </summary>
        private static string ReadPlayerBattleSkill(int index)
        {
            var data = GetPlayerStatManagerData();
            return ReadPropertyString(data, "BattleSkill_" + index);
        }

        /// <summary>
        /// A null key is passed as an empty string, because FindMethod needs a non-null argument or
        /// any parameter type would match.
        /// </summary>
        private static void SetPlayerBattleSkill(int index, string key)
        {
            var data = GetPlayerStatManagerData();
            InvokeMethod(data, "SetPlayerBattleSkill", index, key ?? string.Empty);
        }

        /// <summary>
        /// Passing the Type makes GetPropertyValue read the static Instance property. If the type
        /// is not loaded, the result is null and every read and write above becomes a no-op.
        /// </summary>
        private static object GetPlayerStatManagerData()
        {
            var type = FindType("Mortal.Core.PlayerStatManagerData");
            return GetPropertyValue(type, "Instance");
        }

        /// <summary>
        /// A positive Index property wins. Otherwise the _index field is used, and 0 means neither
        /// was readable.
        /// </summary>
        private static int ReadSkillSlotIndex(Component setSkillButton)
        {
            var propertyIndex = ReadIntProperty(setSkillButton, "Index");
            if (propertyIndex > 0)
            {
                return propertyIndex;
            }
            var fieldValue = GetFieldValue(setSkillButton, "_index");
            if (!(fieldValue is int))
            {
                return 0;
            }
            return (int)fieldValue;
        }

        private void RestoreSetSkillButtonVisual(Component skillPanel, int slotIndex, string key)
        {
            RestoreSetSkillButtonVisual(skillPanel, slotIndex, key, null);
        }

        /// <summary>
        /// Finds the slot button from the cache first, then by scanning the panel. It then chooses
        /// in order: clear the visual when the key counts as empty, Setup with known data, Setup
        /// with data looked up by key, and finally Init when lookup fails.
        /// </summary>
        private void RestoreSetSkillButtonVisual(Component skillPanel, int slotIndex, string key, object knownData)
        {
            var button = FindCachedSetSkillButton(slotIndex);
            if (button == null)
            {
                button = FindSetSkillButton(skillPanel, slotIndex);
            }
            if (button == null)
            {
                return;
            }

            if (RealtimeBattleSkillAssignment.ShouldClearButtonDataWhenRestoringSlot(key))
            {
                ClearSetSkillButtonVisualOnly(button);
                return;
            }

            if (AccessibleText.Clean(key).Length > 0 &&
                knownData != null &&
                knownData != Missing.Value)
            {
                InvokeMethod(button, "Setup", knownData);
                return;
            }

            // The button's own _skillData object is asked for the data matching this key through
            // GetByKey.
            var slotDataManager = GetFieldValue(button, "_skillData");
            var data = InvokeMethod(slotDataManager, "GetByKey", key);
            if (data != null && data != Missing.Value)
            {
                InvokeMethod(button, "Setup", data);
                return;
            }

            InvokeMethod(button, "Init");
        }

        /// <summary>
        /// Resets only the button's shown state (data field and empty/normal/selected/hover
        /// objects); the player's slot data is not touched.
        /// </summary>
        private static void ClearSetSkillButtonVisualOnly(Component button)
        {
            SetFieldValue(button, "_currentData", null);
            SetGameObjectActive(GetFieldValue(button, "_empty") as GameObject, true);
            SetGameObjectActive(GetFieldValue(button, "_normal") as GameObject, false);
            SetGameObjectActive(GetFieldValue(button, "_selected") as GameObject, false);
            SetGameObjectActive(GetFieldValue(button, "_hover") as GameObject, false);
        }

        /// <summary>
        /// Calls SetActive only when the state actually changes. Null objects are skipped.
        /// </summary>
        private static void SetGameObjectActive(GameObject gameObject, bool active)
        {
            if (gameObject != null && gameObject.activeSelf != active)
            {
                gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Returns null for slot numbers outside 1 to array length minus 1, so a 0 or unresolved
        /// slot never indexes the unused entry 0.
        /// </summary>
        private Component FindCachedSetSkillButton(int slotIndex)
        {
            if (slotIndex < 1 || slotIndex >= _readySetSkillButtonsBySlot.Length)
            {
                return null;
            }
            return _readySetSkillButtonsBySlot[slotIndex];
        }

        private void ClearReadySetSkillButtonCache()
        {
            for (var i = 0; i < _readySetSkillButtonsBySlot.Length; i++)
            {
                _readySetSkillButtonsBySlot[i] = null;
            }
        }

        /// <summary>
        /// Scans the panel's _setSkillButtons and matches each by resolving "技能槽 " plus its key
        /// label, with its index as fallback. This is the same text form BuildReadySkillItems uses,
        /// so both lookups resolve a button to the same slot.
        /// </summary>
        private static Component FindSetSkillButton(Component skillPanel, int slotIndex)
        {
            var array = GetFieldValue(skillPanel, "_setSkillButtons") as Array;
            if (array == null)
            {
                return null;
            }

            for (var i = 0; i < array.Length; i++)
            {
                var button = array.GetValue(i) as Component;
                var keyText = RealtimeBattleText.CleanKeyLabel(
                    ReadTextObject(GetFieldValue(button, "_keyText")));
                var fallbackSlot = ReadSkillSlotIndex(button);
                var resolvedSlot = RealtimeBattleSkillAssignment.ResolveTargetSlotIndex(
                    "技能槽 " + keyText,
                    fallbackSlot);
                if (resolvedSlot == slotIndex)
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// For every info button in the panel, marks it used when its skill key equals any of the
        /// four current player slots, then asks it to update its status.
        /// </summary>
        private static void RefreshReadySkillInfoUsage(Component skillPanel)
        {
            var infoButtons = GetFieldValue(skillPanel, "_infoButtonList") as IEnumerable;
            if (infoButtons == null)
            {
                return;
            }

            foreach (var item in infoButtons)
            {
                var button = item as Component;
                if (button == null)
                {
                    continue;
                }
                var data = GetPropertyValue(button, "Data");
                if (data == null)
                {
                    data = GetFieldValue(button, "_data");
                }
                var key = ReadPropertyString(data, "Key");
                var used = false;
                for (var slot = 1; slot <= 4; slot++)
                {
                    if (AccessibleText.Clean(ReadPlayerBattleSkill(slot)) == AccessibleText.Clean(key))
                    {
                        used = true;
                        break;
                    }
                }
                InvokeMethod(button, "SetUsed", used);
                InvokeMethod(button, "UpdateStatus");
            }
        }

        /// <summary>
        /// Finds the BattleSkillPanel by walking up from each item of the skill list region in the
        /// cached regions. It returns null when that region is absent or no item sits under such a
        /// panel.
        /// </summary>
        private Component FindReadyBattleSkillPanelFromRegions()
        {
            for (var i = 0; i < _cachedReadyRegions.Count; i++)
            {
                var region = _cachedReadyRegions[i];
                if (region == null || !string.Equals(region.Name, "技能列表", StringComparison.Ordinal))
                {
                    continue;
                }
                for (var j = 0; j < region.Items.Count; j++)
                {
                    var item = region.Items[j];
                    var panel = FindParentComponentByTypeName(
                        item == null ? null : item.Target,
                        "Mortal.Core.BattleSkillPanel");
                    if (panel != null)
                    {
                        return panel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Forces the next TickReadyPanel to rebuild regions. With suppressSummary it also skips
        /// the next spoken summary.
        /// </summary>
        private void InvalidateReadyCache(bool suppressSummary = false)
        {
            _cachedReadyRootId = 0;
            _cachedReadyRegions.Clear();
            if (suppressSummary)
            {
                _suppressReadySummaryOnce = true;
            }
        }

        /// <summary>
        /// Clamps both ready cursor indices through RealtimeBattleTargetCursor.ClampIndex. A
        /// negative result is reset to 0, and the item index is clamped against the region actually
        /// selected.
        /// </summary>
        private void ClampReadyCursor(List<ReadyRegion> regions)
        {
            if (regions.Count == 0)
            {
                return;
            }
            _readyRegionIndex = RealtimeBattleTargetCursor.ClampIndex(
                _readyRegionIndex,
                regions.Count);
            if (_readyRegionIndex < 0)
            {
                _readyRegionIndex = 0;
                _readyItemIndex = 0;
                return;
            }
            var region = regions[_readyRegionIndex];
            _readyItemIndex = RealtimeBattleTargetCursor.ClampIndex(
                _readyItemIndex,
                region.Items.Count);
            if (_readyItemIndex < 0)
            {
                _readyItemIndex = 0;
            }
        }

        /// <summary>
        /// Handles one frame of the key-binding panel. Items are rebuilt every tick, the first item
        /// is spoken when a new panel attaches, navigation pauses while a rebinding overlay is
        /// shown, and Up, Down and Space move or submit.
        /// </summary>
        private void TickKeyboardBindingPanel(Component panel)
        {
            var items = BuildKeyboardBindingItems(panel);
            if (items.Count == 0)
            {
                LogThrottled("Keyboard panel active but no items. panel=" + ObjectName(panel));
                return;
            }

            var panelId = panel.gameObject.GetInstanceID();
            // A new panel instance resets the cursor to the first item and speaks it at once.
            if (_lastKeyboardPanelId != panelId)
            {
                _lastKeyboardPanelId = panelId;
                _keyboardItemIndex = 0;
                Log("Keyboard attach panel=" + ObjectName(panel) + " items=" + items.Count);
                AnnounceKeyboardItem(items);
            }

            _keyboardItemIndex = RealtimeBattleTargetCursor.ClampIndex(
                _keyboardItemIndex,
                items.Count);

            // While an item's overlay is shown, keys pressed to pick a new binding must not also
            // move or submit here.
            if (IsKeyboardRebindingActive(panel))
            {
                LogThrottled("Keyboard rebinding active; navigation suspended. panel=" + ObjectName(panel));
                return;
            }

            if (IsUpPressed())
            {
                MoveKeyboardItem(items, -1);
                return;
            }
            if (IsDownPressed())
            {
                MoveKeyboardItem(items, 1);
                return;
            }
            if (IsSpacePressed())
            {
                SubmitKeyboardItem(items[_keyboardItemIndex]);
            }
        }

        /// <summary>
        /// Cursor movement, including end-of-list behaviour, is left to
        /// RealtimeBattleTargetCursor.MoveIndex, and the resulting item is spoken.
        /// </summary>
        private void MoveKeyboardItem(List<KeyboardItem> items, int delta)
        {
            _keyboardItemIndex = RealtimeBattleTargetCursor.MoveIndex(
                _keyboardItemIndex,
                delta,
                items.Count);
            AnnounceKeyboardItem(items);
        }

        /// <summary>
        /// Speaks nothing for an out-of-range index; otherwise it plays a hover sound and speaks
        /// the item text.
        /// </summary>
        private void AnnounceKeyboardItem(List<KeyboardItem> items)
        {
            if (_keyboardItemIndex < 0 || _keyboardItemIndex >= items.Count)
            {
                return;
            }
            var item = items[_keyboardItemIndex];
            PlayHoverSound(item.Target);
            Log("Keyboard announce index=" + _keyboardItemIndex + "/" + items.Count +
                " target=" + ObjectName(item.Target) + " text=" + Preview(item.Text));
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-keyboard:" + item.Root.GetInstanceID() + ":" + _keyboardItemIndex + ":" + DateTime.UtcNow.Ticks,
                item.Text);
        }

        /// <summary>
        /// Submits the item's set button through the EventSystem. For binding rows that fail, it
        /// calls the row's Rebind method instead, where Missing.Value means the call could not be
        /// made.
        /// </summary>
        private void SubmitKeyboardItem(KeyboardItem item)
        {
            if (item == null)
            {
                return;
            }
            var submitted = item.Target != null && SubmitGameObject(item.Target);
            if (!submitted && item.BindingComponent != null && !item.IsSave)
            {
                var rebind = InvokeMethod(item.BindingComponent, "Rebind");
                submitted = rebind != Missing.Value;
            }

            Log("Keyboard submit save=" + item.IsSave + " target=" + ObjectName(item.Target) +
                " submitted=" + submitted + " text=" + Preview(item.Text));
            if (!submitted)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-keyboard-submit-failed:" + DateTime.UtcNow.Ticks, "当前项目不能点击");
                return;
            }

            // After saving, the watch is extended by 2 s and the ready cache is invalidated
            // without suppression, so the ready panel is rebuilt with new key labels and its
            // summary is spoken again.
            if (item.IsSave)
            {
                _keyboardPanelWatchUntilTicks = DateTime.UtcNow.Ticks + TimeSpan.TicksPerSecond * 2;
                InvalidateReadyCache(suppressSummary: false);
            }
            var text = item.IsSave ? "已储存" : "开始设置 " + item.Text;
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-keyboard-submit:" + item.Root.GetInstanceID() + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Collects the visible Mortal.Core.KeyboradBindingItem rows that have text, including rows
        /// under inactive parents that are visible again by the time of the check. It sorts them by
        /// screen position and appends the save button as the last item.
        /// </summary>
        private List<KeyboardItem> BuildKeyboardBindingItems(Component panel)
        {
            var result = new List<KeyboardItem>();
            var components = panel.GetComponentsInChildren<Component>(true);
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.KeyboradBindingItem")
                {
                    continue;
                }
                if (!IsVisible(component.gameObject))
                {
                    continue;
                }

                var text = BuildKeyboardBindingItemText(component);
                if (text.Length == 0)
                {
                    continue;
                }

                var setTarget = FindKeyboardBindingSetTarget(component);
                result.Add(new KeyboardItem(text, setTarget, component.gameObject, component, false));
            }

            result.Sort(CompareKeyboardItems);

            var save = FindKeyboardSaveButton(panel);
            if (save != null)
            {
                result.Add(new KeyboardItem("储存", save.gameObject, save.gameObject, null, true));
            }

            return result;
        }

        /// <summary>
        /// The spoken text pairs an action label with the bound key. The action label is the first
        /// visible text that is neither a button word nor the binding itself, falling back to the
        /// row's object name.
        /// </summary>
        private string BuildKeyboardBindingItemText(Component item)
        {
            var binding = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(item, "_bindText")));
            var visible = ReadVisibleTextList(item.gameObject);
            var actionText = string.Empty;
            for (var i = 0; i < visible.Count; i++)
            {
                var candidate = RealtimeBattleText.CleanKeyLabel(visible[i]);
                if (candidate.Length == 0 || IsKeyboardBindingButtonText(candidate) || candidate == binding)
                {
                    continue;
                }
                actionText = candidate;
                break;
            }
            if (actionText.Length == 0)
            {
                actionText = CleanObjectName(item.gameObject.name);
            }
            return RealtimeBattleText.KeyboardBinding(actionText, binding);
        }

        /// <summary>
        /// Sorts top to bottom by descending y, then left to right. Rows whose y differs by no more
        /// than 0.1 count as one row; for example, y 100 and 99.95 are ordered by x.
        /// </summary>
        private static int CompareKeyboardItems(KeyboardItem left, KeyboardItem right)
        {
            if (Math.Abs(left.Position.y - right.Position.y) > 0.1f)
            {
                return right.Position.y.CompareTo(left.Position.y);
            }
            return left.Position.x.CompareTo(right.Position.x);
        }

        /// <summary>
        /// Button labels in both simplified and traditional script, skipped when looking for a
        /// row's action label.
        /// </summary>
        private static bool IsKeyboardBindingButtonText(string text)
        {
            var clean = AccessibleText.Clean(text);
            return clean == "设置" || clean == "設定" || clean == "设定" ||
                clean == "預設" || clean == "预设" || clean == "默认" ||
                clean == "儲存" || clean == "储存";
        }

        /// <summary>
        /// True when any binding row's _overlayObject is visible, which is taken as a rebinding in
        /// progress.
        /// </summary>
        private static bool IsKeyboardRebindingActive(Component panel)
        {
            var components = panel.GetComponentsInChildren<Component>(true);
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.KeyboradBindingItem")
                {
                    continue;
                }
                var overlay = GetFieldValue(component, "_overlayObject") as GameObject;
                if (overlay != null && IsVisible(overlay))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Order matters only for speech queueing: money first, then panels, game over and boundary
        /// messages.
        /// </summary>
        private void ProcessAutomaticAnnouncements(Component manager)
        {
            ProcessMoney(manager);
            ProcessBattlePanels();
            ProcessGameOver(manager);
            ProcessBoundaryAndObstacle(manager);
        }

        /// <summary>
        /// The first reading after attach only stores a baseline. After that, a rise of 15 from 30
        /// to 45 speaks the amount picked up and the total 45, while a drop speaks only the new
        /// total.
        /// </summary>
        private void ProcessMoney(Component manager)
        {
            var money = ReadMoney(manager);
            if (!_hasMoneySnapshot)
            {
                _lastMoney = money;
                _hasMoneySnapshot = true;
                Log("Money snapshot value=" + money);
                return;
            }
            if (money == _lastMoney)
            {
                return;
            }

            var delta = money - _lastMoney;
            _lastMoney = money;
            var spoken = delta > 0 ? "拾取银两 " + delta + "，本场已拾取 " + money : "本场已拾取银两 " + money;
            Log("Money changed delta=" + delta + " total=" + money);
            AccessibilityRuntime.AnnounceQueued("realtime-money:" + DateTime.UtcNow.Ticks + ":" + money, spoken);
        }

        /// <summary>
        /// Queues text from visible battle dialog and skill-cut panels. It runs at most every
        /// PanelScanIntervalMs and skips texts already queued for the same panel instance.
        /// </summary>
        private void ProcessBattlePanels()
        {
            var now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastPanelScanTicks, PanelScanIntervalMs))
            {
                return;
            }

            // FindObjectsOfType without arguments returns only components on active objects, and
            // IsVisible then also excludes panels hidden by a transparent CanvasGroup.
            var components = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type == null || !IsRealtimeBattleSpeechPanel(type.FullName) || !IsVisible(component.gameObject))
                {
                    continue;
                }

                var text = ReadComponentVisibleText(component.gameObject);
                if (text.Length == 0)
                {
                    continue;
                }

                if (ShouldSuppressRealtimeBattlePanelText(text))
                {
                    LogSuppressedPanelText(component, text);
                    continue;
                }

                var key = component.gameObject.GetInstanceID() + ":" + text;
                if (_recentPanelTexts.Contains(key))
                {
                    continue;
                }
                // A bounded FIFO of 48 keys: once a key is evicted, the same panel text is spoken
                // again if it reappears.
                _recentPanelTexts.Add(key);
                if (_recentPanelTexts.Count > 48)
                {
                    _recentPanelTexts.RemoveAt(0);
                }
                Log("Queue panel text panel=" + ObjectName(component) + " text=" + Preview(text));
                AccessibilityRuntime.AnnounceQueued("realtime-panel:" + key + ":" + DateTime.UtcNow.Ticks, text);
            }
        }

        /// <summary>
        /// Drops one battle-cry phrase in both its full-width and ASCII exclamation forms.
        /// </summary>
        private static bool ShouldSuppressRealtimeBattlePanelText(string text)
        {
            var cleanText = AccessibleText.Clean(text);
            return cleanText == "扁他！" || cleanText == "扁他!";
        }

        /// <summary>
        /// Logs suppressed texts at most once every 2 s, because the same panel can be scanned many
        /// times.
        /// </summary>
        private void LogSuppressedPanelText(Component component, string text)
        {
            var now = DateTime.UtcNow.Ticks;
            if (_lastSuppressedPanelTicks != 0 &&
                now - _lastSuppressedPanelTicks < TimeSpan.TicksPerMillisecond * 2000)
            {
                return;
            }

            _lastSuppressedPanelTicks = now;
            Log("Suppress panel text panel=" + ObjectName(component) + " text=" + Preview(text));
        }

        /// <summary>
        /// Speaks the game-over panel once per panel instance. An empty panel text falls back to a
        /// fixed end-of-battle phrase when IsGameOver is true.
        /// </summary>
        private void ProcessGameOver(Component manager)
        {
            if (!IsGameOverPanelActive(manager))
            {
                return;
            }
            var panel = GetFieldValue(manager, "_gameOver") as Component;
            if (panel == null || panel.gameObject == null)
            {
                return;
            }
            var rootId = panel.gameObject.GetInstanceID();
            if (rootId == _lastGameOverRootId)
            {
                return;
            }
            _lastGameOverRootId = rootId;
            var text = ReadComponentVisibleText(panel.gameObject);
            if (text.Length == 0)
            {
                var gameOver = GetPropertyValue(manager, "IsGameOver");
                text = gameOver is bool && (bool)gameOver ? "战斗结束" : string.Empty;
            }
            if (text.Length > 0)
            {
                Log("GameOver announce text=" + Preview(text));
                AccessibilityRuntime.AnnounceQueued("realtime-game-over:" + rootId + ":" + DateTime.UtcNow.Ticks, text);
            }
        }

        /// <summary>
        /// Runs at most every BoundaryScanIntervalMs. It speaks a boundary warning when the player
        /// pushes toward an edge, and infers an obstacle when input is strong but the position
        /// barely changed since the previous scan.
        /// </summary>
        private void ProcessBoundaryAndObstacle(Component manager)
        {
            var now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastBoundaryScanTicks, BoundaryScanIntervalMs))
            {
                return;
            }

            var player = GetFieldValue(manager, "_player") as Component;
            if (player == null || player.gameObject == null)
            {
                return;
            }

            var playerPosition = player.transform.position;
            var input = ReadPlayerMoveInput(manager);
            var boundary = ReadBoundaryText(playerPosition, input);
            if (boundary.Length > 0)
            {
                // A new boundary phrase is spoken at once; the same phrase repeats only after 2 s.
                if (boundary != _lastBoundaryText || now - _lastBoundaryTicks > TimeSpan.TicksPerMillisecond * 2000)
                {
                    _lastBoundaryText = boundary;
                    _lastBoundaryTicks = now;
                    Log("Boundary announce position=" + FormatVector(playerPosition) + " input=" + FormatVector(input) + " text=" + boundary);
                    AccessibilityRuntime.AnnounceQueued("realtime-boundary:" + DateTime.UtcNow.Ticks, boundary);
                }
            }

            // An obstacle is inferred when there is no boundary, input magnitude is above 0.5, and
            // the player moved less than 0.015 units since the last scan. It is spoken at most
            // every 2 s.
            if (boundary.Length == 0 && input.magnitude > 0.5f && Vector3.Distance(playerPosition, _lastPlayerPosition) < 0.015f)
            {
                if (now - _lastObstacleTicks > TimeSpan.TicksPerMillisecond * 2000)
                {
                    _lastObstacleText = "障碍";
                    _lastObstacleTicks = now;
                    Log("Obstacle inferred position=" + FormatVector(playerPosition) + " input=" + FormatVector(input));
                    AccessibilityRuntime.AnnounceQueued("realtime-obstacle:" + DateTime.UtcNow.Ticks, "障碍");
                }
            }
            else
            {
                _lastObstacleText = string.Empty;
            }

            // Always updated, so the next scan measures movement over a single interval.
            _lastPlayerPosition = playerPosition;
        }

        /// <summary>
        /// Reads edge limits from the first active SkillManager or camera controller. Left and
        /// right limits are treated as symmetric around x = 0. A warning needs input beyond 0.2
        /// toward the edge and a position within 0.35 of it; for example, edgeX 10, x 9.7 and
        /// input.x 0.5 gives the right edge because 9.7 ≥ 9.65. The x edges are tested before z.
        /// </summary>
        private string ReadBoundaryText(Vector3 position, Vector3 input)
        {
            var edge = FindGameEdge();
            if (edge == null)
            {
                return string.Empty;
            }

            var edgeX = ReadFloatProperty(edge, "EdgeX");
            var topZ = ReadFloatProperty(edge, "TopEdgeZ");
            var bottomZ = ReadFloatProperty(edge, "BottomEdgeZ");
            // A non-positive EdgeX, including 0 when the property is missing, disables the side
            // checks.
            if (edgeX > 0)
            {
                if (input.x < -0.2f && position.x <= -edgeX + 0.35f)
                {
                    return "左侧边界";
                }
                if (input.x > 0.2f && position.x >= edgeX - 0.35f)
                {
                    return "右侧边界";
                }
            }
            // The top and bottom checks run only when the two limits form a valid range, which
            // also skips them when both read 0.
            if (topZ > bottomZ)
            {
                if (input.z > 0.2f && position.z >= topZ - 0.35f)
                {
                    return "上方边界";
                }
                if (input.z < -0.2f && position.z <= bottomZ + 0.35f)
                {
                    return "下方边界";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Speaks the player's health, mana and active state effects. If _player is missing, it
        /// only logs.
        /// </summary>
        private void AnnouncePlayer(Component manager)
        {
            var player = GetFieldValue(manager, "_player") as Component;
            if (player == null)
            {
                Log("AnnouncePlayer failed; _player missing.");
                return;
            }
            var text = RealtimeBattleText.PlayerInfo(
                FormatHealth(player),
                FormatPlayerMana(player),
                ReadStateEffects(player));
            Log("AnnouncePlayer text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("realtime-player:" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Re-enables the player controller's input actions when any of five actions reads as
        /// disabled. It does nothing during game over or while the ready panel is active.
        /// </summary>
        private void EnsurePlayerActionsEnabled(Component manager)
        {
            var gameOver = GetPropertyValue(manager, "IsGameOver");
            if (gameOver is bool && (bool)gameOver)
            {
                return;
            }
            var readyPanel = GetFieldValue(manager, "_readyPanel") as Component;
            if (readyPanel != null && IsReadyPanelActive(manager, readyPanel))
            {
                return;
            }

            var controller = GetFieldValue(manager, "_playerController");
            if (controller == null)
            {
                LogThrottled("Player action restore skipped; _playerController missing.");
                return;
            }

            var needsEnable =
                IsInputActionDisabled(controller, "_moveAction") ||
                IsInputActionDisabled(controller, "_dodgeAction") ||
                IsInputActionDisabled(controller, "_attack1Action") ||
                IsInputActionDisabled(controller, "_attack2Action") ||
                IsInputActionDisabled(controller, "_talkAction");
            if (!needsEnable)
            {
                return;
            }

            var before = ReadPlayerActionState(controller);
            InvokeMethod(controller, "EnableActions");
            var after = ReadPlayerActionState(controller);
            Log("Player actions restored before=" + before + " after=" + after);
        }

        /// <summary>
        /// Decides whether to push arrow/WASD movement into the controller's _moveDelta field. It
        /// clears its own earlier write when RealtimeBattleText.ShouldClearRawMoveFallback says so,
        /// prefers the action value over raw keys, and leaves a nonzero game move input alone
        /// unless the fallback is already active.
        /// </summary>
        private void SynchronizeRawMoveInput(Component manager)
        {
            var controller = GetFieldValue(manager, "_playerController");
            if (controller == null)
            {
                return;
            }

            var actionMove = ReadMoveActionValue(controller);
            var rawMove = ReadRawMoveInput(controller);
            var actionPressed = actionMove.sqrMagnitude > 0.0001f;
            var rawPressed = rawMove.sqrMagnitude > 0.0001f;
            if (RealtimeBattleText.ShouldClearRawMoveFallback(_rawMoveFallbackActive, actionPressed, rawPressed))
            {
                SetFieldValue(controller, "_moveDelta", Vector3.zero);
                _rawMoveFallbackActive = false;
                Log("Raw move fallback cleared actionMove=" + FormatVector2(actionMove)
                    + " rawMove=" + FormatVector2(rawMove)
                    + " result=" + FormatVector(ReadPlayerMoveInput(manager)));
                return;
            }

            var move = actionMove.sqrMagnitude > 0.0001f ? actionMove : rawMove;
            if (move.sqrMagnitude <= 0.0001f)
            {
                return;
            }

            var current = ReadPlayerMoveInput(manager);
            if (current.sqrMagnitude > 0.0001f && !_rawMoveFallbackActive)
            {
                return;
            }

            // The two-dimensional move is written as (x, y, 0) into _moveDelta.
            SetFieldValue(controller, "_moveDelta", new Vector3(move.x, move.y, 0f));
            _rawMoveFallbackActive = true;
            Log("Raw move fallback actionMove=" + FormatVector2(actionMove) + " rawMove=" + FormatVector2(rawMove) + " result=" + FormatVector(ReadPlayerMoveInput(manager)));
        }

        /// <summary>
        /// Returns zero when the move action is missing or disabled, or when reading it as Vector2
        /// throws.
        /// </summary>
        private static Vector2 ReadMoveActionValue(object controller)
        {
            var action = GetFieldValue(controller, "_moveAction") as InputAction;
            if (action == null || !action.enabled)
            {
                return Vector2.zero;
            }
            try
            {
                return action.ReadValue<Vector2>();
            }
            catch
            {
                return Vector2.zero;
            }
        }

        /// <summary>
        /// Builds a move vector from arrow keys and WASD through both input backends. Each key
        /// counts only if the move action has a binding for it, and a diagonal longer than 1 is
        /// normalized; for example, (1, 1) becomes about (0.71, 0.71).
        /// </summary>
        private static Vector2 ReadRawMoveInput(object controller)
        {
            var keyboard = Keyboard.current;
            var action = GetFieldValue(controller, "_moveAction") as InputAction;
            var left = IsMoveKeyBound(action, "leftArrow") && (Input.GetKey(KeyCode.LeftArrow) || (keyboard != null && keyboard.leftArrowKey.isPressed));
            var right = IsMoveKeyBound(action, "rightArrow") && (Input.GetKey(KeyCode.RightArrow) || (keyboard != null && keyboard.rightArrowKey.isPressed));
            var down = IsMoveKeyBound(action, "downArrow") && (Input.GetKey(KeyCode.DownArrow) || (keyboard != null && keyboard.downArrowKey.isPressed));
            var up = IsMoveKeyBound(action, "upArrow") && (Input.GetKey(KeyCode.UpArrow) || (keyboard != null && keyboard.upArrowKey.isPressed));
            var altA = IsMoveKeyBound(action, "a") && (Input.GetKey(KeyCode.A) || (keyboard != null && keyboard.aKey.isPressed));
            var altD = IsMoveKeyBound(action, "d") && (Input.GetKey(KeyCode.D) || (keyboard != null && keyboard.dKey.isPressed));
            var altS = IsMoveKeyBound(action, "s") && (Input.GetKey(KeyCode.S) || (keyboard != null && keyboard.sKey.isPressed));
            var altW = IsMoveKeyBound(action, "w") && (Input.GetKey(KeyCode.W) || (keyboard != null && keyboard.wKey.isPressed));
            var x = RealtimeBattleText.MoveAxis(left, right, altA, altD);
            var y = RealtimeBattleText.MoveAxis(down, up, altS, altW);
            var raw = new Vector2(x, y);
            if (raw.sqrMagnitude > 1f)
            {
                return raw.normalized;
            }
            return raw;
        }

        /// <summary>
        /// Matches binding paths ending in "/" plus the key name, ignoring case; for example,
        /// "&lt;Keyboard&gt;/a" matches "a". The effective path is preferred so that overrides
        /// count. Without an action, only the four arrow keys count as bound.
        /// </summary>
        private static bool IsMoveKeyBound(InputAction action, string keyName)
        {
            if (action == null)
            {
                return keyName == "leftArrow" || keyName == "rightArrow" || keyName == "downArrow" || keyName == "upArrow";
            }
            var suffix = "/" + keyName;
            for (var i = 0; i < action.bindings.Count; i++)
            {
                var binding = action.bindings[i];
                var path = binding.effectivePath;
                if (string.IsNullOrEmpty(path))
                {
                    path = binding.path;
                }
                if (!string.IsNullOrEmpty(path) && path.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Logs the player action bindings and skill buttons once per manager instance.
        /// </summary>
        private void LogInputBindingsOnce(Component manager)
        {
            var rootId = manager != null && manager.gameObject != null ? manager.gameObject.GetInstanceID() : 0;
            if (rootId == 0 || _lastBindingSnapshotRootId == rootId)
            {
                return;
            }
            _lastBindingSnapshotRootId = rootId;
            Log("Input bindings player=" + DescribePlayerActionBindings(manager) + " skills=" + DescribeSkillButtons());
        }

        /// <summary>
        /// Writes a key snapshot when a watched key goes down, at most once per second.
        /// </summary>
        private void LogRawBattleKeysIfPressed(Component manager)
        {
            if (!AnyRawBattleKeyDown())
            {
                return;
            }

            var now = DateTime.UtcNow.Ticks;
            if (now - _lastKeyDiagnosticTicks < TimeSpan.TicksPerMillisecond * 1000)
            {
                return;
            }
            _lastKeyDiagnosticTicks = now;
            var playerController = GetFieldValue(manager, "_playerController");
            Log(
                "Key snapshot keys=" + ReadRawKeyState() +
                " actions=" + ReadPlayerActionState(playerController) +
                " actionMove=" + FormatVector2(ReadMoveActionValue(playerController)) +
                " rawMove=" + FormatVector2(ReadRawMoveInput(playerController)) +
                " move=" + FormatVector(ReadPlayerMoveInput(manager)) +
                " playerState=" + ReadPlayerBattleState(manager) +
                " positionState=" + ReadPlayerPositionState(manager) +
                " skills=" + DescribeSkillButtons());
        }

        /// <summary>
        /// Edge-triggered check of the movement, attack and skill keys through both the legacy
        /// Input class and the Input System.
        /// </summary>
        private static bool AnyRawBattleKeyDown()
        {
            var keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.A) ||
                Input.GetKeyDown(KeyCode.D) ||
                Input.GetKeyDown(KeyCode.S) ||
                Input.GetKeyDown(KeyCode.W) ||
                Input.GetKeyDown(KeyCode.LeftArrow) ||
                Input.GetKeyDown(KeyCode.RightArrow) ||
                Input.GetKeyDown(KeyCode.DownArrow) ||
                Input.GetKeyDown(KeyCode.UpArrow) ||
                Input.GetKeyDown(KeyCode.Z) ||
                Input.GetKeyDown(KeyCode.X) ||
                Input.GetKeyDown(KeyCode.Q) ||
                Input.GetKeyDown(KeyCode.E) ||
                Input.GetKeyDown(KeyCode.R) ||
                keyboard != null && (
                    keyboard.aKey.wasPressedThisFrame ||
                    keyboard.dKey.wasPressedThisFrame ||
                    keyboard.sKey.wasPressedThisFrame ||
                    keyboard.wKey.wasPressedThisFrame ||
                    keyboard.leftArrowKey.wasPressedThisFrame ||
                    keyboard.rightArrowKey.wasPressedThisFrame ||
                    keyboard.downArrowKey.wasPressedThisFrame ||
                    keyboard.upArrowKey.wasPressedThisFrame ||
                    keyboard.zKey.wasPressedThisFrame ||
                    keyboard.xKey.wasPressedThisFrame ||
                    keyboard.qKey.wasPressedThisFrame ||
                    keyboard.eKey.wasPressedThisFrame ||
                    keyboard.rKey.wasPressedThisFrame);
        }

        private static string ReadRawKeyState()
        {
            var k = Keyboard.current;
            var parts = new List<string>();
            AddKeyState(parts, "A", Input.GetKey(KeyCode.A), k != null && k.aKey.isPressed);
            AddKeyState(parts, "D", Input.GetKey(KeyCode.D), k != null && k.dKey.isPressed);
            AddKeyState(parts, "S", Input.GetKey(KeyCode.S), k != null && k.sKey.isPressed);
            AddKeyState(parts, "W", Input.GetKey(KeyCode.W), k != null && k.wKey.isPressed);
            AddKeyState(parts, "Left", Input.GetKey(KeyCode.LeftArrow), k != null && k.leftArrowKey.isPressed);
            AddKeyState(parts, "Right", Input.GetKey(KeyCode.RightArrow), k != null && k.rightArrowKey.isPressed);
            AddKeyState(parts, "Down", Input.GetKey(KeyCode.DownArrow), k != null && k.downArrowKey.isPressed);
            AddKeyState(parts, "Up", Input.GetKey(KeyCode.UpArrow), k != null && k.upArrowKey.isPressed);
            AddKeyState(parts, "Z", Input.GetKey(KeyCode.Z), k != null && k.zKey.isPressed);
            AddKeyState(parts, "X", Input.GetKey(KeyCode.X), k != null && k.xKey.isPressed);
            AddKeyState(parts, "Q", Input.GetKey(KeyCode.Q), k != null && k.qKey.isPressed);
            AddKeyState(parts, "E", Input.GetKey(KeyCode.E), k != null && k.eKey.isPressed);
            AddKeyState(parts, "R", Input.GetKey(KeyCode.R), k != null && k.rKey.isPressed);
            AddKeyState(parts, "Shift", IsShiftPressed(), false);
            return parts.Count > 0 ? string.Join("+", parts.ToArray()) : "<none>";
        }

        private static void AddKeyState(List<string> parts, string label, bool legacyPressed, bool inputSystemPressed)
        {
            if (legacyPressed || inputSystemPressed)
            {
                parts.Add(label);
            }
        }

        /// <summary>
        /// True only when the action's enabled property reads as false; a missing action or
        /// property counts as not disabled.
        /// </summary>
        private static bool IsInputActionDisabled(object owner, string fieldName)
        {
            var action = GetFieldValue(owner, fieldName);
            var enabled = GetPropertyValue(action, "enabled");
            return enabled is bool && !(bool)enabled;
        }

        private static string ReadPlayerActionState(Component manager)
        {
            return ReadPlayerActionState(GetFieldValue(manager, "_playerController"));
        }

        private static string ReadPlayerActionState(object controller)
        {
            if (controller == null)
            {
                return "controller=<null>";
            }
            var parts = new List<string>();
            AddActionState(parts, controller, "_moveAction", "move");
            AddActionState(parts, controller, "_dodgeAction", "dodge");
            AddActionState(parts, controller, "_attack1Action", "attack1");
            AddActionState(parts, controller, "_attack2Action", "attack2");
            AddActionState(parts, controller, "_talkAction", "talk");
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// Reports "null" for a missing action field, and otherwise "on" or "off".
        /// </summary>
        private static void AddActionState(List<string> parts, object owner, string fieldName, string label)
        {
            var action = GetFieldValue(owner, fieldName);
            var enabled = GetPropertyValue(action, "enabled");
            var text = enabled is bool && (bool)enabled ? "on" : "off";
            if (action == null)
            {
                text = "null";
            }
            parts.Add(label + "=" + text);
        }

        private static string DescribePlayerActionBindings(Component manager)
        {
            var controller = GetFieldValue(manager, "_playerController");
            if (controller == null)
            {
                return "controller=<null>";
            }
            var parts = new List<string>();
            AddActionBinding(parts, controller, "_moveAction", "move");
            AddActionBinding(parts, controller, "_dodgeAction", "dodge");
            AddActionBinding(parts, controller, "_attack1Action", "attack1");
            AddActionBinding(parts, controller, "_attack2Action", "attack2");
            AddActionBinding(parts, controller, "_talkAction", "talk");
            return string.Join(";", parts.ToArray());
        }

        private static void AddActionBinding(List<string> parts, object owner, string fieldName, string label)
        {
            parts.Add(label + "{" + DescribeInputAction(GetFieldValue(owner, fieldName) as InputAction) + "}");
        }

        /// <summary>
        /// Describes at most six skill buttons found in the scene.
        /// </summary>
        private static string DescribeSkillButtons()
        {
            var parts = new List<string>();
            var components = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Battle.SkillButton")
                {
                    continue;
                }
                parts.Add(DescribeSkillButton(component));
                if (parts.Count >= 6)
                {
                    break;
                }
            }
            return parts.Count > 0 ? string.Join(" | ", parts.ToArray()) : "<none>";
        }

        /// <summary>
        /// Diagnostic dump of one skill button. A missing _active field counts as active, and the
        /// remaining cooldown is read from _currentCooldownTime or, failing that, _currentCoolDown.
        /// </summary>
        private static string DescribeSkillButton(Component button)
        {
            var key = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(button, "_keyText")));
            var path = CleanDiagnosticValue(GetFieldValue(button, "_inputActionPath"));
            var data = GetFieldValue(button, "_data");
            var dataKey = ReadPropertyString(data, "Key");
            var dataName = ResolveBattleSkillName(data);
            var active = GetFieldValue(button, "_active");
            var isCoolDown = GetFieldValue(button, "_isCoolDown");
            var cooldownTime = ReadFloatField(button, "_cooldownTime");
            float currentRemaining;
            var currentField = "_currentCooldownTime";
            if (!TryReadFloatField(button, "_currentCooldownTime", out currentRemaining))
            {
                currentField = "_currentCoolDown";
                TryReadFloatField(button, "_currentCoolDown", out currentRemaining);
            }
            var action = GetFieldValue(button, "_inputAction") as InputAction;
            var originalActive = !(active is bool) || (bool)active;
            var originalCoolDown = isCoolDown is bool && (bool)isCoolDown;
            var cooldownText = RealtimeBattleText.SkillCooldown(
                originalActive,
                originalCoolDown,
                cooldownTime,
                currentRemaining);
            return ObjectName(button) +
                "(key=" + key +
                ",path=" + path +
                ",data=" + dataKey +
                ",name=" + dataName +
                ",active=" + CleanDiagnosticValue(active) +
                ",cooldown=" + CleanDiagnosticValue(isCoolDown) +
                ",currentField=" + currentField +
                ",currentRemaining=" + currentRemaining.ToString("0.00", CultureInfo.InvariantCulture) +
                ",cooldownText=" + cooldownText +
                ",action=" + DescribeInputAction(action) +
                ")";
        }

        /// <summary>
        /// Describes an action and each of its bindings. ToDisplayString can throw for some
        /// bindings, and such a binding then shows an empty display.
        /// </summary>
        private static string DescribeInputAction(InputAction action)
        {
            if (action == null)
            {
                return "<null>";
            }
            var parts = new List<string>();
            parts.Add("name=" + CleanDiagnosticValue(action.name));
            parts.Add("enabled=" + action.enabled);
            parts.Add("phase=" + action.phase);
            var bindings = new List<string>();
            var actionBindings = action.bindings;
            for (var i = 0; i < actionBindings.Count; i++)
            {
                var binding = actionBindings[i];
                var display = string.Empty;
                try
                {
                    display = binding.ToDisplayString(InputBinding.DisplayStringOptions.DontOmitDevice);
                }
                catch
                {
                }
                var path = binding.effectivePath;
                if (string.IsNullOrEmpty(path))
                {
                    path = binding.path;
                }
                var bindingText = i.ToString(CultureInfo.InvariantCulture) +
                    ":display=" + RealtimeBattleText.CleanKeyLabel(display) +
                    ",path=" + CleanDiagnosticValue(path) +
                    ",groups=" + CleanDiagnosticValue(binding.groups);
                if (!string.IsNullOrEmpty(binding.overridePath))
                {
                    bindingText += ",override=" + CleanDiagnosticValue(binding.overridePath);
                }
                if (binding.isComposite)
                {
                    bindingText += ",composite";
                }
                if (binding.isPartOfComposite)
                {
                    bindingText += ",part";
                }
                bindings.Add(bindingText);
            }
            parts.Add("bindings=[" + string.Join("/", bindings.ToArray()) + "]");
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// Diagnostic of manager flags and player capability checks. Values that are null or could
        /// not be read are left out by AddDiagnosticValue.
        /// </summary>
        private static string ReadPlayerBattleState(Component manager)
        {
            var parts = new List<string>();
            AddDiagnosticValue(parts, "ready", GetPropertyValue(manager, "IsReady"));
            AddDiagnosticValue(parts, "pause", GetPropertyValue(manager, "IsPause"));
            AddDiagnosticValue(parts, "gameOver", GetPropertyValue(manager, "IsGameOver"));
            AddDiagnosticValue(parts, "hotkey", GetPropertyValue(manager, "EnableHotKey"));

            var controller = GetFieldValue(manager, "_playerController");
            var player = GetFieldValue(controller, "_player");
            // Falls back to the manager's _player when the controller's player exposes no
            // Character.
            var character = GetPropertyValue(player, "Character") ?? GetFieldValue(manager, "_player");
            AddDiagnosticValue(parts, "loseControl", GetPropertyValue(character, "LoseControl"));
            AddDiagnosticValue(parts, "actionProcessing", GetPropertyValue(player, "ActionProcessing"));
            AddDiagnosticValue(parts, "isDash", GetPropertyValue(player, "IsDash"));
            AddDiagnosticValue(parts, "isDead", GetPropertyValue(character, "IsDead"));
            AddDiagnosticRatio(parts, "hp", GetPropertyValue(player, "Health"));
            AddDiagnosticRatio(parts, "mana", GetPropertyValue(player, "Mana"));
            var movement = GetPropertyValue(character, "Movement");
            AddDiagnosticValue(parts, "speed", GetPropertyValue(movement, "CurrentSpeed"));
            AddDiagnosticValue(parts, "canDodge", InvokeMethod(player, "CanDodge"));
            AddDiagnosticValue(parts, "canAttack1", InvokeMethod(player, "CanAttack1"));
            AddDiagnosticValue(parts, "canAttack2", InvokeMethod(player, "CanAttack2"));
            AddDiagnosticValue(parts, "canAttack3", InvokeMethod(player, "CanAttack3"));
            AddDiagnosticValue(parts, "canTalk", InvokeMethod(player, "CanTalk"));
            AddDiagnosticValue(parts, "pressedDodge", InvokeMethod(controller, "DodgePressed"));
            AddDiagnosticValue(parts, "pressAttack1", InvokeMethod(controller, "Attack1Pressed"));
            AddDiagnosticValue(parts, "pressAttack2", InvokeMethod(controller, "Attack2Pressed"));
            AddDiagnosticValue(parts, "pressAttack3", InvokeMethod(controller, "Attack3Pressed"));
            AddDiagnosticValue(parts, "pressTalk", InvokeMethod(controller, "TalkPressed"));
            AddDiagnosticValue(parts, "holdAttack2", GetFieldValue(controller, "_holdAttack2"));
            AddDiagnosticValue(parts, "isCharge", GetFieldValue(controller, "_isCharge"));
            return parts.Count > 0 ? string.Join(",", parts.ToArray()) : "<empty>";
        }

        /// <summary>
        /// Ordinal comparison against the type name of the player state machine's current state.
        /// </summary>
        private bool IsPlayerInEntryReadyState(Component manager)
        {
            return string.Equals(GetPlayerStateName(manager), "ReadyState", StringComparison.Ordinal);
        }

        /// <summary>
        /// Writes at most one line per second, sharing its timestamp with ShouldLogThrottled.
        /// </summary>
        private void LogReadyTransitionThrottled(Component manager)
        {
            var now = DateTime.UtcNow.Ticks;
            if (_lastDiagnosticTicks != 0 && now - _lastDiagnosticTicks < TimeSpan.TicksPerSecond)
            {
                return;
            }
            _lastDiagnosticTicks = now;
            Log("Entry ReadyState; scanners/hotkeys suspended. " + ReadReadyTransitionState(manager));
        }

        /// <summary>
        /// Diagnostic of the entry transition. The distance to the ready point is horizontal only,
        /// with y set to 0 on both points.
        /// </summary>
        private static string ReadReadyTransitionState(Component manager)
        {
            var parts = new List<string>();
            var player = GetFieldValue(manager, "_player") as Component;
            var state = GetPlayerState(manager);
            AddDiagnosticValue(
                parts,
                "state",
                state == null ? null : state.GetType().Name);
            AddDiagnosticValue(parts, "stateCanTransition", GetPropertyValue(state, "CanTransition"));
            AddDiagnosticValue(parts, "ready", GetPropertyValue(manager, "IsReady"));
            AddDiagnosticValue(parts, "pause", GetPropertyValue(manager, "IsPause"));
            AddDiagnosticValue(parts, "deltaTime", Time.deltaTime);
            AddDiagnosticValue(parts, "timeScale", Time.timeScale);
            if (player != null)
            {
                var position = player.transform.position;
                parts.Add("player=" + FormatVector(position));
                var readyPoint = GetPropertyValue(player, "ReadyPoint") as Transform;
                if (readyPoint == null)
                {
                    readyPoint = GetFieldValue(player, "_readyPoint") as Transform;
                }
                if (readyPoint != null)
                {
                    parts.Add("readyPoint=" + FormatVector(readyPoint.position));
                    var distance = Vector3.Distance(
                        new Vector3(position.x, 0f, position.z),
                        new Vector3(readyPoint.position.x, 0f, readyPoint.position.z));
                    AddDiagnosticValue(parts, "readyDistance", distance);
                }
                var reachDistance = GetFieldValue(player, "ReachDistance");
                AddDiagnosticValue(parts, "reachDistance", reachDistance);
                var movement = GetPropertyValue(player, "Movement");
                AddDiagnosticValue(parts, "speed", GetPropertyValue(movement, "CurrentSpeed"));
            }
            return parts.Count > 0 ? string.Join(",", parts.ToArray()) : "<empty>";
        }

        /// <summary>
        /// Diagnostic of player, animation-root and camera positions and enabled states.
        /// </summary>
        private static string ReadPlayerPositionState(Component manager)
        {
            var parts = new List<string>();
            var player = GetFieldValue(manager, "_player") as Component;
            if (player != null)
            {
                parts.Add("character=" + FormatVector(player.transform.position));
                parts.Add("local=" + FormatVector(player.transform.localPosition));
                var animation = GetPropertyValue(player, "Animation");
                var animationRoot = GetFieldValue(animation, "_root") as Transform;
                if (animationRoot != null)
                {
                    parts.Add("animRootLocal=" + FormatVector(animationRoot.localPosition));
                    parts.Add("animRootScale=" + FormatVector(animationRoot.localScale));
                }
                var controller = player.GetComponent("Mortal.Battle.PlayerStateMachine");
                var machine = GetFieldValue(controller, "_stateMachine");
                var state = GetPropertyValue(machine, "CurrentState");
                if (state != null)
                {
                    parts.Add("state=" + state.GetType().Name);
                }
            }

            var camera = GetFieldValue(manager, "_camera") as Component;
            if (camera != null)
            {
                var behaviour = camera as Behaviour;
                parts.Add("camera=" + FormatVector(camera.transform.position));
                parts.Add("cameraEnabled=" + camera.gameObject.activeInHierarchy + "/" + (behaviour != null && behaviour.enabled));
            }
            var playerCamera = GetFieldValue(manager, "_playerCamera") as Component;
            if (playerCamera != null)
            {
                var behaviour = playerCamera as Behaviour;
                parts.Add("playerCamera=" + FormatVector(playerCamera.transform.position));
                parts.Add("playerCameraEnabled=" + playerCamera.gameObject.activeInHierarchy + "/" + (behaviour != null && behaviour.enabled));
            }
            var main = Camera.main;
            if (main != null)
            {
                parts.Add("mainCamera=" + FormatVector(main.transform.position));
            }
            return parts.Count > 0 ? string.Join(",", parts.ToArray()) : "<empty>";
        }

        /// <summary>
        /// Reads CurrentState from the _stateMachine of the player's PlayerStateMachine component.
        /// The result is null if any step is missing.
        /// </summary>
        private static object GetPlayerState(Component manager)
        {
            var player = GetFieldValue(manager, "_player") as Component;
            if (player == null)
            {
                return null;
            }
            var controller = player.GetComponent("Mortal.Battle.PlayerStateMachine");
            var machine = GetFieldValue(controller, "_stateMachine");
            return GetPropertyValue(machine, "CurrentState");
        }

        private static string GetPlayerStateName(Component manager)
        {
            var state = GetPlayerState(manager);
            return state == null ? string.Empty : state.GetType().Name;
        }

        /// <summary>
        /// Tries the health pair first, then the mana pair, on the same object. If neither pair is
        /// found, nothing is added.
        /// </summary>
        private static void AddDiagnosticRatio(List<string> parts, string label, object instance)
        {
            var current = GetPropertyValue(instance, "CurrentHealth");
            var max = GetPropertyValue(instance, "MaxHealth");
            if (current == null && max == null)
            {
                current = GetPropertyValue(instance, "CurrentMana");
                max = GetPropertyValue(instance, "MaxMana");
            }
            if (current == null && max == null)
            {
                return;
            }
            parts.Add(label + "=" + CleanDiagnosticValue(current) + "/" + CleanDiagnosticValue(max));
        }

        private static void AddDiagnosticValue(List<string> parts, string label, object value)
        {
            if (value == null || value == Missing.Value)
            {
                return;
            }
            parts.Add(label + "=" + CleanDiagnosticValue(value));
        }

        /// <summary>
        /// Floats and doubles are printed with two decimals in invariant culture, so 1.5f becomes
        /// "1.50". Other values are cleaned text, and null or Missing.Value prints "&lt;null&gt;".
        /// </summary>
        private static string CleanDiagnosticValue(object value)
        {
            if (value == null || value == Missing.Value)
            {
                return "<null>";
            }
            if (value is float)
            {
                return ((float)value).ToString("0.00", CultureInfo.InvariantCulture);
            }
            if (value is double)
            {
                return ((double)value).ToString("0.00", CultureInfo.InvariantCulture);
            }
            return AccessibleText.Clean(value.ToString());
        }

        /// <summary>
        /// Speaks the x and z coordinates, the ground-plane axes used for all distances in this
        /// class.
        /// </summary>
        private void AnnouncePosition(Component manager)
        {
            var position = GetPlayerPosition(manager);
            var text = RealtimeBattleText.Position(position.x, position.z);
            Log("AnnouncePosition position=" + FormatVector(position) + " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly("realtime-position:" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Remaining counts come from each spawner's CurrentCount. A count missing on one spawner
        /// falls back to that side's active count, and the log names spawners as the source if any
        /// of the three was found.
        /// </summary>
        private void AnnounceBattleSummary(Component manager)
        {
            var activeCounts = CountActiveTargets(manager);
            bool usedSpawnerCounts;
            var remainingCounts = ReadRemainingCounts(manager, activeCounts, out usedSpawnerCounts);
            var dropCount = CountDropItems();
            var text = RealtimeBattleText.DetailedSummary(
                remainingCounts.Friends,
                remainingCounts.Enemies,
                remainingCounts.Neutrals,
                dropCount,
                activeCounts.Friends,
                activeCounts.Enemies,
                activeCounts.Neutrals);
            Log(
                "AnnounceSummary dataSource=" + (usedSpawnerCounts ? "spawner.CurrentCount" : "activeEntitiesFallback") +
                " remaining=" + remainingCounts.ToDiagnosticString() +
                " active=" + activeCounts.ToDiagnosticString() +
                " items=" + dropCount +
                " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly("realtime-summary:" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Time is omitted when the _topTime text is empty; the money total is always included.
        /// </summary>
        private void AnnounceTimeAndMoney(Component manager)
        {
            var time = ReadVisibleTextField(GetFieldValue(manager, "_topTime"), "_text");
            var money = ReadMoney(manager).ToString();
            var parts = new List<string>();
            if (time.Length > 0)
            {
                parts.Add("剩余时间 " + time);
            }
            parts.Add("本场已拾取银两 " + money);
            var text = string.Join("，", parts.ToArray());
            Log("AnnounceTimeAndMoney text=" + text);
            AccessibilityRuntime.AnnounceReadOnly("realtime-time-money:" + DateTime.UtcNow.Ticks, text);
        }

        private void ToggleDamageAnnouncements()
        {
            var enabled = AccessibilityRuntime.ToggleRealtimeDamageAnnouncement();
            var text = RealtimeBattleText.DamageToggle(enabled);
            Log("ToggleDamageAnnouncements enabled=" + enabled + " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-damage-toggle:" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Prefers clicking the pause panel's give-up button. Otherwise it calls ShowGameOver with
        /// the EnemyWin enum value and true through reflection. A void method returns null from
        /// Invoke, which is not Missing.Value and so counts as success.
        /// </summary>
        private void SurrenderBattle(Component manager)
        {
            if (!CanSurrenderBattle(manager))
            {
                Log(
                    "Backspace surrender ignored root=" + ObjectName(manager) +
                    " isReady=" + GetPropertyValue(manager, "IsReady") +
                    " isGameOver=" + GetPropertyValue(manager, "IsGameOver") +
                    " enableHotKey=" + GetPropertyValue(manager, "EnableHotKey") +
                    " disablePause=" + IsPauseDisabled(manager));
                AccessibilityRuntime.AnnounceReadOnly(
                    "realtime-surrender-disabled:" + DateTime.UtcNow.Ticks,
                    "当前不能投降");
                return;
            }

            var pausePanel = GetFieldValue(manager, "_pausePanel") as Component;
            var giveup = GetFieldValue(pausePanel, "_giveupButton") as Button;
            if (giveup != null)
            {
                Log(
                    "Backspace surrender invoking pause giveup button root=" + ObjectName(manager) +
                    " pausePanel=" + ObjectName(pausePanel) +
                    " button=" + ObjectName(giveup) +
                    " isPause=" + GetPropertyValue(manager, "IsPause"));
                giveup.onClick.Invoke();
                AccessibilityRuntime.AnnounceReadOnly(
                    "realtime-surrender:" + DateTime.UtcNow.Ticks,
                    RealtimeBattleText.Surrender());
                return;
            }

            var gameOverType = FindType("Mortal.Battle.GameOverType");
            var enemyWin = gameOverType == null ? null : Enum.Parse(gameOverType, "EnemyWin");
            var result = enemyWin == null ? Missing.Value : InvokeMethod(manager, "ShowGameOver", enemyWin, true);
            Log(
                "Backspace surrender fallback root=" + ObjectName(manager) +
                " pausePanel=" + ObjectName(pausePanel) +
                " button=<null> enum=" + ObjectName(enemyWin) +
                " result=" + ObjectName(result));
            if (result != Missing.Value)
            {
                AccessibilityRuntime.AnnounceReadOnly(
                    "realtime-surrender:" + DateTime.UtcNow.Ticks,
                    RealtimeBattleText.Surrender());
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly("realtime-surrender-failed:" + DateTime.UtcNow.Ticks, "投降失败");
        }

        /// <summary>
        /// Each flag blocks only when it reads as a bool of the blocking value, so missing
        /// properties do not block. The level data's DisablePause is checked last.
        /// </summary>
        private static bool CanSurrenderBattle(Component manager)
        {
            if (manager == null)
            {
                return false;
            }

            var gameOver = GetPropertyValue(manager, "IsGameOver");
            if (gameOver is bool && (bool)gameOver)
            {
                return false;
            }

            var ready = GetPropertyValue(manager, "IsReady");
            if (ready is bool && !(bool)ready)
            {
                return false;
            }

            var hotKey = GetPropertyValue(manager, "EnableHotKey");
            if (hotKey is bool && !(bool)hotKey)
            {
                return false;
            }

            return !IsPauseDisabled(manager);
        }

        private static bool IsPauseDisabled(Component manager)
        {
            var levelData = GetFieldValue(manager, "_levelData");
            var disablePause = GetPropertyValue(levelData, "DisablePause");
            return disablePause is bool && (bool)disablePause;
        }

        /// <summary>
        /// When no skill button carries the key label, the key is spoken with empty name, cooldown
        /// and description.
        /// </summary>
        private void AnnounceSkillSlot(string key)
        {
            var button = FindSkillButtonByKey(key);
            var text = button != null ? BuildSkillButtonText(button, key) : RealtimeBattleText.Skill(key, string.Empty, string.Empty, string.Empty);
            Log("AnnounceSkill key=" + key + " button=" + ObjectName(button) + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("realtime-skill:" + key + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Collects targets again on every press, so indices follow the current distance order
        /// rather than a fixed list. An index below 0 after the move means the filter matched
        /// nothing.
        /// </summary>
        private void MoveTarget(Component manager, int delta)
        {
            var targets = CollectTargets(manager, _targetType);
            _targetIndex = RealtimeBattleTargetCursor.MoveIndex(
                _targetIndex,
                delta,
                targets.Count);
            if (_targetIndex < 0)
            {
                var empty = "目标类型 " + _targetType + " 没有目标";
                Log("MoveTarget empty type=" + _targetType + " delta=" + delta);
                AccessibilityRuntime.AnnounceReadOnly("realtime-target-empty:" + DateTime.UtcNow.Ticks, empty);
                return;
            }
            var target = targets[_targetIndex];
            PlayHoverSound(target.GameObject);
            var text = BuildTargetAnnouncement(target);
            Log("MoveTarget type=" + _targetType + " index=" + _targetIndex + "/" + targets.Count + " target=" + ObjectName(target.GameObject) + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-target:" + target.GameObject.GetInstanceID() + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Also collects targets again, so the same index can name a different object once
        /// distances have changed.
        /// </summary>
        private void AnnounceCurrentTarget(Component manager)
        {
            var target = GetCurrentTarget(manager);
            if (target == null)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-target-none:" + DateTime.UtcNow.Ticks, "没有当前目标");
                Log("AnnounceCurrentTarget failed; no current target.");
                return;
            }
            var text = BuildTargetAnnouncement(target);
            Log("AnnounceCurrentTarget target=" + ObjectName(target.GameObject) + " text=" + Preview(text) + " locked=false playerAttacksUseFacingDirection");
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-target-repeat:" + target.GameObject.GetInstanceID() + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Details are given only for targets with a Character component. Drop items are skipped
        /// with just a log line.
        /// </summary>
        private void AnnounceCurrentTargetDetails(Component manager)
        {
            var target = GetCurrentTarget(manager);
            if (target == null)
            {
                AccessibilityRuntime.AnnounceReadOnly(
                    "realtime-target-details-none:" + DateTime.UtcNow.Ticks, "没有当前目标");
                return;
            }
            if (!target.IsCharacter)
            {
                Log("Target details skipped for non-character target=" + ObjectName(target.GameObject));
                return;
            }

            var text = RealtimeBattleText.TargetDetails(
                target.Name,
                FormatHealth(target.Character),
                FormatPlayerMana(target.Character),
                ReadStateEffects(target.Character));
            Log("AnnounceTargetDetails target=" + ObjectName(target.GameObject) + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly(
                "realtime-target-details:" + target.GameObject.GetInstanceID() +
                ":" + DateTime.UtcNow.Ticks,
                text);
        }

        private TargetInfo GetCurrentTarget(Component manager)
        {
            var targets = CollectTargets(manager, _targetType);
            if (_targetIndex < 0 || _targetIndex >= targets.Count)
            {
                return null;
            }
            return targets[_targetIndex];
        }

        private string BuildTargetAnnouncement(TargetInfo target)
        {
            return RealtimeBattleText.Target(
                target.Name,
                target.Dx,
                target.Dy,
                target.Distance);
        }

        /// <summary>
        /// Active Mortal.Battle.Entity objects with a mapped Friend, Enemy or Neutral type, plus
        /// money and potion pickups under the "其他" type. They are sorted nearest first, with ties
        /// broken by name.
        /// </summary>
        private List<TargetInfo> CollectTargets(Component manager, string typeFilter)
        {
            var playerPosition = GetPlayerPosition(manager);
            var result = new List<TargetInfo>();
            var components = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type == null || component.gameObject == null || !component.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (type.FullName == "Mortal.Battle.Entity")
                {
                    var mapped = MapEntityType(GetPropertyValue(component, "CurrentType"));
                    if (mapped.Length == 0 || !MatchesTypeFilter(typeFilter, mapped))
                    {
                        continue;
                    }
                    var character = component.GetComponent("Mortal.Battle.Character");
                    // Entities without a Character component still become targets, but their
                    // IsCharacter flag ends up false.
                    result.Add(BuildTarget(component.gameObject, mapped, BuildEntityName(component, mapped), playerPosition, character, true));
                    continue;
                }
                if (IsDropItemType(type.FullName) && MatchesTypeFilter(typeFilter, "其他"))
                {
                    result.Add(BuildTarget(component.gameObject, "其他", BuildDropName(type.FullName), playerPosition, null, false));
                }
            }
            result.Sort(CompareTargets);
            return result;
        }

        /// <summary>
        /// Dx is the x offset and Dy the z offset from the player, and Distance is planar; for
        /// example, dx 3 and dy 4 give 5.
        /// </summary>
        private TargetInfo BuildTarget(GameObject gameObject, string type, string name, Vector3 playerPosition, Component character, bool isCharacter)
        {
            var position = gameObject.transform.position;
            var dx = position.x - playerPosition.x;
            var dy = position.z - playerPosition.z;
            return new TargetInfo
            {
                GameObject = gameObject,
                Type = type,
                Name = name,
                Dx = dx,
                Dy = dy,
                Distance = Mathf.Sqrt(dx * dx + dy * dy),
                Character = character,
                IsCharacter = isCharacter && character != null
            };
        }

        /// <summary>
        /// Sorts by distance, then by ordinal name, so equal distances keep a stable order between
        /// calls.
        /// </summary>
        private static int CompareTargets(TargetInfo left, TargetInfo right)
        {
            var distance = left.Distance.CompareTo(right.Distance);
            if (distance != 0)
            {
                return distance;
            }
            return string.Compare(left.Name, right.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Counts active entities by side; drop items are not counted.
        /// </summary>
        private BattleCounts CountActiveTargets(Component manager)
        {
            var counts = new BattleCounts();
            var entities = CollectTargets(manager, "全部");
            for (var i = 0; i < entities.Count; i++)
            {
                if (entities[i].Type == "己方")
                {
                    counts.Friends++;
                }
                else if (entities[i].Type == "敌方")
                {
                    counts.Enemies++;
                }
                else if (entities[i].Type == "中立")
                {
                    counts.Neutrals++;
                }
            }
            return counts;
        }

        private BattleCounts ReadRemainingCounts(Component manager, BattleCounts fallback, out bool usedSpawnerCounts)
        {
            bool found1;
            bool found2;
            bool found3;
            var counts = new BattleCounts();
            counts.Friends = ReadSpawnerCurrentCount(manager, "_friendSpawner", fallback.Friends, out found1);
            counts.Enemies = ReadSpawnerCurrentCount(manager, "_enemySpawner", fallback.Enemies, out found2);
            counts.Neutrals = ReadSpawnerCurrentCount(manager, "_neutralSpawner", fallback.Neutrals, out found3);
            usedSpawnerCounts = found1 || found2 || found3;
            return counts;
        }

        /// <summary>
        /// TryReadIntProperty accepts an int or a numeric string. On failure the supplied fallback
        /// is returned and found is false.
        /// </summary>
        private static int ReadSpawnerCurrentCount(Component manager, string fieldName, int fallback, out bool found)
        {
            var spawner = GetFieldValue(manager, fieldName);
            int value;
            if (TryReadIntProperty(spawner, "CurrentCount", out value))
            {
                found = true;
                return value;
            }
            found = false;
            return fallback;
        }

        /// <summary>
        /// Regions are built in a fixed order, but AddRegion drops any region without items, so
        /// indices shift. That is why the skill list is always found by name.
        /// </summary>
        private List<ReadyRegion> BuildReadyRegions(Component manager, Component readyPanel)
        {
            var regions = new List<ReadyRegion>();
            AddRegion(regions, "队伍列表", BuildTeamItems(manager));
            AddRegion(regions, "技能设置", BuildReadySkillItems(readyPanel));
            AddRegion(regions, "技能列表", BuildReadySkillListItems(readyPanel));
            AddRegion(regions, "键盘设定", BuildKeyboardSettingItems(readyPanel));
            AddRegion(regions, "出征按钮", BuildStartItems(readyPanel));
            return regions;
        }

        /// <summary>
        /// Read-only items with null targets: battle name, victory condition and side counts. The
        /// neutral count appears only when it is positive.
        /// </summary>
        private List<ReadyItem> BuildTeamItems(Component manager)
        {
            var items = new List<ReadyItem>();
            var name = ReadBattleName(manager);
            if (name.Length > 0)
            {
                items.Add(new ReadyItem("战意名称 " + name, null));
            }
            var condition = ReadVictoryCondition(manager);
            if (condition.Length > 0)
            {
                items.Add(new ReadyItem("胜利条件 " + condition, null));
            }
            var levelData = GetFieldValue(manager, "_levelData");
            var friends = InvokeInt(levelData, "GetFriendPeople");
            var enemies = InvokeInt(levelData, "GetEnemyPeople");
            var neutrals = ReadIntProperty(levelData, "NeutralPeople");
            items.Add(new ReadyItem("己方 " + friends, null));
            items.Add(new ReadyItem("敌方 " + enemies, null));
            if (neutrals > 0)
            {
                items.Add(new ReadyItem("中立 " + neutrals, null));
            }
            return items;
        }

        /// <summary>
        /// Also rebuilds the slot cache. A button without a key label is named by its 1-based
        /// position, and it is cached only when its resolved slot falls in 1-4.
        /// </summary>
        private List<ReadyItem> BuildReadySkillItems(Component readyPanel)
        {
            var items = new List<ReadyItem>();
            ClearReadySetSkillButtonCache();
            var buttons = GetFieldValue(readyPanel, "_setSkillButtons") as Array;
            if (buttons == null)
            {
                return items;
            }
            for (var i = 0; i < buttons.Length; i++)
            {
                var button = buttons.GetValue(i) as Component;
                if (button == null)
                {
                    continue;
                }
                var key = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(button, "_keyText")));
                if (key.Length == 0)
                {
                    key = (i + 1).ToString();
                }
                var text = BuildSetSkillButtonText(button, key);
                items.Add(new ReadyItem(text, button.gameObject));
                var assignmentSlot = RealtimeBattleSkillAssignment.ResolveTargetSlotIndex(
                    "技能槽 " + key,
                    ReadSkillSlotIndex(button));
                if (assignmentSlot >= 1 && assignmentSlot <= 4)
                {
                    _readySetSkillButtonsBySlot[assignmentSlot] = button;
                }
            }
            return items;
        }

        /// <summary>
        /// Uses the active entries of the panel's _infoButtonList. If that gives nothing, it takes
        /// BattleSkillInfoButton components under active children of the panel.
        /// </summary>
        private List<ReadyItem> BuildReadySkillListItems(Component readyPanel)
        {
            var items = new List<ReadyItem>();
            var battleSkillPanel = FindReadyBattleSkillPanel(readyPanel);
            if (battleSkillPanel == null)
            {
                LogThrottled("Ready skill list panel not found. readyPanel=" + ObjectName(readyPanel));
                return items;
            }

            var infoButtons = GetFieldValue(battleSkillPanel, "_infoButtonList") as IEnumerable;
            if (infoButtons != null)
            {
                foreach (var item in infoButtons)
                {
                    var button = item as Component;
                    if (button == null || button.gameObject == null || !button.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    var text = BuildReadySkillInfoButtonText(button);
                    items.Add(new ReadyItem(text, button.gameObject));
                }
            }

            if (items.Count == 0)
            {
                var fallbackButtons = battleSkillPanel.gameObject.GetComponentsInChildren<Component>(false);
                foreach (var component in fallbackButtons)
                {
                    var type = component != null ? component.GetType() : null;
                    if (type == null || type.FullName != "Mortal.Core.BattleSkillInfoButton")
                    {
                        continue;
                    }
                    var text = BuildReadySkillInfoButtonText(component);
                    items.Add(new ReadyItem(text, component.gameObject));
                }
            }

            Log("Ready skill list built panel=" + ObjectName(battleSkillPanel) + " items=" + items.Count);
            return items;
        }

        private List<ReadyItem> BuildKeyboardSettingItems(Component readyPanel)
        {
            var items = new List<ReadyItem>();
            var button = FindKeyboardSettingButton(readyPanel);
            if (button == null)
            {
                LogThrottled("Ready keyboard setting button not found. panel=" + ObjectName(readyPanel));
                return items;
            }
            items.Add(new ReadyItem("键盘设定", button.gameObject));
            return items;
        }

        /// <summary>
        /// Uses the start button's own text, with a fixed fallback word when the text is empty.
        /// </summary>
        private List<ReadyItem> BuildStartItems(Component readyPanel)
        {
            var items = new List<ReadyItem>();
            var button = GetFieldValue(readyPanel, "_startButton") as Button;
            if (button != null)
            {
                var text = ReadButtonText(button);
                if (text.Length == 0)
                {
                    text = "出征";
                }
                items.Add(new ReadyItem(text, button.gameObject));
            }
            return items;
        }

        /// <summary>
        /// Combines the battle name, victory condition, side counts and every slot text of the
        /// skill-setting region into a single spoken summary.
        /// </summary>
        private string BuildReadySummary(Component manager, List<ReadyRegion> regions)
        {
            var skillLabels = new List<string>();
            for (var regionIndex = 0; regionIndex < regions.Count; regionIndex++)
            {
                var region = regions[regionIndex];
                if (string.Equals(region.Name, "技能设置", StringComparison.Ordinal))
                {
                    for (var itemIndex = 0; itemIndex < region.Items.Count; itemIndex++)
                    {
                        skillLabels.Add(region.Items[itemIndex].Text);
                    }
                }
            }
            var levelData = GetFieldValue(manager, "_levelData");
            var friends = InvokeInt(levelData, "GetFriendPeople");
            var enemies = InvokeInt(levelData, "GetEnemyPeople");
            return RealtimeBattleText.ReadySummary(
                ReadBattleName(manager),
                ReadVictoryCondition(manager),
                friends,
                enemies,
                skillLabels);
        }

        private static void AddRegion(List<ReadyRegion> regions, string name, List<ReadyItem> items)
        {
            if (items != null && items.Count > 0)
            {
                regions.Add(new ReadyRegion(name, items));
            }
        }

        /// <summary>
        /// Ordinal match on region name. It returns -1 for a null list or a missing name.
        /// </summary>
        private static int FindReadyRegionIndex(List<ReadyRegion> regions, string name)
        {
            if (regions == null)
            {
                return -1;
            }
            for (var i = 0; i < regions.Count; i++)
            {
                if (regions[i] != null && string.Equals(regions[i].Name, name, StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool ContainsReadyText(List<ReadyItem> items, string text)
        {
            for (var i = 0; i < items.Count; i++)
            {
                if (items[i].Text == text)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Slot buttons speak name and description with an empty cooldown.
        /// </summary>
        private string BuildSetSkillButtonText(Component button, string key)
        {
            var data = GetPropertyValue(button, "Data");
            var name = ResolveBattleSkillName(data);
            var description = ResolveBattleSkillDesc(data);
            return RealtimeBattleText.Skill(key, name, string.Empty, description);
        }

        /// <summary>
        /// Skill list entries use the Data property or _data field. When no localized name exists,
        /// the cleaned object name is used, and the _used flag is passed along.
        /// </summary>
        private string BuildReadySkillInfoButtonText(Component button)
        {
            var data = GetPropertyValue(button, "Data");
            if (data == null)
            {
                data = GetFieldValue(button, "_data");
            }
            var name = ResolveBattleSkillName(data);
            var description = ResolveBattleSkillDesc(data);
            var used = GetFieldValue(button, "_used");
            var usedBool = used is bool && (bool)used;
            if (name.Length == 0)
            {
                name = CleanObjectName(button != null && button.gameObject != null ? button.gameObject.name : string.Empty);
            }
            var text = RealtimeBattleText.ReadySkillListItem(name, description, usedBool);
            Log("Ready skill list item button=" + ObjectName(button) + " used=" + usedBool + " data=" + CleanDiagnosticValue(ReadPropertyString(data, "Key")) + " text=" + Preview(text));
            return text;
        }

        private string BuildSkillButtonText(Component button, string key)
        {
            var data = GetFieldValue(button, "_data");
            var name = ResolveBattleSkillName(data);
            var description = ResolveBattleSkillDesc(data);
            var cooldown = ReadSkillCooldown(button);
            return RealtimeBattleText.Skill(key, name, cooldown, description);
        }

        /// <summary>
        /// Builds the cooldown phrase. It uses the pre-guard active flag while Shift is held, and
        /// falls back from _currentCooldownTime to _currentCoolDown for the remaining time.
        /// </summary>
        private string ReadSkillCooldown(Component button)
        {
            var activeForRead = ReadOriginalSkillButtonActive(button);
            var isCoolDownObj = GetFieldValue(button, "_isCoolDown");
            var isCoolDown = isCoolDownObj is bool && (bool)isCoolDownObj;
            float cooldownTime;
            TryReadFloatField(button, "_cooldownTime", out cooldownTime);
            float currentRemaining;
            var currentField = "_currentCooldownTime";
            if (!TryReadFloatField(button, "_currentCooldownTime", out currentRemaining))
            {
                currentField = "_currentCoolDown";
                TryReadFloatField(button, "_currentCoolDown", out currentRemaining);
            }
            var text = RealtimeBattleText.SkillCooldown(activeForRead, isCoolDown, cooldownTime, currentRemaining);
            Log(
                "ReadSkillCooldown button=" + ObjectName(button) +
                " activeForRead=" + activeForRead +
                " shiftGuard=" + _shiftGuardActive +
                " rawActive=" + CleanDiagnosticValue(GetFieldValue(button, "_active")) +
                " isCooldown=" + isCoolDown +
                " cooldownTime=" + cooldownTime.ToString("0.00", CultureInfo.InvariantCulture) +
                " currentField=" + currentField +
                " currentRemaining=" + currentRemaining.ToString("0.00", CultureInfo.InvariantCulture) +
                " text=" + CleanDiagnosticValue(text));
            return text;
        }

        /// <summary>
        /// While the Shift guard is on, the live _active flag has been forced false, so the
        /// snapshot value is returned when one exists. A missing field counts as active.
        /// </summary>
        private bool ReadOriginalSkillButtonActive(Component button)
        {
            var activeObj = GetFieldValue(button, "_active");
            var activeNow = !(activeObj is bool) || (bool)activeObj;
            if (button != null && button.gameObject != null && _shiftGuardActive)
            {
                var id = button.gameObject.GetInstanceID();
                bool original;
                if (_skillActiveSnapshot.TryGetValue(id, out original))
                {
                    return original;
                }
            }
            return activeNow;
        }

        /// <summary>
        /// Returns the first scene SkillButton whose cleaned key label equals the key, ignoring
        /// case.
        /// </summary>
        private Component FindSkillButtonByKey(string key)
        {
            var components = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Battle.SkillButton")
                {
                    continue;
                }
                var label = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(component, "_keyText")));
                if (string.Equals(label, RealtimeBattleText.CleanKeyLabel(key), StringComparison.OrdinalIgnoreCase))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// While Shift is held, it forces every skill button's _active to false and disables its
        /// input action, so Shift+Q/W/E/R can announce a slot without the button reacting. Scans
        /// repeat every SkillGuardScanIntervalMs to catch buttons that appear later.
        /// </summary>
        private void GuardSkillHotkeysWhenShiftHeld()
        {
            var shift = IsShiftPressed();
            if (!shift)
            {
                // Releasing Shift restores the buttons and clears the scan timestamp, so the guard
                // scans again as soon as Shift is pressed next.
                RestoreSkillHotkeys();
                _lastSkillGuardScanTicks = 0;
                return;
            }

            var now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(
                now,
                ref _lastSkillGuardScanTicks,
                SkillGuardScanIntervalMs))
            {
                return;
            }

            var components = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Battle.SkillButton")
                {
                    continue;
                }
                var id = component.gameObject.GetInstanceID();
                // Snapshots are taken only once per button, so they keep the value from before the
                // guard.
                if (!_skillActiveSnapshot.ContainsKey(id))
                {
                    var active = GetFieldValue(component, "_active");
                    _skillActiveSnapshot[id] = active is bool && (bool)active;
                }

                SetFieldValue(component, "_active", false);

                var action = GetFieldValue(component, "_inputAction");
                if (action != null)
                {
                    if (!_skillInputEnabledSnapshot.ContainsKey(id))
                    {
                        var enabled = GetPropertyValue(action, "enabled");
                        _skillInputEnabledSnapshot[id] = enabled is bool && (bool)enabled;
                    }
                    InvokeMethod(action, "Disable");
                }
            }

            if (!_shiftGuardActive)
            {
                _shiftGuardActive = true;
                Log("Shift skill guard enabled buttons=" + _skillActiveSnapshot.Count);
            }
        }

        /// <summary>
        /// Writes back each recorded _active flag and re-enables only actions recorded as enabled,
        /// leaving actions that were already disabled as they were. Snapshots for buttons no longer
        /// in the scene are simply discarded.
        /// </summary>
        private void RestoreSkillHotkeys()
        {
            if (!_shiftGuardActive && _skillActiveSnapshot.Count == 0)
            {
                return;
            }
            var components = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Battle.SkillButton")
                {
                    continue;
                }
                var id = component.gameObject.GetInstanceID();
                bool active;
                if (_skillActiveSnapshot.TryGetValue(id, out active))
                {
                    SetFieldValue(component, "_active", active);
                }

                bool enabled;
                var action = GetFieldValue(component, "_inputAction");
                if (action != null && _skillInputEnabledSnapshot.TryGetValue(id, out enabled))
                {
                    if (enabled)
                    {
                        InvokeMethod(action, "Enable");
                    }
                }
            }
            Log("Shift skill guard restored buttons=" + _skillActiveSnapshot.Count);
            _skillActiveSnapshot.Clear();
            _skillInputEnabledSnapshot.Clear();
            _shiftGuardActive = false;
        }

        /// <summary>
        /// Active when the panel is visible and IsReady does not read as true; a missing IsReady
        /// counts as not ready.
        /// </summary>
        private static bool IsReadyPanelActive(Component manager, Component readyPanel)
        {
            if (readyPanel == null || !IsVisible(readyPanel.gameObject))
            {
                return false;
            }
            var ready = GetPropertyValue(manager, "IsReady");
            return !(ready is bool) || !(bool)ready;
        }

        private static void DisableReadyStartInputHotkey(Component readyPanel)
        {
            var start = GetFieldValue(readyPanel, "_startButton") as Button;
            if (start == null)
            {
                return;
            }
            var inputButton = start.GetComponent("Mortal.Core.InputButton");
            if (inputButton != null)
            {
                InvokeMethod(inputButton, "SetActive", false);
            }
        }

        /// <summary>
        /// Returns the text before its first full-width comma; for example, "A，B" gives "A". With
        /// no comma, or a comma at the start, the whole cleaned text is returned.
        /// </summary>
        private static string ReadySlotLabel(string text)
        {
            var clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return string.Empty;
            }
            var comma = clean.IndexOf('，');
            if (comma <= 0)
            {
                return clean;
            }
            return clean.Substring(0, comma);
        }

        /// <summary>
        /// Requires both IsGameOver true and a visible _gameOver panel.
        /// </summary>
        private static bool IsGameOverPanelActive(Component manager)
        {
            var gameOver = GetPropertyValue(manager, "IsGameOver");
            if (!(gameOver is bool) || !(bool)gameOver)
            {
                return false;
            }
            var panel = GetFieldValue(manager, "_gameOver") as Component;
            return panel != null && IsVisible(panel.gameObject);
        }

        /// <summary>
        /// Prefers the localized name whenever localization returns something other than the key.
        /// It then falls back to the visible _enemyNameText and finally to the raw key.
        /// </summary>
        private static string ReadBattleName(Component manager)
        {
            var levelData = GetFieldValue(manager, "_levelData");
            var key = InvokeMethod(levelData, "GetNameKey");
            var keyText = key != null ? AccessibleText.Clean(key.ToString()) : string.Empty;
            // Prefer the resolved localized name over the raw translation key.
            var localized = ResolveLocalizedText(keyText);
            if (localized.Length > 0 && localized != keyText)
            {
                return localized;
            }
            var visible = ReadVisibleTextField(manager, "_enemyNameText");
            return visible.Length > 0 ? visible : keyText;
        }

        /// <summary>
        /// Reads the property VitoryDefeat by its exact name. A timed victory adds the level Time
        /// value, and the parts are joined with a full-width comma.
        /// </summary>
        private static string ReadVictoryCondition(Component manager)
        {
            var levelData = GetFieldValue(manager, "_levelData");
            var timeout = GetPropertyValue(levelData, "VictoryTimeout");
            var defeat = GetPropertyValue(levelData, "VitoryDefeat");
            var parts = new List<string>();
            if (timeout is bool && (bool)timeout)
            {
                var time = GetPropertyValue(levelData, "Time");
                parts.Add("限时 " + (time != null ? time.ToString() : string.Empty));
            }
            if (defeat is bool && (bool)defeat)
            {
                parts.Add("歼灭敌人");
            }
            return parts.Count > 0 ? string.Join("，", parts.ToArray()) : string.Empty;
        }

        /// <summary>
        /// Heuristic for help text: brackets, ESC, arrow or controls words, or a skill word
        /// together with Q.
        /// </summary>
        private static bool LooksLikeKeyboardHelp(string text)
        {
            var clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return false;
            }
            return clean.IndexOf("[", StringComparison.Ordinal) >= 0 ||
                clean.IndexOf("ESC", StringComparison.OrdinalIgnoreCase) >= 0 ||
                clean.IndexOf("箭头", StringComparison.Ordinal) >= 0 ||
                clean.IndexOf("操作", StringComparison.Ordinal) >= 0 ||
                (clean.IndexOf("技能", StringComparison.Ordinal) >= 0 && clean.IndexOf("Q", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string[] ReadAllVisibleTexts()
        {
            var result = new List<string>();
            var texts = UnityEngine.Object.FindObjectsOfType<Text>();
            for (var i = 0; i < texts.Length; i++)
            {
                if (texts[i] == null || !IsVisible(texts[i].gameObject))
                {
                    continue;
                }
                AddDistinct(result, texts[i].text);
            }
            var tmpTexts = UnityEngine.Object.FindObjectsOfType<TMP_Text>();
            for (var i = 0; i < tmpTexts.Length; i++)
            {
                if (tmpTexts[i] == null || !IsVisible(tmpTexts[i].gameObject))
                {
                    continue;
                }
                AddDistinct(result, tmpTexts[i].text);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Searches inactive children too, then filters with IsVisible. Cleaned, distinct texts are
        /// joined with a full-width comma, and an empty string means nothing visible.
        /// </summary>
        private static string ReadComponentVisibleText(GameObject root)
        {
            var result = new List<string>();
            if (root == null)
            {
                return string.Empty;
            }
            var texts = root.GetComponentsInChildren<Text>(true);
            for (var i = 0; i < texts.Length; i++)
            {
                if (texts[i] == null || !IsVisible(texts[i].gameObject))
                {
                    continue;
                }
                AddDistinct(result, texts[i].text);
            }
            var tmpTexts = root.GetComponentsInChildren<TMP_Text>(true);
            for (var i = 0; i < tmpTexts.Length; i++)
            {
                if (tmpTexts[i] == null || !IsVisible(tmpTexts[i].gameObject))
                {
                    continue;
                }
                AddDistinct(result, tmpTexts[i].text);
            }
            return string.Join("，", result.ToArray());
        }

        /// <summary>
        /// Skips empty texts and exact duplicates after cleaning, keeping the first occurrence's
        /// position.
        /// </summary>
        private static void AddDistinct(List<string> result, string text)
        {
            var clean = AccessibleText.Clean(text);
            if (clean.Length > 0 && !result.Contains(clean))
            {
                result.Add(clean);
            }
        }

        private static List<string> ReadVisibleTextList(GameObject root)
        {
            var result = new List<string>();
            if (root == null)
            {
                return result;
            }
            var texts = root.GetComponentsInChildren<Text>(true);
            for (var i = 0; i < texts.Length; i++)
            {
                if (texts[i] == null || !IsVisible(texts[i].gameObject))
                {
                    continue;
                }
                AddDistinct(result, texts[i].text);
            }
            var tmpTexts = root.GetComponentsInChildren<TMP_Text>(true);
            for (var i = 0; i < tmpTexts.Length; i++)
            {
                if (tmpTexts[i] == null || !IsVisible(tmpTexts[i].gameObject))
                {
                    continue;
                }
                AddDistinct(result, tmpTexts[i].text);
            }
            return result;
        }

        private static Component FindVisibleKeyboardBindingPanel()
        {
            var components = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in components)
            {
                var type = component != null ? component.GetType() : null;
                if (type != null && type.FullName == "Mortal.Core.KeyboradBindingPanel" && IsVisible(component.gameObject))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// Prefers a visible skill panel under the ready panel, then falls back to any visible one
        /// in the scene.
        /// </summary>
        private static Component FindReadyBattleSkillPanel(Component readyPanel)
        {
            if (readyPanel != null && readyPanel.gameObject != null)
            {
                var components = readyPanel.gameObject.GetComponentsInChildren<Component>(true);
                foreach (var component in components)
                {
                    var type = component != null ? component.GetType() : null;
                    if (type != null && type.FullName == "Mortal.Core.BattleSkillPanel" && IsVisible(component.gameObject))
                    {
                        return component;
                    }
                }
            }

            var all = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in all)
            {
                var type = component != null ? component.GetType() : null;
                if (type != null && type.FullName == "Mortal.Core.BattleSkillPanel" && IsVisible(component.gameObject))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first visible button under the ready panel whose text or object name looks
        /// like a keyboard-settings button.
        /// </summary>
        private static Button FindKeyboardSettingButton(Component readyPanel)
        {
            if (readyPanel == null || readyPanel.gameObject == null)
            {
                return null;
            }
            var buttons = readyPanel.GetComponentsInChildren<Button>(true);
            foreach (var button in buttons)
            {
                if (button == null || !IsVisible(button.gameObject))
                {
                    continue;
                }
                var text = ReadButtonText(button);
                var name = CleanObjectName(button.gameObject.name);
                if (LooksLikeKeyboardSettingButton(text) || LooksLikeKeyboardSettingButton(name))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches exact label variants, or "keyboard" and "keyborad" anywhere in the lower-case
        /// text. The second spelling is the one used by the Mortal.Core.Keyborad* type names.
        /// </summary>
        private static bool LooksLikeKeyboardSettingButton(string text)
        {
            var clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return false;
            }
            var lower = clean.ToLowerInvariant();
            return clean == "操作" || clean == "键盘设定" || clean == "键盘设置" || clean == "鍵盤設定" ||
                clean == "按键设定" || lower.IndexOf("keyboard", StringComparison.Ordinal) >= 0 ||
                lower.IndexOf("keyborad", StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Prefers a visible button whose label contains either script form of the character shared
        /// by the set labels in IsKeyboardBindingButtonText, but not the character shared by the
        /// default labels. Otherwise it falls back to the first visible button, then to the row
        /// itself.
        /// </summary>
        private static GameObject FindKeyboardBindingSetTarget(Component item)
        {
            if (item == null)
            {
                return null;
            }
            var buttons = item.GetComponentsInChildren<Button>(true);
            Button fallback = null;
            for (var i = 0; i < buttons.Length; i++)
            {
                var button = buttons[i];
                if (button == null || !IsVisible(button.gameObject))
                {
                    continue;
                }
                if (fallback == null)
                {
                    fallback = button;
                }
                var text = AccessibleText.Clean(ReadButtonText(button));
                if (text.IndexOf("设", StringComparison.Ordinal) >= 0 ||
                    text.IndexOf("設", StringComparison.Ordinal) >= 0)
                {
                    if (text.IndexOf("预", StringComparison.Ordinal) < 0 &&
                        text.IndexOf("預", StringComparison.Ordinal) < 0)
                    {
                        return button.gameObject;
                    }
                }
            }
            return fallback != null ? fallback.gameObject : item.gameObject;
        }

        /// <summary>
        /// Skips buttons inside binding rows, so only the panel-level save button, matched by
        /// label, is returned.
        /// </summary>
        private static Button FindKeyboardSaveButton(Component panel)
        {
            if (panel == null)
            {
                return null;
            }
            var buttons = panel.GetComponentsInChildren<Button>(true);
            foreach (var button in buttons)
            {
                if (button == null || !IsVisible(button.gameObject) || HasParentComponent(button.transform, "Mortal.Core.KeyboradBindingItem"))
                {
                    continue;
                }
                var text = AccessibleText.Clean(ReadButtonText(button));
                if (text == "储存" || text == "儲存" || text == "保存" ||
                    text.Equals("Save", StringComparison.OrdinalIgnoreCase))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the transform itself and then each ancestor for a component with this exact full
        /// type name.
        /// </summary>
        private static bool HasParentComponent(Transform transform, string fullName)
        {
            var current = transform;
            while (current != null)
            {
                var components = current.GetComponents<Component>();
                for (var i = 0; i < components.Length; i++)
                {
                    var type = components[i] != null ? components[i].GetType() : null;
                    if (type != null && type.FullName == fullName)
                    {
                        return true;
                    }
                }
                current = current.parent;
            }
            return false;
        }

        /// <summary>
        /// Same walk as HasParentComponent, starting at the object itself, but returns the
        /// component that matched.
        /// </summary>
        private static Component FindParentComponentByTypeName(GameObject gameObject, string fullName)
        {
            var current = gameObject != null ? gameObject.transform : null;
            while (current != null)
            {
                var components = current.GetComponents<Component>();
                for (var i = 0; i < components.Length; i++)
                {
                    var type = components[i] != null ? components[i].GetType() : null;
                    if (type != null && type.FullName == fullName)
                    {
                        return components[i];
                    }
                }
                current = current.parent;
            }
            return null;
        }

        /// <summary>
        /// Looks only at components on this object, matched by exact full type name; subclasses do
        /// not match.
        /// </summary>
        private static Component GetComponentByTypeName(GameObject gameObject, string fullName)
        {
            if (gameObject == null)
            {
                return null;
            }
            var components = gameObject.GetComponents<Component>();
            for (var i = 0; i < components.Length; i++)
            {
                var type = components[i] != null ? components[i].GetType() : null;
                if (type != null && type.FullName == fullName)
                {
                    return components[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string when localization is unavailable or gives back the key
        /// unchanged, so raw keys are never spoken as names.
        /// </summary>
        private static string ResolveBattleSkillName(object data)
        {
            var keyObj = InvokeMethod(data, "GetNameKey");
            var key = keyObj != null ? AccessibleText.Clean(keyObj.ToString()) : string.Empty;
            var value = ResolveLocalizedText(key);
            return value.Length > 0 && value != key ? value : string.Empty;
        }

        private static string ResolveBattleSkillDesc(object data)
        {
            var keyObj = InvokeMethod(data, "GetDescKey");
            var key = keyObj != null ? AccessibleText.Clean(keyObj.ToString()) : string.Empty;
            var value = ResolveLocalizedText(key);
            return value.Length > 0 && value != key ? value : string.Empty;
        }

        private static bool IsRealtimeBattleSpeechPanel(string fullName)
        {
            return fullName == "Mortal.Battle.BattleDialogPanel" ||
                fullName == "Mortal.Battle.BattleSkillCutPanel" ||
                fullName == "Mortal.Battle.SkillDialogPanel";
        }

        /// <summary>
        /// The "全部" filter accepts every target type; any other filter must equal the type exactly.
        /// </summary>
        private static bool MatchesTypeFilter(string filter, string targetType)
        {
            var clean = AccessibleText.Clean(filter);
            return clean == "全部" || clean == targetType;
        }

        /// <summary>
        /// Maps the entity type enum's text to side labels. Anything else maps to an empty string,
        /// and such entities are skipped by CollectTargets.
        /// </summary>
        private static string MapEntityType(object type)
        {
            var text = type != null ? AccessibleText.Clean(type.ToString()) : string.Empty;
            if (text == "Friend")
            {
                return "己方";
            }
            if (text == "Enemy")
            {
                return "敌方";
            }
            if (text == "Neutral")
            {
                return "中立";
            }
            return string.Empty;
        }

        /// <summary>
        /// Prefixes the side label unless the object name already contains it, so it is not said
        /// twice.
        /// </summary>
        private static string BuildEntityName(Component entity, string targetType)
        {
            var name = CleanObjectName(entity != null && entity.gameObject != null ? entity.gameObject.name : string.Empty);
            if (name.Length == 0)
            {
                return targetType;
            }
            if (name.IndexOf(targetType, StringComparison.Ordinal) >= 0)
            {
                return name;
            }
            return targetType + " " + name;
        }

        private static string BuildDropName(string fullTypeName)
        {
            if (fullTypeName == "Mortal.Battle.Money")
            {
                return "银两";
            }
            if (fullTypeName == "Mortal.Battle.HealthPotion")
            {
                return "补体力";
            }
            if (fullTypeName == "Mortal.Battle.ManaPotion")
            {
                return "补内力";
            }
            return "物品";
        }

        private static bool IsDropItemType(string fullTypeName)
        {
            return fullTypeName == "Mortal.Battle.Money" ||
                fullTypeName == "Mortal.Battle.HealthPotion" ||
                fullTypeName == "Mortal.Battle.ManaPotion";
        }

        private static int CountEntities()
        {
            var count = 0;
            var all = UnityEngine.Object.FindObjectsOfType<Component>();
            for (var i = 0; i < all.Length; i++)
            {
                var type = all[i] != null ? all[i].GetType() : null;
                if (type != null && type.FullName == "Mortal.Battle.Entity")
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts active money and potion pickups in the scene.
        /// </summary>
        private static int CountDropItems()
        {
            var count = 0;
            var all = UnityEngine.Object.FindObjectsOfType<Component>();
            for (var i = 0; i < all.Length; i++)
            {
                var type = all[i] != null ? all[i].GetType() : null;
                if (type != null && IsDropItemType(type.FullName) && all[i].gameObject.activeInHierarchy)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns Vector3.zero when _player is missing.
        /// </summary>
        private static Vector3 GetPlayerPosition(Component manager)
        {
            var player = GetFieldValue(manager, "_player") as Component;
            return player != null ? player.transform.position : Vector3.zero;
        }

        /// <summary>
        /// GetMoveInput must return a Vector3; anything else counts as no input.
        /// </summary>
        private static Vector3 ReadPlayerMoveInput(Component manager)
        {
            var controller = GetFieldValue(manager, "_playerController");
            var value = InvokeMethod(controller, "GetMoveInput");
            return value is Vector3 ? (Vector3)value : Vector3.zero;
        }

        /// <summary>
        /// Gives "current/max" when both values are readable, the current value alone when max is
        /// missing, and an empty string when current is missing. Health comes from a Health
        /// property or a CharacterHealth component.
        /// </summary>
        private static string FormatHealth(Component character)
        {
            var health = GetPropertyValue(character, "Health") ?? (character != null ? character.GetComponent("Mortal.Battle.CharacterHealth") : null);
            var current = ReadPropertyString(health, "CurrentHealth");
            var max = ReadPropertyString(health, "MaxHealth");
            if (current.Length > 0 && max.Length > 0)
            {
                return current + "/" + max;
            }
            return current;
        }

        private static bool TryReadHealth(Component character, out int health)
        {
            health = 0;
            var healthComponent = GetPropertyValue(character, "Health") ?? (character != null ? character.GetComponent("Mortal.Battle.CharacterHealth") : null);
            var value = GetPropertyValue(healthComponent, "CurrentHealth");
            if (value is int)
            {
                health = (int)value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mana is read from a PlayerCharacter component, so targets without one give an empty
        /// string.
        /// </summary>
        private static string FormatPlayerMana(Component character)
        {
            var player = character != null ? character.GetComponent("Mortal.Battle.PlayerCharacter") : null;
            var mana = GetPropertyValue(player, "Mana");
            var current = ReadPropertyString(mana, "CurrentMana");
            var max = ReadPropertyString(mana, "MaxMana");
            if (current.Length > 0 && max.Length > 0)
            {
                return current + "/" + max;
            }
            return current;
        }

        /// <summary>
        /// Lists unfinished state effects as spoken labels, one entry per distinct label.
        /// </summary>
        private static List<string> ReadStateEffects(Component character)
        {
            var result = new List<string>();
            var effect = GetPropertyValue(character, "StateEffect");
            var effects = GetFieldValue(effect, "_stateEffects") as IEnumerable;
            if (effects == null)
            {
                return result;
            }
            foreach (var item in effects)
            {
                var finished = GetPropertyValue(item, "IsFinished");
                if (finished is bool && (bool)finished)
                {
                    continue;
                }
                var type = GetPropertyValue(item, "Type");
                var mapped = MapStateEffect(type);
                if (mapped.Length > 0 && !result.Contains(mapped))
                {
                    result.Add(mapped);
                }
            }
            return result;
        }

        /// <summary>
        /// Unknown effect names are passed through as their enum text.
        /// </summary>
        private static string MapStateEffect(object type)
        {
            var text = type != null ? AccessibleText.Clean(type.ToString()) : string.Empty;
            if (text == "Poison")
            {
                return "中毒";
            }
            if (text == "AdvancePoison")
            {
                return "剧毒";
            }
            if (text == "Paralysis")
            {
                return "麻痹";
            }
            if (text == "AdvanceParalysis")
            {
                return "重度麻痹";
            }
            if (text == "Stun")
            {
                return "眩晕";
            }
            if (text == "Stiff")
            {
                return "硬直";
            }
            if (text == "Slow")
            {
                return "缓速";
            }
            if (text == "Break")
            {
                return "破防";
            }
            if (text == "Weak")
            {
                return "虚弱";
            }
            if (text == "Angry")
            {
                return "愤怒";
            }
            if (text == "Magnet")
            {
                return "牵引";
            }
            return text;
        }

        /// <summary>
        /// Tries a Count property, then a Count field, on _moneyPicked. It returns 0 when neither
        /// is an int.
        /// </summary>
        private static int ReadMoney(Component manager)
        {
            var moneyPicked = GetFieldValue(manager, "_moneyPicked");
            var count = GetPropertyValue(moneyPicked, "Count");
            if (count is int)
            {
                return (int)count;
            }
            count = GetFieldValue(moneyPicked, "Count");
            return count is int ? (int)count : 0;
        }

        /// <summary>
        /// Takes the _edge object from the first active SkillManager, then from the camera
        /// controller. Null disables boundary warnings.
        /// </summary>
        private static object FindGameEdge()
        {
            var skillManager = StoryHudReader.FindFirstActiveComponent("Mortal.Battle.SkillManager");
            var edge = GetFieldValue(skillManager, "_edge");
            if (edge != null)
            {
                return edge;
            }
            var camera = StoryHudReader.FindFirstActiveComponent("Mortal.Battle.PlayerCameraController");
            return GetFieldValue(camera, "_edge");
        }

        /// <summary>
        /// Selects the object and sends a submit event. If no handler took it, it invokes an
        /// active, interactable Button when RealtimeBattleTargetCursor.ShouldInvokeButtonFallback
        /// allows. Otherwise it returns true when there is a Selectable, so a plain selection
        /// counts as submitted. Without an EventSystem it returns false.
        /// </summary>
        private static bool SubmitGameObject(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return false;
            }
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }
            var selectable = gameObject.GetComponent<Selectable>();
            if (selectable != null)
            {
                selectable.Select();
            }
            var submitted = ExecuteEvents.Execute(
                gameObject,
                new BaseEventData(eventSystem),
                ExecuteEvents.submitHandler);
            if (submitted)
            {
                return true;
            }
            var button = gameObject.GetComponent<Button>();
            if (RealtimeBattleTargetCursor.ShouldInvokeButtonFallback(
                submitted,
                button != null) &&
                button.IsActive() &&
                button.IsInteractable())
            {
                button.onClick.Invoke();
                return true;
            }
            return selectable != null;
        }

        /// <summary>
        /// Tries the object's own hover sound fields. If none works, it plays the first hover sound
        /// found on any active object in the scene, so navigation is still audible for targets that
        /// have no sound of their own.
        /// </summary>
        private static bool PlayHoverSound(GameObject gameObject)
        {
            if (gameObject != null)
            {
                if (PlaySoundData(gameObject, "_hoverSoundData") || PlaySoundData(gameObject, "_hoverSound"))
                {
                    return true;
                }
            }
            var components = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (var component in components)
            {
                if (component == null || !component.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (PlaySoundData(component.gameObject, "_hoverSoundData") || PlaySoundData(component.gameObject, "_hoverSound"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first component with a non-empty Key in the field is tried; its PlaySound
        /// result decides the return value.
        /// </summary>
        private static bool PlaySoundData(GameObject gameObject, string fieldName)
        {
            var components = gameObject != null ? gameObject.GetComponents<Component>() : new Component[0];
            foreach (var component in components)
            {
                var data = GetFieldValue(component, fieldName);
                var key = ReadPropertyString(data, "Key");
                if (key.Length == 0)
                {
                    continue;
                }
                var soundManagerType = FindType("Mortal.Core.SoundManager");
                var soundManager = GetPropertyValue(soundManagerType, "Instance");
                var played = InvokeMethod(soundManager, "PlaySound", key);
                return played != Missing.Value;
            }
            return false;
        }

        /// <summary>
        /// Uses the first legacy Text child, including inactive ones, and TMP text only when there
        /// is none.
        /// </summary>
        private static string ReadButtonText(Button button)
        {
            if (button == null)
            {
                return string.Empty;
            }
            var text = button.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }
            var tmp = button.GetComponentInChildren<TMP_Text>(true);
            return tmp != null ? AccessibleText.Clean(tmp.text) : string.Empty;
        }

        private static string ReadVisibleTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        /// <summary>
        /// Accepts either legacy Text or TMP_Text; any other value gives an empty string.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            var text = value as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }
            var tmp = value as TMP_Text;
            if (tmp != null)
            {
                return AccessibleText.Clean(tmp.text);
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves a key through LocalizationManager.Instance.LocaleResolver.GetString. A failed
        /// call returns Missing.Value, whose text is not empty, so callers also compare against the
        /// key.
        /// </summary>
        private static string ResolveLocalizedText(string key)
        {
            key = AccessibleText.Clean(key);
            if (key.Length == 0)
            {
                return string.Empty;
            }
            var managerType = FindType("Mortal.Core.LocalizationManager");
            if (managerType == null)
            {
                return string.Empty;
            }
            var manager = GetPropertyValue(managerType, "Instance");
            var resolver = GetPropertyValue(manager, "LocaleResolver");
            var value = InvokeMethod(resolver, "GetString", key);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        private static int InvokeInt(object instance, string methodName)
        {
            var value = InvokeMethod(instance, methodName);
            return value is int ? (int)value : 0;
        }

        private static int ReadIntProperty(object instance, string propertyName)
        {
            var value = GetPropertyValue(instance, propertyName);
            return value is int ? (int)value : 0;
        }

        /// <summary>
        /// Accepts a boxed int or any value whose text parses as an int; otherwise it gives 0 and
        /// false.
        /// </summary>
        private static bool TryReadIntProperty(object instance, string propertyName, out int result)
        {
            var value = GetPropertyValue(instance, propertyName);
            if (value is int)
            {
                result = (int)value;
                return true;
            }
            if (value != null && int.TryParse(value.ToString(), out result))
            {
                return true;
            }
            result = 0;
            return false;
        }

        /// <summary>
        /// Only a boxed float is accepted here; other numeric types read as 0.
        /// </summary>
        private static float ReadFloatProperty(object instance, string propertyName)
        {
            var value = GetPropertyValue(instance, propertyName);
            return value is float ? (float)value : 0f;
        }

        private static float ReadFloatField(object instance, string fieldName)
        {
            var value = GetFieldValue(instance, fieldName);
            return value is float ? (float)value : 0f;
        }

        /// <summary>
        /// Accepts float, double or int field values, converting them to float.
        /// </summary>
        private static bool TryReadFloatField(object instance, string fieldName, out float result)
        {
            var value = GetFieldValue(instance, fieldName);
            if (value is float)
            {
                result = (float)value;
                return true;
            }
            if (value is double)
            {
                result = (float)(double)value;
                return true;
            }
            if (value is int)
            {
                result = (int)value;
                return true;
            }
            result = 0f;
            return false;
        }

        private static string ReadPropertyString(object instance, string propertyName)
        {
            var value = GetPropertyValue(instance, propertyName);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        /// <summary>
        /// Walks up the base types because GetField on a derived type does not return private
        /// fields declared on a base class. A null instance, a missing field or a read that throws
        /// all give null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            var type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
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
        /// Returns false when the field is missing or SetValue throws, such as on a value of the
        /// wrong type.
        /// </summary>
        private static bool SetFieldValue(object instance, string fieldName, object value)
        {
            var type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    try
                    {
                        field.SetValue(instance, value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
                type = type.BaseType;
            }
            return false;
        }

        /// <summary>
        /// A Type argument reads a static property with a null target. A null result can mean
        /// missing, failing, or a genuine null value.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            var type = instance as Type ?? (instance != null ? instance.GetType() : null);
            var target = instance is Type ? null : instance;
            while (type != null)
            {
                var property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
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
        /// Missing.Value means no matching method or an exception thrown inside it, while null
        /// means a void method or a null result. That is why callers compare against Missing.Value.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            var type = instance as Type ?? (instance != null ? instance.GetType() : null);
            var target = instance is Type ? null : instance;
            while (type != null)
            {
                var method = FindMethod(type, methodName, args);
                if (method != null)
                {
                    try
                    {
                        return method.Invoke(target, args);
                    }
                    catch
                    {
                        return Missing.Value;
                    }
                }
                type = type.BaseType;
            }
            return Missing.Value;
        }

        /// <summary>
        /// Picks the first method with this name and parameter count whose non-null arguments are
        /// instances of the parameter types. Null arguments match any parameter, and a boxed int
        /// matches an int parameter.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string methodName, object[] args)
        {
            var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (var method in methods)
            {
                if (method == null || method.Name != methodName)
                {
                    continue;
                }
                var parameters = method.GetParameters();
                var count = args != null ? args.Length : 0;
                if (parameters.Length != count)
                {
                    continue;
                }
                var matched = true;
                for (var i = 0; i < parameters.Length; i++)
                {
                    if (args[i] != null && !parameters[i].ParameterType.IsInstanceOfType(args[i]))
                    {
                        matched = false;
                        break;
                    }
                }
                if (matched)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first match across loaded assemblies, or null.
        /// </summary>
        private static Type FindType(string fullName)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (var i = 0; i < assemblies.Length; i++)
            {
                var type = assemblies[i].GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Visible means active in the hierarchy with no active CanvasGroup, on the object or any
        /// ancestor, at alpha 0.01 or below.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }
            var groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (var i = 0; i < groups.Length; i++)
            {
                if (groups[i] != null && groups[i].gameObject.activeInHierarchy && groups[i].alpha <= 0.01f)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsControlPressed()
        {
            var k = Keyboard.current;
            return Input.GetKey(KeyCode.LeftControl) ||
                Input.GetKey(KeyCode.RightControl) ||
                (k != null && (k.leftCtrlKey.isPressed || k.rightCtrlKey.isPressed));
        }

        private static bool IsShiftPressed()
        {
            var k = Keyboard.current;
            return Input.GetKey(KeyCode.LeftShift) ||
                Input.GetKey(KeyCode.RightShift) ||
                (k != null && (k.leftShiftKey.isPressed || k.rightShiftKey.isPressed));
        }

        /// <summary>
        /// Tested in Q, W, E, R order, so only one key is reported per frame.
        /// </summary>
        private static string ReadShiftSkillKey()
        {
            if (!IsShiftPressed())
            {
                return string.Empty;
            }
            var keyboard = Keyboard.current;
            if (Input.GetKeyDown(KeyCode.Q) || (keyboard != null && keyboard.qKey.wasPressedThisFrame))
            {
                return "Q";
            }
            if (Input.GetKeyDown(KeyCode.W) || (keyboard != null && keyboard.wKey.wasPressedThisFrame))
            {
                return "W";
            }
            if (Input.GetKeyDown(KeyCode.E) || (keyboard != null && keyboard.eKey.wasPressedThisFrame))
            {
                return "E";
            }
            if (Input.GetKeyDown(KeyCode.R) || (keyboard != null && keyboard.rKey.wasPressedThisFrame))
            {
                return "R";
            }
            return string.Empty;
        }

        /// <summary>
        /// These key checks are edge-triggered (down this frame) and consult both the legacy Input
        /// class and the Input System keyboard.
        /// </summary>
        private static bool IsHPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.H) || (k != null && k.hKey.wasPressedThisFrame);
        }

        private static bool IsVPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.V) || (k != null && k.vKey.wasPressedThisFrame);
        }

        private static bool IsTPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.T) || (k != null && k.tKey.wasPressedThisFrame);
        }

        private static bool IsUPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.U) || (k != null && k.uKey.wasPressedThisFrame);
        }

        private static bool IsGPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.G) || (k != null && k.gKey.wasPressedThisFrame);
        }

        private static bool IsFPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.F) || (k != null && k.fKey.wasPressedThisFrame);
        }

        private static bool IsMPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.M) || (k != null && k.mKey.wasPressedThisFrame);
        }

        private static bool IsYPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.Y) || (k != null && k.yKey.wasPressedThisFrame);
        }

        private static bool IsJPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.J) || (k != null && k.jKey.wasPressedThisFrame);
        }

        private static bool IsBackspacePressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.Backspace) || (k != null && k.backspaceKey.wasPressedThisFrame);
        }

        private static bool IsLeftPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.LeftArrow) || (k != null && k.leftArrowKey.wasPressedThisFrame);
        }

        private static bool IsRightPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.RightArrow) || (k != null && k.rightArrowKey.wasPressedThisFrame);
        }

        private static bool IsUpPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.UpArrow) || (k != null && k.upArrowKey.wasPressedThisFrame);
        }

        private static bool IsDownPressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.DownArrow) || (k != null && k.downArrowKey.wasPressedThisFrame);
        }

        private static bool IsSpacePressed()
        {
            var k = Keyboard.current;
            return Input.GetKeyDown(KeyCode.Space) || (k != null && k.spaceKey.wasPressedThisFrame);
        }

        private void LogThrottled(string message)
        {
            if (!ShouldLogThrottled())
            {
                return;
            }
            Log(message);
        }

        /// <summary>
        /// Allows one message per second and records the time when it does, so the caller is
        /// expected to log right after a true result.
        /// </summary>
        private bool ShouldLogThrottled()
        {
            var now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < TimeSpan.TicksPerSecond)
            {
                return false;
            }
            _lastDiagnosticTicks = now;
            return true;
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("RealtimeBattleNavigator " + message);
        }

        /// <summary>
        /// Strips the "(Clone)" suffix Unity appends to instantiated objects.
        /// </summary>
        private static string CleanObjectName(string name)
        {
            var clean = AccessibleText.Clean(name);
            clean = clean.Replace("(Clone)", string.Empty).Trim();
            return clean;
        }

        /// <summary>
        /// Unity objects, components included, print as name#instanceId; other values print their
        /// type name, and null prints "&lt;null&gt;".
        /// </summary>
        private static string ObjectName(object value)
        {
            var unityObject = value as UnityEngine.Object;
            if (unityObject != null)
            {
                return unityObject.name + "#" + unityObject.GetInstanceID();
            }
            var component = value as Component;
            if (component != null && component.gameObject != null)
            {
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
            }
            return value != null ? value.GetType().FullName : "<null>";
        }

        private static string FormatVector(Vector3 value)
        {
            return value.x.ToString("0.00", CultureInfo.InvariantCulture) + "," +
                value.y.ToString("0.00", CultureInfo.InvariantCulture) + "," +
                value.z.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string FormatVector2(Vector2 value)
        {
            return value.x.ToString("0.00", CultureInfo.InvariantCulture) + "," +
                value.y.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Cleans the text and cuts it to its first 80 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            var clean = AccessibleText.Clean(text);
            return clean.Length > 80 ? clean.Substring(0, 80) : clean;
        }

        /// <summary>
        /// Per-side counts used for both active and remaining totals in the battle summary.
        /// </summary>
        private struct BattleCounts
        {
            public int Friends;
            public int Enemies;
            public int Neutrals;

            public string ToDiagnosticString()
            {
                return "friends=" + Friends + ",enemies=" + Enemies + ",neutrals=" + Neutrals;
            }
        }

        /// <summary>
        /// Dx is the x offset and Dy the z offset from the player; IsCharacter is true only when a
        /// Character component was found.
        /// </summary>
        private sealed class TargetInfo
        {
            public GameObject GameObject;
            public string Type;
            public string Name;
            public float Dx;
            public float Dy;
            public float Distance;
            public Component Character;
            public bool IsCharacter;
        }

        /// <summary>
        /// A named group of ready-panel items; AddRegion only creates one when it has at least one
        /// item.
        /// </summary>
        private sealed class ReadyRegion
        {
            public readonly string Name;
            public readonly List<ReadyItem> Items;

            public ReadyRegion(string name, List<ReadyItem> items)
            {
                Name = name;
                Items = items;
            }
        }

        /// <summary>
        /// A spoken ready-panel entry. A null Target marks a read-only line that SubmitReadyItem
        /// skips.
        /// </summary>
        private sealed class ReadyItem
        {
            public readonly string Text;
            public readonly GameObject Target;

            public ReadyItem(string text, GameObject target)
            {
                Text = AccessibleText.Clean(text);
                Target = target;
            }
        }

        /// <summary>
        /// A key-binding panel entry. Position is the root's position captured at construction, and
        /// CompareKeyboardItems sorts by it.
        /// </summary>
        private sealed class KeyboardItem
        {
            public readonly string Text;
            public readonly GameObject Target;
            public readonly GameObject Root;
            public readonly Component BindingComponent;
            public readonly bool IsSave;
            public readonly Vector3 Position;

            public KeyboardItem(string text, GameObject target, GameObject root, Component bindingComponent, bool isSave)
            {
                Text = AccessibleText.Clean(text);
                Target = target;
                Root = root;
                BindingComponent = bindingComponent;
                IsSave = isSave;
                Position = root != null ? root.transform.position : Vector3.zero;
            }
        }
    }
}
