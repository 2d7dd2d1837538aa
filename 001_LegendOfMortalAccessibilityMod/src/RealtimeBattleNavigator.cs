/*
 * Turns realtime battles into speech and keyboard navigation. Each Tick finds the battle manager
 * and hands control to the first handler that applies: the keyboard binding panel, the preparation
 * panel, the game-over panel, the waiting states, and finally live battle. In live battle,
 * automatic announcements run first and then at most one hotkey is handled. All game access goes
 * through the reflection helpers at the end, which return null or Missing.Value instead of
 * throwing. Per-battle caches are keyed by GameObject instance IDs and cleared when the manager
 * changes or Reset runs. Scene scans are throttled with tick timestamps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds all navigator state in mutable fields with no locking, so every call has to come from
    /// Unity's main thread. Tick reads keys with "went down this frame" checks, so a press is only
    /// seen if Tick runs in that frame. RegisterDropItem and ForgetPooledTarget let outside code
    /// change the drop and target caches between ticks.
    /// </summary>
    internal sealed class RealtimeBattleNavigator
    {
        /// <summary>
        /// Scan intervals in milliseconds. Each one is passed to RuntimeScanPolicy.TryMarkProbe
        /// together with its own timestamp field, so each kind of scan is throttled on its own and
        /// one scan cannot delay another.
        /// </summary>
        private const int ManagerProbeIntervalMs = 250;
        private const int PanelScanIntervalMs = 300;
        private const int BoundaryScanIntervalMs = 250;
        private const int SkillGuardScanIntervalMs = 250;
        private const int KeyboardPanelProbeIntervalMs = 250;
        /// <summary>
        /// Besides RefreshTargetCache, this interval also throttles ProcessProgress and the
        /// skill-button rescan in GetSkillButtons, so changing it changes all three rates.
        /// </summary>
        private const int TargetRefreshIntervalMs = 300;

        /// <summary>
        /// Resolved with FindType on each battle attach. IsBattleInteractionLocked reads the type's
        /// static "_instance" field; if this is null, the director lookups return null and the
        /// camera-focus lock never applies.
        /// </summary>
        private Type _cameraDirectorType;
        /// <summary>
        /// Keys of the form "instanceId:text" for panel lines that were already queued.
        /// ProcessBattlePanels keeps at most 48 and drops the oldest, so the same line from the
        /// same panel is spoken once until its key ages out.
        /// </summary>
        private readonly List<string> _recentPanelTexts = new List<string>();
        /// <summary>
        /// Maps a skill-button GameObject ID to its _active value from before the Shift guard first
        /// forced it false. Only the first value is kept, so RestoreSkillHotkeys puts back the real
        /// state rather than the guard's own false.
        /// </summary>
        private readonly Dictionary<int, bool> _skillActiveSnapshot = new Dictionary<int, bool>();
        /// <summary>
        /// Same scheme as the active snapshot, but it records whether each button's input action
        /// was enabled. RestoreSkillHotkeys calls Enable only where this recorded true.
        /// </summary>
        private readonly Dictionary<int, bool> _skillInputEnabledSnapshot = new Dictionary<int, bool>();
        /// <summary>
        /// Preparation-panel set-skill buttons, indexed directly by slot number 1 to 4 (Q, W, E, R
        /// in FormatSkillSnapshot). Index 0 is never filled, which is why the array holds five
        /// entries.
        /// </summary>
        private readonly Component[] _readySetSkillButtonsBySlot = new Component[5];
        /// <summary>
        /// Every known target. RefreshTargetCache appends new entries sorted among themselves. The
        /// whole list is re-sorted by distance only in MoveTarget, and only when nothing is
        /// selected.
        /// </summary>
        private readonly List<TargetInfo> _targetCatalog = new List<TargetInfo>();
        /// <summary>
        /// Looks up the same TargetInfo objects the catalog holds, by GameObject instance ID. Every
        /// path that adds to or removes from the catalog updates this dictionary too, so the two
        /// stay in step.
        /// </summary>
        private readonly Dictionary<int, TargetInfo> _targetsById = new Dictionary<int, TargetInfo>();
        /// <summary>
        /// The catalog filtered by _targetType. CollectTargets rebuilds it only when
        /// _targetFilterDirty is set or the filter text changed. _filteredTargetIds mirrors it
        /// index for index so the selected ID can be found again.
        /// </summary>
        private readonly List<TargetInfo> _filteredTargets = new List<TargetInfo>();
        private readonly List<int> _filteredTargetIds = new List<int>();
        /// <summary>
        /// Money and potion drops keyed by GameObject instance ID. They are added only through
        /// RegisterDropItem, and RefreshTargetCache removes entries whose component is destroyed or
        /// inactive.
        /// </summary>
        private readonly Dictionary<int, Component> _dropItems = new Dictionary<int, Component>();
        /// <summary>
        /// Last seen level of each progress bar. ProcessProgress writes indices 0 and 1; null means
        /// no level has been read yet, so the first reading is stored without speaking.
        /// </summary>
        private readonly int?[] _progressLevels = new int?[3];
        /// <summary>
        /// Index into _filteredTargets, or -1 when nothing is selected. Each filter rebuild
        /// recomputes it from _selectedTargetId, so it can change even when the player pressed
        /// nothing.
        /// </summary>
        private int _targetIndex = -1;
        /// <summary>
        /// The value "全部" passes every side in MatchesTypeFilter. The M key cycles this field
        /// through RealtimeBattleTargetCursor.MoveType.
        /// </summary>
        private string _targetType = "全部";
        /// <summary>
        /// GameObject instance ID of the chosen target, 0 for none. This ID, not the index, is the
        /// stable identity that survives re-filtering, pruning and appended entries.
        /// </summary>
        private int _selectedTargetId;
        private Component[] _skillButtons = new Component[0];
        private Type[] _speechPanelTypes = new Type[0];
        private string _cachedTargetFilter = string.Empty;
        /// <summary>
        /// Set whenever the catalog or a target's side changes, so the next CollectTargets rebuilds
        /// the filtered list instead of returning a stale one.
        /// </summary>
        private bool _targetFilterDirty = true;
        private long _lastTargetRefreshTicks;
        private long _lastProgressTicks;
        private long _lastSkillButtonProbeTicks;
        /// <summary>
        /// Null until the first read, so the combo count already present when the battle attaches
        /// is not announced as a change.
        /// </summary>
        private int? _lastMultiKills;
        /// <summary>
        /// False until ProcessInteractionState has stored one reading. It decides whether the first
        /// reading may announce.
        /// </summary>
        private bool _hasInteractionSnapshot;
        private bool _interactionLocked;
        /// <summary>
        /// Set on the first tick spent in the player's entry ReadyState, so that state's diagnostic
        /// is logged once per stay.
        /// </summary>
        private bool _entryReadyReported;
        /// <summary>
        /// Fallback hover sound key, used when the focused object carries no sound data of its own.
        /// CacheHoverSound fills it at attach, and every successful PlaySoundData overwrites it.
        /// </summary>
        private string _hoverSoundKey = string.Empty;
        /// <summary>
        /// Returned without any reflection while its GameObject stays active in the hierarchy,
        /// which keeps the per-tick cost low.
        /// </summary>
        private Component _cachedManager;
        private Component _cachedKeyboardPanel;
        /// <summary>
        /// Regions built for the preparation panel whose instance ID is in _cachedReadyRootId.
        /// Every region holds at least one item, because AddRegion skips empty lists.
        /// </summary>
        private List<ReadyRegion> _cachedReadyRegions = new List<ReadyRegion>();
        /// <summary>
        /// Instance ID of the manager GameObject now attached. It is 0 before the first attach and
        /// after Reset; Tick compares against it to detect a new battle.
        /// </summary>
        private int _lastRootId;
        /// <summary>
        /// Preparation-panel cursor: a region index into _cachedReadyRegions and an item index
        /// within that region. ClampReadyCursor keeps both in range after rebuilds.
        /// </summary>
        private int _readyRegionIndex;
        private int _readyItemIndex;
        private int _keyboardItemIndex;
        private int _lastReadyRootId;
        /// <summary>
        /// A value of 0 makes TickReadyPanel rebuild its regions on the next call.
        /// InvalidateReadyCache and the closing of a keyboard panel both set it to 0.
        /// </summary>
        private int _cachedReadyRootId;
        /// <summary>
        /// Nonzero while a keyboard binding panel is attached. As long as it is set,
        /// ShouldSearchKeyboardPanel keeps the panel search running on every tick.
        /// </summary>
        private int _lastKeyboardPanelId;
        /// <summary>
        /// Instance ID of the game-over panel already announced, so ProcessGameOver speaks once per
        /// panel instance.
        /// </summary>
        private int _lastGameOverRootId;
        private int _lastMoney;
        private bool _hasMoneySnapshot;
        /// <summary>
        /// True while the Shift guard holds skill buttons switched off. During that time
        /// ReadOriginalSkillButtonActive answers from the snapshot instead of the forced field.
        /// </summary>
        private bool _shiftGuardActive;
        /// <summary>
        /// Player position at the previous boundary scan. The obstacle test compares against it, so
        /// it measures movement over one scan interval.
        /// </summary>
        private Vector3 _lastPlayerPosition;
        private long _lastBoundaryTicks;
        private long _lastObstacleTicks;
        private long _lastPanelScanTicks;
        private long _lastBoundaryScanTicks;
        private long _lastKeyDiagnosticTicks;
        /// <summary>
        /// Deadline in ticks, armed after a keyboard-settings click or a save. Until it passes,
        /// Tick searches for a binding panel even though none is attached yet; 0 means no watch.
        /// </summary>
        private long _keyboardPanelWatchUntilTicks;
        private long _lastKeyboardPanelSearchTicks;
        private long _lastManagerSearchTicks;
        private long _lastSkillGuardScanTicks;
        private long _lastSuppressedPanelTicks;
        private string _lastBoundaryText = string.Empty;
        private string _lastObstacleText = string.Empty;
        private string _lastDiagnosticState = string.Empty;
        private int _lastBindingSnapshotRootId;
        private bool _rawMoveFallbackActive;
        /// <summary>
        /// True between picking a skill slot and assigning a skill from the list. While it is true,
        /// a rebuilt preparation panel opens on the skill-list region rather than the first region.
        /// </summary>
        private bool _readySkillSettingMode;
        /// <summary>
        /// Set by InvalidateReadyCache(true) after a successful assignment, so the rebuilt panel
        /// skips its spoken summary. The next rebuild consumes it.
        /// </summary>
        private bool _suppressReadySummaryOnce;
        private Component _readySetSkillButton;
        private Component _readyBattleSkillPanel;
        /// <summary>
        /// Player skill keys for slots 1 to 4, taken when the slot was picked. The assignment
        /// restores or rebuilds from this, so it has to be captured before anything can change a
        /// slot.
        /// </summary>
        private string[] _readySkillBeforeSlotSnapshot;
        /// <summary>
        /// Text of the picked slot item. Both the target slot number and the spoken slot label are
        /// derived from it.
        /// </summary>
        private string _readySetSkillSlotText = string.Empty;

        /// <summary>
        /// Runs one step. Returns false only when no active manager exists, after resetting all
        /// state; otherwise returns true. Handlers are tried in a fixed priority order, and each
        /// one that acts returns at once, so at most one key action is carried out per call.
        /// </summary>
        public bool Tick()
        {
            Component manager = FindActiveGameLevelManager();
            // A null also comes back when no cached manager is valid and the search is inside its
            // probe interval. In every such case the whole state is dropped through Reset.
            if (manager == null || manager.gameObject == null || !manager.gameObject.activeInHierarchy)
            {
                Reset();
                return false;
            }

            // A changed rootId means a different manager GameObject, so everything tied to the
            // previous battle is discarded below.
            int rootId = manager.gameObject.GetInstanceID();
            if (rootId != _lastRootId)
            {
                // This has to run before ClearBattleCaches. RestoreSkillHotkeys walks
                // _skillButtons, which ClearBattleCaches empties; in the other order, buttons
                // switched off by the Shift guard would stay off.
                RestoreSkillHotkeys();
                // On the very first attach (_lastRootId is 0), drops registered before the attach
                // are kept. When switching from another battle, they are cleared with the rest.
                ClearBattleCaches(_lastRootId != 0);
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
                // These lookups must come after ClearBattleCaches, because that call nulls the
                // director type and empties the speech panel types.
                _cameraDirectorType = FindType("Mortal.Battle.BattleCameraDirector");
                // The three panel types whose visible text ProcessBattlePanels reads. A type that
                // is not found stays null here, and FindTypedComponents returns nothing for it.
                _speechPanelTypes = new Type[] { FindType("Mortal.Battle.BattleDialogPanel"), FindType("Mortal.Battle.BattleSkillCutPanel"), FindType("Mortal.Battle.SkillDialogPanel") };
                CacheHoverSound(manager);
                // Seeds the obstacle check, so the first boundary scan does not compare against a
                // previous battle's position.
                _lastPlayerPosition = GetPlayerPosition(manager);
                Log("Attach root=" + ObjectName(manager));
            }

            Component readyPanel = GetFieldValue(manager, "_readyPanel") as Component;
            // The binding panel is checked before the preparation panel. While a binding panel is
            // found, its navigation takes the whole tick, so TickReadyPanel does not also handle
            // the same arrow and Space presses.
            if (ShouldSearchKeyboardPanel())
            {
                Component searchedKeyboardPanel = FindKeyboardBindingPanelForTick();
                if (searchedKeyboardPanel != null)
                {
                    TickKeyboardBindingPanel(searchedKeyboardPanel);
                    return true;
                }
                // Runs once after a binding panel disappears. Clearing the ready cache makes
                // TickReadyPanel rebuild its regions and announce the preparation panel again,
                // with any changed key labels.
                if (_lastKeyboardPanelId != 0)
                {
                    Log("Keyboard panel closed; ready cache invalidated.");
                    _lastKeyboardPanelId = 0;
                    _cachedKeyboardPanel = null;
                    _cachedReadyRootId = 0;
                    _cachedReadyRegions.Clear();
                }
            }
            // Preparation takes priority over game over and all battle hotkeys. IsReadyPanelActive
            // requires the panel to be visible and IsReady not to be true.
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

            // Only an explicit false waits. If the IsReady property is missing, the read gives
            // null and the tick goes on to the battle handling.
            object readyState = GetPropertyValue(manager, "IsReady");
            if (readyState is bool && !(bool)readyState)
            {
                LogThrottled("Waiting for realtime battle ready. root=" + ObjectName(manager));
                return true;
            }

            // While the player's state class is "ReadyState", every scanner and hotkey below is
            // skipped; only a one-time diagnostic is logged.
            if (IsPlayerInEntryReadyState(manager))
            {
                LogReadyTransitionThrottled(manager);
                return true;
            }
            // Cleared here, so the next entry into ReadyState logs its diagnostic again.
            _entryReadyReported = false;

            // The lock is read once and shared by the announcement step and the key checks below,
            // so both see the same value within a tick.
            bool interactionLocked = IsBattleInteractionLocked(manager);
            ProcessInteractionState(interactionLocked);
            // Automatic announcements run on every battle tick before any key check. Money, panel
            // text, progress and boundary changes are therefore spoken even on ticks that also
            // handle a key.
            ProcessAutomaticAnnouncements(manager);
            // Keeps the catalog current before the target keys use it. The call is throttled, so
            // on most ticks it returns at once.
            RefreshTargetCache(manager);

            // Backspace and the information keys below are checked before the lock test at the
            // end, so they also work while a scene plays or the game is paused.
            if (IsBackspacePressed())
            {
                SurrenderBattle(manager);
                return true;
            }

            // Ctrl+H has to be tested before plain H, because the plain H check would otherwise
            // take the same press.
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

            // While locked or paused, the Shift guard is lifted and the skill, type and target
            // keys below are ignored.
            if (interactionLocked || Equals(GetPropertyValue(manager, "IsPause"), true))
            {
                RestoreSkillHotkeys();
                return true;
            }

            // The guard runs before ReadShiftSkillKey. While Shift is held, the game's skill
            // buttons are switched off, so Shift+Q/W/E/R only reads a slot instead of reaching the
            // buttons.
            GuardSkillHotkeysWhenShiftHeld();
            LogInputBindingsOnce(manager);
            LogRawBattleKeysIfPressed(manager);

            // Empty unless Shift is held and one of Q, W, E or R went down this frame.
            string skillKey = ReadShiftSkillKey();
            if (skillKey.Length > 0)
            {
                AnnounceSkillSlot(skillKey);
                return true;
            }

            if (IsMPressed())
            {
                // Changing the type clears both the index and the selected ID. The dirty flag
                // makes CollectTargets re-filter on the next browse, so browsing starts fresh in
                // the new type.
                _targetType = RealtimeBattleTargetCursor.MoveType(_targetType, 1);
                _targetIndex = -1;
                _selectedTargetId = 0;
                _targetFilterDirty = true;
                Log("Target type changed type=" + _targetType);
                AccessibilityRuntime.AnnounceReadOnly("realtime-target-type:" + DateTime.UtcNow.Ticks, "目标类型 " + _targetType);
                return true;
            }

            if (IsGPressed())
            {
                // G steps forward and F steps backward through the filtered targets, using the
                // same MoveTarget logic.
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

            return true;
        }

        /// <summary>
        /// Returns the cached manager while it stays active. Otherwise it reads the static Instance
        /// property of the manager type, at most once per probe interval, and returns null between
        /// probes.
        /// </summary>
        private Component FindActiveGameLevelManager()
        {
            if (_cachedManager != null && _cachedManager.gameObject != null && _cachedManager.gameObject.activeInHierarchy)
            {
                return _cachedManager;
            }
            long ticks = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(ticks, ref _lastManagerSearchTicks, ManagerProbeIntervalMs))
            {
                return null;
            }
            // FindType gives null when the type isn't loaded, and GetPropertyValue on null gives
            // null, so in that case null is cached and returned.
            _cachedManager = GetPropertyValue(FindType("Mortal.Battle.GameLevelManager"), "Instance") as Component;
            return _cachedManager;
        }

        /// <summary>
        /// Drops every per-battle value and every scan timestamp. Tick calls it whenever no active
        /// manager is found; the method is public, so other code can call it too.
        /// </summary>
        public void Reset()
        {
            if (_lastRootId != 0)
            {
                Log("Reset");
            }
            // Runs before ClearBattleCaches for the same reason as in Tick: it needs
            // _skillButtons, which the clear empties.
            RestoreSkillHotkeys();
            ClearBattleCaches(true);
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
        /// True while a binding panel is attached, or while a watch armed by SubmitReadyItem or a
        /// keyboard save has not yet expired. Example: a save at tick T sets the deadline to T +
        /// 20,000,000 ticks, so the search goes on for 2 seconds.
        /// </summary>
        private bool ShouldSearchKeyboardPanel()
        {
            long now = DateTime.UtcNow.Ticks;
            if (_lastKeyboardPanelId != 0)
            {
                return true;
            }

            return _keyboardPanelWatchUntilTicks != 0 && now <= _keyboardPanelWatchUntilTicks;
        }

        /// <summary>
        /// Returns the cached panel while it stays visible. Otherwise it searches the scene,
        /// throttled to one probe per KeyboardPanelProbeIntervalMs, and returns null between
        /// probes.
        /// </summary>
        private Component FindKeyboardBindingPanelForTick()
        {
            if (_cachedKeyboardPanel != null && _cachedKeyboardPanel.gameObject != null && IsVisible(_cachedKeyboardPanel.gameObject))
            {
                return _cachedKeyboardPanel;
            }

            // Cleared first, so a panel that became invisible is not returned again during a
            // throttled call.
            _cachedKeyboardPanel = null;
            long now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastKeyboardPanelSearchTicks, KeyboardPanelProbeIntervalMs))
            {
                return null;
            }

            _cachedKeyboardPanel = FindVisibleKeyboardBindingPanel();
            return _cachedKeyboardPanel;
        }

        /// <summary>
        /// Handles one tick on the preparation panel. It rebuilds the regions when the panel
        /// instance changes or the cache was invalidated, then applies at most one of Left, Right,
        /// Up, Down or Space.
        /// </summary>
        private void TickReadyPanel(Component manager, Component readyPanel)
        {
            // Done on every tick, so the start button's own InputButton stays inactive for as long
            // as this navigator reads keys on the panel.
            DisableReadyStartInputHotkey(readyPanel);
            int panelId = readyPanel.gameObject.GetInstanceID();
            // Rebuilds when the panel instance differs from the cached ID, including the case
            // where InvalidateReadyCache set the cached ID to 0.
            if (_cachedReadyRootId != panelId)
            {
                string state = ReadReadyTransitionState(manager);
                DateTime buildStart = DateTime.UtcNow;
                long buildStartTicks = buildStart.Ticks;
                List<ReadyRegion> regions = BuildReadyRegions(manager, readyPanel);
                DateTime buildFinish = DateTime.UtcNow;
                // DateTime ticks are 100 ns each, so dividing by 10,000 gives milliseconds; for
                // example, 35,000 ticks becomes 3 ms.
                long buildMs = (buildFinish.Ticks - buildStartTicks) / 10000;
                // Nothing is cached when there are no regions, so the build is tried again on the
                // next tick.
                if (regions.Count == 0)
                {
                    LogThrottled("ReadyPanel active but no regions. panel=" + ObjectName(readyPanel) + " state=" + state + " buildMs=" + buildMs);
                    return;
                }
                _cachedReadyRootId = panelId;
                _lastReadyRootId = panelId;
                // After an assignment, setting mode is off and the cursor returns to the first
                // region. While setting mode is still on, it lands on the skill list instead; a
                // missing list gives -1, which becomes 0 below.
                _readyRegionIndex = _readySkillSettingMode ? FindReadyRegionIndex(regions, "技能列表") : 0;
                if (_readyRegionIndex < 0)
                {
                    _readyRegionIndex = 0;
                }
                _readyItemIndex = 0;
                _cachedReadyRegions = regions;
                string summary = BuildReadySummary(manager, regions);
                Log("Ready attach panel=" + ObjectName(readyPanel) + " regions=" + regions.Count + " buildMs=" + buildMs + " state=" + state + " summary=" + Preview(summary));
                // The skip flag is consumed here, so only the rebuild that directly follows a
                // successful assignment stays silent.
                if (_suppressReadySummaryOnce)
                {
                    Log("Ready summary suppressed once after interactive skill setting.");
                    _suppressReadySummaryOnce = false;
                }
                else if (summary.Length > 0)
                {
                    AccessibilityRuntime.AnnounceQueued("realtime-ready-summary:" + panelId + ":" + DateTime.UtcNow.Ticks, summary);
                }
            }

            List<ReadyRegion> activeRegions = _cachedReadyRegions;
            if (activeRegions.Count == 0)
            {
                LogThrottled("ReadyPanel active but cached regions empty. panel=" + ObjectName(readyPanel));
                return;
            }

            // Clamped every tick, because a rebuild can leave fewer regions or items than the
            // saved cursor assumes.
            ClampReadyCursor(activeRegions);

            if (IsLeftPressed())
            {
                MoveReadyRegion(activeRegions, -1);
                return;
            }
            if (IsRightPressed())
            {
                MoveReadyRegion(activeRegions, 1);
                return;
            }
            if (IsUpPressed())
            {
                MoveReadyItem(activeRegions, -1);
                return;
            }
            if (IsDownPressed())
            {
                MoveReadyItem(activeRegions, 1);
                return;
            }
            if (IsSpacePressed())
            {
                // Both indices are in range here: ClampReadyCursor has just run, and every region
                // holds at least one item.
                SubmitReadyItem(activeRegions[_readyRegionIndex].Items[_readyItemIndex]);
            }
        }

        /// <summary>
        /// Moves between regions without wrapping and resets the item to the first one. At either
        /// end the same region is announced again. Example: with 4 regions at index 3, Right
        /// computes 4, which is clamped back to 3.
        /// </summary>
        private void MoveReadyRegion(List<ReadyRegion> regions, int delta)
        {
            int nextIndex = _readyRegionIndex + delta;
            if (nextIndex < 0)
            {
                nextIndex = 0;
            }
            if (nextIndex >= regions.Count)
            {
                nextIndex = regions.Count - 1;
            }
            _readyRegionIndex = nextIndex;
            _readyItemIndex = 0;
            AnnounceReadyItem(regions, true);
        }

        /// <summary>
        /// Moves within the current region without wrapping. Example: on the last of 3 items, Down
        /// computes 3, which is clamped to 2, and that item is announced again.
        /// </summary>
        private void MoveReadyItem(List<ReadyRegion> regions, int delta)
        {
            ReadyRegion region = regions[_readyRegionIndex];
            int nextIndex = _readyItemIndex + delta;
            if (nextIndex < 0)
            {
                nextIndex = 0;
            }
            if (nextIndex >= region.Items.Count)
            {
                nextIndex = region.Items.Count - 1;
            }
            _readyItemIndex = nextIndex;
            AnnounceReadyItem(regions, false);
        }

        /// <summary>
        /// The region name is spoken only when includeRegion is true, which happens after a region
        /// change. The item's hover sound plays before the speech.
        /// </summary>
        private void AnnounceReadyItem(List<ReadyRegion> regions, bool includeRegion)
        {
            ReadyRegion region = regions[_readyRegionIndex];
            ReadyItem item = region.Items[_readyItemIndex];
            string text = RealtimeBattleText.ReadyBrowse(region.Name, item.Text, includeRegion);
            Log("Ready announce region=" + region.Name + " item=" + _readyItemIndex + " includeRegion=" + includeRegion + " text=" + Preview(text));
            PlayHoverSound(item.Target);
            AccessibilityRuntime.AnnounceReadOnly("realtime-ready:" + _lastReadyRootId + ":" + _readyRegionIndex + ":" + _readyItemIndex + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Routes Space by the components on the item's target. A SetSkillButton starts slot
        /// selection, a BattleSkillInfoButton assigns a skill, and anything else gets a plain UI
        /// submit. Items with no target, such as the text-only team lines, are skipped and only
        /// logged.
        /// </summary>
        private void SubmitReadyItem(ReadyItem item)
        {
            if (item == null || item.Target == null)
            {
                Log("Ready submit skipped; no target.");
                return;
            }
            Component slotButton = GetComponentByTypeName(item.Target, "Mortal.Core.SetSkillButton");
            if (slotButton != null)
            {
                SubmitReadySkillSlot(item, slotButton);
                return;
            }
            Component skillInfoButton = GetComponentByTypeName(item.Target, "Mortal.Core.BattleSkillInfoButton");
            if (skillInfoButton != null)
            {
                SubmitReadySkillListItem(item, skillInfoButton);
                return;
            }
            // Computed before submitting, because the click may hide or replace the button.
            bool keyboardSetting = LooksLikeKeyboardSettingButton(item.Text) || LooksLikeKeyboardSettingButton(CleanObjectName(item.Target.name));
            bool submitted = SubmitGameObject(item.Target);
            Log("Ready submit target=" + ObjectName(item.Target) + " submitted=" + submitted + " text=" + Preview(item.Text));
            if (submitted)
            {
                if (keyboardSetting)
                {
                    // 40,000,000 ticks is 4 seconds. During that window, Tick searches for the
                    // binding panel that this keyboard-settings click opens.
                    _keyboardPanelWatchUntilTicks = DateTime.UtcNow.Ticks + 40000000;
                    Log("Keyboard panel watch armed by ready item target=" + ObjectName(item.Target) + " untilTicks=" + _keyboardPanelWatchUntilTicks);
                }
            }
            if (!submitted)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-ready-submit-failed:" + DateTime.UtcNow.Ticks, "当前项目不能点击");
            }
        }

        /// <summary>
        /// Starts slot selection. It captures the current four slot keys, turns on setting mode,
        /// remembers the slot's text and button, and moves the cursor to the first skill-list entry
        /// so the next Space assigns a skill.
        /// </summary>
        private void SubmitReadySkillSlot(ReadyItem item, Component setSkillButton)
        {
            // Captured before any press sound or toggle, so later steps can restore or rebuild
            // from the slots as they were before.
            _readySkillBeforeSlotSnapshot = ReadPlayerBattleSkillSnapshot();
            object playSoundResult = InvokeMethod(setSkillButton, "PlayPressSound");
            bool useOriginalSlotToggle = RealtimeBattleSkillAssignment.ShouldInvokeOriginalSlotToggleForAccessibleSelection();
            // The native Toggle is called only when RealtimeBattleSkillAssignment allows it.
            // Otherwise toggleResult is Missing.Value and the log reports toggled=False.
            object toggleResult = useOriginalSlotToggle ? InvokeMethod(setSkillButton, "Toggle", true) : Missing.Value;
            _readySkillSettingMode = true;
            _readySetSkillSlotText = item.Text;
            _readySetSkillButton = setSkillButton;
            _readyBattleSkillPanel = FindReadyBattleSkillPanelFromRegions();
            // When the assignment policy asks for it, this clears the native panel's remembered
            // slot button, so that panel has no slot of its own to assign into.
            bool nativeCurrentCleared = ClearNativeReadySkillPanelCurrentSetSkill(_readyBattleSkillPanel);
            string text = RealtimeBattleText.ReadySetSkillPrompt(item.Text);
            int skillListIndex = FindReadyRegionIndex(_cachedReadyRegions, "技能列表");
            // When the skill list is missing or empty, the prompt says no skill is available and
            // the cursor stays on the slot.
            if (_readySkillSettingMode && skillListIndex >= 0 && _cachedReadyRegions[skillListIndex].Items.Count > 0)
            {
                _readyRegionIndex = skillListIndex;
                _readyItemIndex = 0;
                ReadyItem firstSkill = _cachedReadyRegions[skillListIndex].Items[0];
                PlayHoverSound(firstSkill.Target);
                text += "，" + RealtimeBattleText.ReadyBrowse("技能列表", firstSkill.Text, true);
            }
            else if (_readySkillSettingMode)
            {
                text += "，没有可选技能";
            }
            Log("Ready submit set-skill-slot target=" + ObjectName(item.Target) + " sound=" + (playSoundResult != Missing.Value) + " originalToggle=" + useOriginalSlotToggle + " toggled=" + (toggleResult != Missing.Value) + " settingMode=" + _readySkillSettingMode + " nativeCurrentCleared=" + nativeCurrentCleared + " skillListIndex=" + skillListIndex + " slotFromText=" + RealtimeBattleSkillAssignment.ResolveTargetSlotIndex(item.Text, 0) + " slotFromComponent=" + ReadSkillSlotIndex(setSkillButton) + " beforeSlots=" + FormatSkillSnapshot(_readySkillBeforeSlotSnapshot) + " buttons=" + DescribeReadySetSkillButtons() + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("realtime-ready-set-skill:" + item.Target.GetInstanceID() + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Assigns the chosen skill to the slot picked earlier, by writing the player's slot keys
        /// directly and refreshing the slot visuals. On failure, setting mode stays on so another
        /// skill can be tried. On success, all slot-selection state is cleared and the panel is
        /// rebuilt without its summary.
        /// </summary>
        private void SubmitReadySkillListItem(ReadyItem item, Component skillInfoButton)
        {
            if (!_readySkillSettingMode)
            {
                Log("Ready submit skill-list rejected=no-slot target=" + ObjectName(item.Target) + " text=" + Preview(item.Text));
                AccessibilityRuntime.AnnounceReadOnly("realtime-ready-skill-no-slot:" + DateTime.UtcNow.Ticks, "请先选择技能槽");
                return;
            }

            // Looks for the panel among the item's ancestors first, and otherwise uses the panel
            // found when the slot was picked.
            Component skillPanel = FindParentComponentByTypeName(item.Target, "Mortal.Core.BattleSkillPanel");
            if (skillPanel == null)
            {
                skillPanel = _readyBattleSkillPanel;
            }
            int fallbackSlotIndex = ReadSkillSlotIndex(_readySetSkillButton);
            // The slot number comes from the slot item's text. The button's own index is used only
            // when the text yields no slot.
            int targetSlotIndex = RealtimeBattleSkillAssignment.ResolveTargetSlotIndex(_readySetSkillSlotText, fallbackSlotIndex);
            // If no snapshot was taken at slot selection, the current slots are read instead.
            string[] snapshot = _readySkillBeforeSlotSnapshot ?? ReadPlayerBattleSkillSnapshot();
            // The skill data comes from the Data property, or from the _data field when the
            // property yields null.
            object assignedData = GetPropertyValue(skillInfoButton, "Data");
            if (assignedData == null)
            {
                assignedData = GetFieldValue(skillInfoButton, "_data");
            }
            string assignedKey = ReadPropertyString(assignedData, "Key");
            // The native current-slot field is cleared both before and after the direct write, so
            // neither the write nor the visual refresh leaves the native panel holding a slot
            // selection.
            bool nativeCurrentClearedBefore = ClearNativeReadySkillPanelCurrentSetSkill(skillPanel);
            bool submitted = ApplyDirectReadySkillAssignment(skillPanel, snapshot, targetSlotIndex, assignedKey, assignedData, out bool noChange, out bool directAssigned, out int restoredSlots, out int duplicateClearedSlots, out int postVisualReappliedSlots);
            bool nativeCurrentClearedAfter = ClearNativeReadySkillPanelCurrentSetSkill(skillPanel);
            bool eventSelectionCleared = ClearEventSystemSelectionAfterReadySkillSubmit();
            // This value only feeds the log line below; success is decided by the submitted flag.
            bool targetAssigned = submitted && ReadPlayerBattleSkill(targetSlotIndex) == assignedKey;
            string[] after = ReadPlayerBattleSkillSnapshot();
            Log("Ready submit skill-list target=" + ObjectName(item.Target) + " submitted=" + submitted + " slot=" + Preview(_readySetSkillSlotText) + " targetSlot=" + targetSlotIndex + " fallbackSlot=" + fallbackSlotIndex + " assignedKey=" + CleanDiagnosticValue(assignedKey) + " restoredSlots=" + restoredSlots + " targetAssigned=" + targetAssigned + " directAssigned=" + directAssigned + " duplicateClearedSlots=" + duplicateClearedSlots + " postVisualReappliedSlots=" + postVisualReappliedSlots + " nativeCurrentClearedBefore=" + nativeCurrentClearedBefore + " nativeCurrentClearedAfter=" + nativeCurrentClearedAfter + " eventSelectionCleared=" + eventSelectionCleared + " noChange=" + noChange + " beforeSlots=" + FormatSkillSnapshot(snapshot) + " afterSlots=" + FormatSkillSnapshot(after) + " buttons=" + DescribeReadySetSkillButtons() + " skillPanel=" + ObjectName(skillPanel) + " skill=" + Preview(item.Text));
            if (!submitted)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-ready-skill-submit-failed:" + DateTime.UtcNow.Ticks, "设置技能失败");
                return;
            }

            // Takes the slot text before its first "，". With no slot text, the generic "技能槽" label
            // is spoken.
            string slotLabel = ReadySlotLabel(_readySetSkillSlotText);
            string resultText = "已设置" + (slotLabel.Length > 0 ? slotLabel : "技能槽") + "，" + item.Text;
            _readySkillSettingMode = false;
            _readySetSkillSlotText = string.Empty;
            _readySetSkillButton = null;
            _readyBattleSkillPanel = null;
            _readySkillBeforeSlotSnapshot = null;
            // Invalidating with suppression makes the next tick rebuild the regions, so the slot
            // items show the new skill without the summary being read again.
            InvalidateReadyCache(true);
            AccessibilityRuntime.AnnounceReadOnly("realtime-ready-skill-set:" + item.Target.GetInstanceID() + ":" + DateTime.UtcNow.Ticks, resultText);
        }

        /// <summary>
        /// Returns the slot keys at indices 1 to 4 and leaves index 0 null, so slot numbers index
        /// directly. Missing data gives empty strings.
        /// </summary>
        private static string[] ReadPlayerBattleSkillSnapshot()
        {
            string[] result = new string[5];
            for (int index = 1; index <= 4; index++)
            {
                result[index] = ReadPlayerBattleSkill(index);
            }
            return result;
        }

        /// <summary>
        /// Formats a snapshot as "Q=...,W=...,E=...,R=..." for logs. A null array, or one shorter
        /// than 5, prints "missing".
        /// </summary>
        private static string FormatSkillSnapshot(string[] values)
        {
            if (values == null || values.Length < 5)
            {
                return "missing";
            }
            return "Q=" + CleanDiagnosticValue(values[1]) + ",W=" + CleanDiagnosticValue(values[2]) + ",E=" + CleanDiagnosticValue(values[3]) + ",R=" + CleanDiagnosticValue(values[4]);
        }

        /// <summary>
        /// Diagnostic text for the cached slot buttons: for each slot, the key of its Data (or
        /// _currentData), its slot index and its object name. A missing button prints null values.
        /// </summary>
        private string DescribeReadySetSkillButtons()
        {
            List<string> parts = new List<string>();
            for (int index = 1; index <= 4; index++)
            {
                Component button = FindCachedSetSkillButton(index);
                object data = GetPropertyValue(button, "Data");
                if (data == null)
                {
                    data = GetFieldValue(button, "_currentData");
                }
                parts.Add(SlotName(index) + "=" + CleanDiagnosticValue(ReadPropertyString(data, "Key")) + "@idx" + ReadSkillSlotIndex(button) + ":" + ObjectName(button));
            }
            return string.Join("|", parts.ToArray());
        }

        /// <summary>
        /// Maps slot numbers 1 to 4 to the letters used in the logs; any other number prints as
        /// itself.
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
        /// Writes the desired slot keys straight into player data and brings the slot buttons in
        /// line. Returns true for "no change" and when the target slot ends up holding the cleaned
        /// assigned key. The early false returns first restore the before snapshot. The out counts
        /// only feed the log.
        /// </summary>
        private bool ApplyDirectReadySkillAssignment(Component skillPanel, string[] before, int targetSlotIndex, string assignedKey, object assignedData, out bool noChange, out bool directAssigned, out int restoredSlots, out int duplicateClearedSlots, out int postVisualReappliedSlots)
        {
            noChange = false;
            directAssigned = false;
            restoredSlots = 0;
            duplicateClearedSlots = 0;
            postVisualReappliedSlots = 0;
            // Invalid input — no snapshot, a slot outside 1 to 4, or an empty key — restores the
            // before state and fails.
            if (before == null || before.Length < 5 || targetSlotIndex < 1 || targetSlotIndex > 4 || AccessibleText.Clean(assignedKey).Length == 0)
            {
                RestoreReadySkillSnapshot(skillPanel, before);
                return false;
            }

            // When the policy says the slot needs no change, the before state is put back, the
            // usage marks are refreshed, and success is reported with noChange set.
            if (!RealtimeBattleSkillAssignment.ShouldAssignTargetSlot(before[targetSlotIndex], assignedKey))
            {
                noChange = true;
                RestoreReadySkillSnapshot(skillPanel, before);
                RefreshReadySkillInfoUsage(skillPanel);
                return true;
            }

            // Gets a full desired slot array from RealtimeBattleSkillAssignment;
            // duplicateClearedSlots counts the slots it emptied. A null result counts as failure,
            // after restoring.
            string[] desired = RealtimeBattleSkillAssignment.BuildDesiredSlotSnapshot(before, targetSlotIndex, assignedKey, out duplicateClearedSlots);
            if (desired == null)
            {
                RestoreReadySkillSnapshot(skillPanel, before);
                return false;
            }

            // First pass: write every slot whose current key differs from the desired one.
            // Example: if desired were [_, A, X, C, D] for target 2 and slot 3 now held Y, slot 2
            // gets X and slot 3 gets C. Slot 3 counts as restored because C equals before[3].
            for (int index = 1; index <= 4; index++)
            {
                string desiredKey = desired[index];
                if (AccessibleText.Clean(ReadPlayerBattleSkill(index)) != AccessibleText.Clean(desiredKey))
                {
                    if (index != targetSlotIndex && AccessibleText.Clean(desiredKey) == AccessibleText.Clean(before[index]))
                    {
                        restoredSlots++;
                    }
                    SetPlayerBattleSkill(index, desiredKey);
                }
                // The target slot is set up from the chosen skill's own data when that data is
                // known. The other slots look their data up by key.
                if (index == targetSlotIndex && assignedData != null && assignedData != Missing.Value)
                {
                    RestoreSetSkillButtonVisual(skillPanel, index, desiredKey, assignedData);
                }
                else
                {
                    RestoreSetSkillButtonVisual(skillPanel, index, desiredKey);
                }
            }
            // Some native skill panel setup paths can touch all visible slots while
            // refreshing the selected skill. Re-apply the exact before/after snapshot
            // after the visual pass so a conflict clear cannot leak into the commit.
            for (int index = 1; index <= 4; index++)
            {
                string desiredKey = desired[index];
                if (AccessibleText.Clean(ReadPlayerBattleSkill(index)) != AccessibleText.Clean(desiredKey))
                {
                    postVisualReappliedSlots++;
                    SetPlayerBattleSkill(index, desiredKey);
                }
            }
            // Set even if the final comparison fails, because the direct writes did take place.
            directAssigned = true;
            RefreshReadySkillInfoUsage(skillPanel);
            // ReadPlayerBattleSkill already returns a cleaned string, so both sides of this
            // comparison are cleaned text.
            return ReadPlayerBattleSkill(targetSlotIndex) == AccessibleText.Clean(assignedKey);
        }

        /// <summary>
        /// Writes all four slots and their visuals back from a snapshot. A null or short array does
        /// nothing.
        /// </summary>
        private void RestoreReadySkillSnapshot(Component skillPanel, string[] before)
        {
            if (before == null || before.Length < 5)
            {
                return;
            }
            for (int index = 1; index <= 4; index++)
            {
                SetPlayerBattleSkill(index, before[index]);
                RestoreSetSkillButtonVisual(skillPanel, index, before[index]);
            }
        }

        /// <summary>
        /// Nulls the native panel's _currentSetSkillButton only when the policy asks for
        /// suppression. Returns true only when the field was actually written.
        /// </summary>
        private static bool ClearNativeReadySkillPanelCurrentSetSkill(Component skillPanel)
        {
            if (!RealtimeBattleSkillAssignment.ShouldSuppressNativeSkillPanelSubmitDuringDirectAssignment() || skillPanel == null)
            {
                return false;
            }
            return SetFieldValue(skillPanel, "_currentSetSkillButton", null);
        }

        /// <summary>
        /// Deselects the current UI object after a skill submit when the policy asks for it.
        /// Returns false when the policy is off or there is no event system.
        /// </summary>
        private static bool ClearEventSystemSelectionAfterReadySkillSubmit()
        {
            if (!RealtimeBattleSkillAssignment.ShouldClearEventSelectionAfterAccessibleSkillSubmit())
            {
                return false;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }

            eventSystem.SetSelectedGameObject(null);
            return true;
        }

        /// <summary>
        /// Reads the property named "BattleSkill_" plus the slot number from the static player data
        /// instance; slot 3 reads BattleSkill_3. Missing data gives an empty string.
        /// </summary>
        private static string ReadPlayerBattleSkill(int index)
        {
            object data = GetPlayerStatManagerData();
            string fieldName = "BattleSkill_" + index;
            return ReadPropertyString(data, fieldName);
        }

        /// <summary>
        /// Writes through the data object's SetPlayerBattleSkill(index, key). A null key is sent as
        /// an empty string, and a missing or throwing method is ignored.
        /// </summary>
        private static void SetPlayerBattleSkill(int index, string key)
        {
            object data = GetPlayerStatManagerData();
            InvokeMethod(data, "SetPlayerBattleSkill", index, key ?? string.Empty);
        }

        private static object GetPlayerStatManagerData()
        {
            Type type = FindType("Mortal.Core.PlayerStatManagerData");
            return GetPropertyValue(type, "Instance");
        }

        /// <summary>
        /// Prefers a positive Index property, then the _index field. A result of 0 means the slot
        /// number could not be read.
        /// </summary>
        private static int ReadSkillSlotIndex(Component setSkillButton)
        {
            int propertyIndex = ReadIntProperty(setSkillButton, "Index");
            if (propertyIndex > 0)
            {
                return propertyIndex;
            }
            object value = GetFieldValue(setSkillButton, "_index");
            return value is int ? (int)value : 0;
        }

        private void RestoreSetSkillButtonVisual(Component skillPanel, int slotIndex, string key)
        {
            RestoreSetSkillButtonVisual(skillPanel, slotIndex, key, null);
        }

        /// <summary>
        /// Makes one slot button show the given key without touching player data. A key the policy
        /// treats as empty clears the button visually. Known data is applied with Setup; otherwise
        /// the data is looked up by key in the button's _skillData, and Init is called when nothing
        /// is found.
        /// </summary>
        private void RestoreSetSkillButtonVisual(Component skillPanel, int slotIndex, string key, object knownData)
        {
            // Prefers the slot cache built by BuildReadySkillItems, and searches the panel's
            // button array only as a fallback.
            Component button = FindCachedSetSkillButton(slotIndex);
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
            if (AccessibleText.Clean(key).Length > 0 && knownData != null && knownData != Missing.Value)
            {
                InvokeMethod(button, "Setup", knownData);
                return;
            }
            object skillData = GetFieldValue(button, "_skillData");
            object data = InvokeMethod(skillData, "GetByKey", key);
            if (data != null && data != Missing.Value)
            {
                InvokeMethod(button, "Setup", data);
            }
            else
            {
                InvokeMethod(button, "Init");
            }
        }

        /// <summary>
        /// Shows a slot button's empty look: it clears the current data, shows the "_empty" object,
        /// and hides the normal, selected and hover objects. Player data is left alone.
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
        /// Calls SetActive only when the state really differs. A null object is ignored.
        /// </summary>
        private static void SetGameObjectActive(GameObject gameObject, bool active)
        {
            if (gameObject != null && gameObject.activeSelf != active)
            {
                gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Returns null for slot numbers outside 1 to 4, so index 0 and out-of-range values never
        /// reach the array.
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
            for (int index = 0; index < _readySetSkillButtonsBySlot.Length; index++)
            {
                _readySetSkillButtonsBySlot[index] = null;
            }
        }

        /// <summary>
        /// Finds the button for a slot with the same rule as BuildReadySkillItems: the key label
        /// prefixed with "技能槽 ", falling back to the button's own index.
        /// </summary>
        private static Component FindSetSkillButton(Component skillPanel, int slotIndex)
        {
            Array buttons = GetFieldValue(skillPanel, "_setSkillButtons") as Array;
            if (buttons == null)
            {
                return null;
            }
            for (int index = 0; index < buttons.Length; index++)
            {
                Component candidate = buttons.GetValue(index) as Component;
                string keyLabel = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(candidate, "_keyText")));
                int candidateSlot = RealtimeBattleSkillAssignment.ResolveTargetSlotIndex("技能槽 " + keyLabel, ReadSkillSlotIndex(candidate));
                if (candidateSlot == slotIndex)
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Marks each skill-list button as used when its key sits in any of slots 1 to 4, then asks
        /// the button to update its look.
        /// </summary>
        private static void RefreshReadySkillInfoUsage(Component skillPanel)
        {
            IEnumerable infoButtons = GetFieldValue(skillPanel, "_infoButtonList") as IEnumerable;
            if (infoButtons == null)
            {
                return;
            }
            foreach (object item in infoButtons)
            {
                Component button = item as Component;
                if (button == null)
                {
                    continue;
                }
                object data = GetPropertyValue(button, "Data");
                if (data == null)
                {
                    data = GetFieldValue(button, "_data");
                }
                string key = ReadPropertyString(data, "Key");
                bool used = false;
                for (int slot = 1; slot <= 4; slot++)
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
        /// Finds the BattleSkillPanel above any item of the cached skill-list region. Returns null
        /// when that region is absent or no item has such an ancestor.
        /// </summary>
        private Component FindReadyBattleSkillPanelFromRegions()
        {
            for (int regionIndex = 0; regionIndex < _cachedReadyRegions.Count; regionIndex++)
            {
                ReadyRegion region = _cachedReadyRegions[regionIndex];
                if (region == null || !string.Equals(region.Name, "技能列表", StringComparison.Ordinal))
                {
                    continue;
                }
                for (int itemIndex = 0; itemIndex < region.Items.Count; itemIndex++)
                {
                    ReadyItem item = region.Items[itemIndex];
                    Component panel = FindParentComponentByTypeName(item != null ? item.Target : null, "Mortal.Core.BattleSkillPanel");
                    if (panel != null)
                    {
                        return panel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Forces a rebuild on the next TickReadyPanel. With suppressSummary, the rebuilt panel is
        /// not summarized aloud.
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
        /// Brings both cursor indices back into range after a rebuild. A negative result from
        /// ClampIndex is turned into 0.
        /// </summary>
        private void ClampReadyCursor(List<ReadyRegion> regions)
        {
            if (regions.Count == 0)
            {
                return;
            }
            _readyRegionIndex = RealtimeBattleTargetCursor.ClampIndex(_readyRegionIndex, regions.Count);
            if (_readyRegionIndex < 0)
            {
                _readyRegionIndex = 0;
                _readyItemIndex = 0;
                return;
            }
            ReadyRegion region = regions[_readyRegionIndex];
            _readyItemIndex = RealtimeBattleTargetCursor.ClampIndex(_readyItemIndex, region.Items.Count);
            if (_readyItemIndex < 0)
            {
                _readyItemIndex = 0;
            }
        }

        /// <summary>
        /// Handles one tick on the binding panel. The items are rebuilt on every call, so labels
        /// follow rebinds at once. The first item is announced when a new panel instance attaches.
        /// </summary>
        private void TickKeyboardBindingPanel(Component panel)
        {
            List<KeyboardItem> items = BuildKeyboardBindingItems(panel);
            if (items.Count == 0)
            {
                LogThrottled("Keyboard panel active but no items. panel=" + ObjectName(panel));
                return;
            }

            int panelId = panel.gameObject.GetInstanceID();
            if (_lastKeyboardPanelId != panelId)
            {
                _lastKeyboardPanelId = panelId;
                _keyboardItemIndex = 0;
                Log("Keyboard attach panel=" + ObjectName(panel) + " items=" + items.Count);
                AnnounceKeyboardItem(items);
            }

            // Clamped on every tick, because the rebuilt list can be shorter than on the previous
            // tick.
            _keyboardItemIndex = RealtimeBattleTargetCursor.ClampIndex(_keyboardItemIndex, items.Count);
            // While any binding row's overlay is visible, navigation pauses, so arrow and Space
            // presses are not used for navigation during a rebind.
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
        /// How the index steps at the ends of the list is decided by
        /// RealtimeBattleTargetCursor.MoveIndex.
        /// </summary>
        private void MoveKeyboardItem(List<KeyboardItem> items, int delta)
        {
            _keyboardItemIndex = RealtimeBattleTargetCursor.MoveIndex(_keyboardItemIndex, delta, items.Count);
            AnnounceKeyboardItem(items);
        }

        private void AnnounceKeyboardItem(List<KeyboardItem> items)
        {
            if (_keyboardItemIndex < 0 || _keyboardItemIndex >= items.Count)
            {
                return;
            }
            KeyboardItem item = items[_keyboardItemIndex];
            PlayHoverSound(item.Target);
            Log("Keyboard announce index=" + _keyboardItemIndex + "/" + items.Count + " target=" + ObjectName(item.Target) + " text=" + Preview(item.Text));
            AccessibilityRuntime.AnnounceReadOnly("realtime-keyboard:" + item.Root.GetInstanceID() + ":" + _keyboardItemIndex + ":" + DateTime.UtcNow.Ticks, item.Text);
        }

        /// <summary>
        /// Tries a UI submit first. A non-save item whose submit fails falls back to calling Rebind
        /// on its binding component. A failure is announced; a success announces either the save or
        /// the start of a rebind.
        /// </summary>
        private void SubmitKeyboardItem(KeyboardItem item)
        {
            if (item == null)
            {
                return;
            }
            bool submitted = item.Target != null && SubmitGameObject(item.Target);
            if (!submitted && item.BindingComponent != null && !item.IsSave)
            {
                object result = InvokeMethod(item.BindingComponent, "Rebind");
                submitted = result != Missing.Value;
            }
            Log("Keyboard submit save=" + item.IsSave + " target=" + ObjectName(item.Target) + " submitted=" + submitted + " text=" + Preview(item.Text));
            if (!submitted)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-keyboard-submit-failed:" + DateTime.UtcNow.Ticks, "当前项目不能点击");
                return;
            }
            if (item.IsSave)
            {
                // 20,000,000 ticks is 2 seconds during which Tick keeps searching for a binding
                // panel after the save.
                _keyboardPanelWatchUntilTicks = DateTime.UtcNow.Ticks + 20000000;
                // Saving rebuilds the battle preparation UI. Invalidate its cache
                // immediately, but do not read its controls synchronously; the next
                // Tick will announce the newly opened panel.
                InvalidateReadyCache();
            }
            string resultText = item.IsSave ? "已储存" : "开始设置 " + item.Text;
            AccessibilityRuntime.AnnounceReadOnly("realtime-keyboard-submit:" + item.Root.GetInstanceID() + ":" + DateTime.UtcNow.Ticks, resultText);
        }

        /// <summary>
        /// Lists the visible binding rows in screen order, then adds the save button last, so when
        /// a save button exists it is the final item. Rows with no text are skipped.
        /// </summary>
        private List<KeyboardItem> BuildKeyboardBindingItems(Component panel)
        {
            List<KeyboardItem> result = new List<KeyboardItem>();
            Component[] components = panel.GetComponentsInChildren<Component>(true);
            for (int index = 0; index < components.Length; index++)
            {
                Component component = components[index];
                Type type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.KeyboradBindingItem" || !IsVisible(component.gameObject))
                {
                    continue;
                }
                string text = BuildKeyboardBindingItemText(component);
                if (text.Length == 0)
                {
                    continue;
                }
                // The submit target is the row's set button, another visible button in the row, or
                // the row itself.
                GameObject target = FindKeyboardBindingSetTarget(component);
                result.Add(new KeyboardItem(text, target, component.gameObject, component, false));
            }
            result.Sort(CompareKeyboardItems);

            Button saveButton = FindKeyboardSaveButton(panel);
            if (saveButton != null)
            {
                result.Add(new KeyboardItem("储存", saveButton.gameObject, saveButton.gameObject, null, true));
            }
            return result;
        }

        /// <summary>
        /// Builds the label from an action and a key. The key comes from the _bindText field. The
        /// action is the first visible text that is neither a button caption nor the key itself, or
        /// the object name when no such text exists.
        /// </summary>
        private string BuildKeyboardBindingItemText(Component item)
        {
            string keyName = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(item, "_bindText")));
            List<string> texts = ReadVisibleTextList(item.gameObject);
            string action = string.Empty;
            for (int index = 0; index < texts.Count; index++)
            {
                string text = RealtimeBattleText.CleanKeyLabel(texts[index]);
                if (text.Length == 0 || IsKeyboardBindingButtonText(text) || text == keyName)
                {
                    continue;
                }
                action = text;
                break;
            }
            if (action.Length == 0)
            {
                action = CleanObjectName(item.gameObject.name);
            }
            return RealtimeBattleText.KeyboardBinding(action, keyName);
        }

        /// <summary>
        /// Sorts top to bottom, then left to right. Rows whose y values differ by at most 0.1 are
        /// treated as one row. Example: y 300 comes before y 250, while y 300.05 and y 300 are
        /// ordered by x.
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
        /// Button captions in simplified and traditional forms. They are skipped when searching for
        /// a row's action label.
        /// </summary>
        private static bool IsKeyboardBindingButtonText(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean == "设置" || clean == "設定" || clean == "设定" || clean == "預設" || clean == "预设" || clean == "默认" || clean == "儲存" || clean == "储存";
        }

        /// <summary>
        /// Searches inactive children too, but only a visible overlay counts as an active rebind.
        /// </summary>
        private static bool IsKeyboardRebindingActive(Component panel)
        {
            Component[] components = panel.GetComponentsInChildren<Component>(true);
            for (int index = 0; index < components.Length; index++)
            {
                Component component = components[index];
                Type type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.KeyboradBindingItem")
                {
                    continue;
                }
                GameObject overlay = GetFieldValue(component, "_overlayObject") as GameObject;
                if (overlay != null && IsVisible(overlay))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Money, panel text, game over and progress are handled on every tick. Boundary and
        /// obstacle cues run only when there is no lock and no pause.
        /// </summary>
        private void ProcessAutomaticAnnouncements(Component manager)
        {
            ProcessMoney(manager);
            ProcessBattlePanels();
            ProcessGameOver(manager);
            ProcessProgress(manager);
            if (!_interactionLocked && !Equals(GetPropertyValue(manager, "IsPause"), true))
            {
                ProcessBoundaryAndObstacle(manager);
            }
        }

        /// <summary>
        /// Clears the per-battle target, progress, lock and diagnostic state. With clearDrops
        /// false, drop items registered before the first attach are kept.
        /// </summary>
        private void ClearBattleCaches(bool clearDrops)
        {
            _targetCatalog.Clear();
            _targetsById.Clear();
            _filteredTargets.Clear();
            _filteredTargetIds.Clear();
            if (clearDrops)
            {
                _dropItems.Clear();
            }
            _selectedTargetId = 0;
            _cachedTargetFilter = string.Empty;
            _targetFilterDirty = true;
            _lastTargetRefreshTicks = 0;
            _lastProgressTicks = 0;
            _lastSkillButtonProbeTicks = 0;
            _lastMultiKills = null;
            for (int index = 0; index < _progressLevels.Length; index++)
            {
                _progressLevels[index] = null;
            }
            _hasInteractionSnapshot = false;
            _interactionLocked = false;
            _entryReadyReported = false;
            _hoverSoundKey = string.Empty;
            // Emptied here, which is why RestoreSkillHotkeys must run before this method.
            _skillButtons = new Component[0];
            _speechPanelTypes = new Type[0];
            _cameraDirectorType = null;
            _lastDiagnosticState = string.Empty;
        }

        /// <summary>
        /// Locked when an event is playing, hotkeys are disabled, or the camera director is
        /// focusing. A missing property reads as null, which never equals the tested value, so it
        /// does not cause a lock.
        /// </summary>
        private bool IsBattleInteractionLocked(Component manager)
        {
            object director = GetFieldValue(_cameraDirectorType, "_instance");
            return Equals(GetPropertyValue(manager, "IsEventPlaying"), true)
                || Equals(GetPropertyValue(manager, "EnableHotKey"), false)
                || Equals(GetPropertyValue(director, "IsFocusing"), true);
        }

        /// <summary>
        /// Speaks lock changes. The first reading speaks only when it is already locked, so a
        /// battle that starts unlocked stays silent. When a lock ends, the target refresh timestamp
        /// is cleared so the next refresh is not held back.
        /// </summary>
        private void ProcessInteractionState(bool locked)
        {
            bool changed = _hasInteractionSnapshot && locked != _interactionLocked;
            if (changed || (!_hasInteractionSnapshot && locked))
            {
                string text = locked ? "战场演出中" : "战场演出结束";
                Log("Interaction lock changed locked=" + locked);
                AccessibilityRuntime.AnnounceQueued("realtime-event-lock:" + DateTime.UtcNow.Ticks, text);
            }

            if (changed && !locked)
            {
                _lastTargetRefreshTicks = 0;
            }

            _interactionLocked = locked;
            _hasInteractionSnapshot = true;
        }

        /// <summary>
        /// Index 0 and index 1 name the two live bars; any other index names the combined bar.
        /// </summary>
        private static string ProgressLabel(int index)
        {
            switch (index)
            {
                case 1: return "反向积极度";
                case 0: return "正向积极度";
                default: return "综合积极度";
            }
        }

        /// <summary>
        /// Builds the spoken progress text: bars 0 and 1 always, bar 2 only after game over
        /// (otherwise a "pending" note), then the combo count and a lock note. Field names come
        /// from the index; index 0 reads "_progressLevelData_01".
        /// </summary>
        private string ReadProgressSummary(Component manager)
        {
            List<string> parts = new List<string>();
            for (int index = 0; index < 3; index++)
            {
                if (index == 2 && !Equals(GetPropertyValue(manager, "IsGameOver"), true))
                {
                    parts.Add("综合积极度待结算");
                    continue;
                }
                object progress = GetFieldValue(manager, "_progressLevelData_0" + (index + 1));
                object data = InvokeMethod(progress, "GetData");
                object level = InvokeMethod(progress, "GetLevel");
                string text = RealtimeBattleText.Progress(ProgressLabel(index), data as int?, level as int?);
                if (text.Length > 0)
                {
                    parts.Add(text);
                }
            }
            object combo = GetFieldValue(manager, "_currentMultiKills");
            if (combo is int)
            {
                parts.Add("当前连杀 " + combo);
            }
            if (_interactionLocked)
            {
                parts.Add("战场演出中");
            }
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// Announces level changes of bars 0 and 1 and combo changes, throttled. Example for the
        /// combo: going from 1 to 2 speaks "连杀 2", while going from 3 to 0 is silent because only
        /// counts above 1 are spoken.
        /// </summary>
        private void ProcessProgress(Component manager)
        {
            long ticks = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(ticks, ref _lastProgressTicks, TargetRefreshIntervalMs))
            {
                return;
            }
            // The combined bar, index 2, is not watched here.
            for (int index = 0; index < 2; index++)
            {
                object progress = GetFieldValue(manager, "_progressLevelData_0" + (index + 1));
                object levelObject = InvokeMethod(progress, "GetLevel");
                if (!(levelObject is int))
                {
                    continue;
                }
                int level = (int)levelObject;
                if (_progressLevels[index].HasValue && _progressLevels[index].Value != level)
                {
                    AccessibilityRuntime.AnnounceQueued("realtime-progress:" + index + ":" + DateTime.UtcNow.Ticks, ProgressLabel(index) + "，等级 " + level);
                }
                _progressLevels[index] = level;
            }
            object comboObject = GetFieldValue(manager, "_currentMultiKills");
            if (comboObject is int)
            {
                int combo = (int)comboObject;
                if (_lastMultiKills.HasValue && combo > 1 && _lastMultiKills.Value != combo)
                {
                    AccessibilityRuntime.AnnounceQueued("realtime-multi-kills:" + DateTime.UtcNow.Ticks, "连杀 " + combo);
                }
                _lastMultiKills = combo;
            }
        }

        /// <summary>
        /// Unity's FindObjectsOfType returns active objects of the type and its subclasses, so
        /// callers check the exact full name where that matters. A null type gives an empty array.
        /// </summary>
        private static Component[] FindTypedComponents(Type type)
        {
            if (type == null)
            {
                return new Component[0];
            }
            UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(type);
            List<Component> result = new List<Component>();
            for (int index = 0; index < found.Length; index++)
            {
                Component component = found[index] as Component;
                if (component != null)
                {
                    result.Add(component);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Tracks money picked up in this battle. The first read only stores a baseline. Example:
        /// going from 100 to 130 speaks "拾取银两 30，本场已拾取 130"; a decrease speaks only the new total.
        /// </summary>
        private void ProcessMoney(Component manager)
        {
            int money = ReadMoney(manager);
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
            int delta = money - _lastMoney;
            _lastMoney = money;
            string text = delta > 0 ? "拾取银两 " + delta + "，本场已拾取 " + money : "本场已拾取银两 " + money;
            Log("Money changed delta=" + delta + " total=" + money);
            AccessibilityRuntime.AnnounceQueued("realtime-money:" + DateTime.UtcNow.Ticks + ":" + money, text);
        }

        /// <summary>
        /// Queues newly visible text of the battle dialog panels, throttled. Lines are deduplicated
        /// per panel instance, and one fixed line is suppressed.
        /// </summary>
        private void ProcessBattlePanels()
        {
            DateTime now = DateTime.UtcNow;
            long ticks = now.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(ticks, ref _lastPanelScanTicks, PanelScanIntervalMs))
            {
                return;
            }

            List<Component> panels = new List<Component>();
            for (int typeIndex = 0; typeIndex < _speechPanelTypes.Length; typeIndex++)
            {
                panels.AddRange(FindTypedComponents(_speechPanelTypes[typeIndex]));
            }

            for (int index = 0; index < panels.Count; index++)
            {
                Component component = panels[index];
                Type type = component != null ? component.GetType() : null;
                // The exact-name check drops subclasses that FindTypedComponents returned.
                if (type == null || !IsRealtimeBattleSpeechPanel(type.FullName) || !IsVisible(component.gameObject))
                {
                    continue;
                }
                string text = ReadComponentVisibleText(component.gameObject);
                if (text.Length == 0)
                {
                    continue;
                }
                // Both the full-width and the ASCII exclamation forms of this line are suppressed.
                if (ShouldSuppressRealtimeBattlePanelText(text))
                {
                    LogSuppressedPanelText(component, text);
                    continue;
                }
                string key = component.gameObject.GetInstanceID() + ":" + text;
                if (_recentPanelTexts.Contains(key))
                {
                    continue;
                }
                _recentPanelTexts.Add(key);
                // First-in, first-out cap of 48 entries. Once a key is removed, that line can be
                // spoken again.
                if (_recentPanelTexts.Count > 48)
                {
                    _recentPanelTexts.RemoveAt(0);
                }
                Log("Queue panel text panel=" + ObjectName(component) + " text=" + Preview(text));
                AccessibilityRuntime.AnnounceQueued("realtime-panel:" + key + ":" + DateTime.UtcNow.Ticks, text);
            }
        }

        private static bool ShouldSuppressRealtimeBattlePanelText(string text)
        {
            string normalized = AccessibleText.Clean(text);
            return normalized == "扁他！" || normalized == "扁他!";
        }

        /// <summary>
        /// Logs suppressed panel text at most once per 20,000,000 ticks, which is 2 seconds.
        /// </summary>
        private void LogSuppressedPanelText(Component component, string text)
        {
            long now = DateTime.UtcNow.Ticks;
            if (_lastSuppressedPanelTicks != 0 && now - _lastSuppressedPanelTicks < 20000000)
            {
                return;
            }
            _lastSuppressedPanelTicks = now;
            Log("Suppress panel text panel=" + ObjectName(component) + " text=" + Preview(text));
        }

        /// <summary>
        /// Announces the game-over panel once per panel instance: its visible text, or a fixed line
        /// when it has none, followed by the progress summary, which now includes the combined bar.
        /// </summary>
        private void ProcessGameOver(Component manager)
        {
            if (!IsGameOverPanelActive(manager))
            {
                return;
            }
            Component gameOver = GetFieldValue(manager, "_gameOver") as Component;
            if (gameOver == null || gameOver.gameObject == null)
            {
                return;
            }
            int gameOverId = gameOver.gameObject.GetInstanceID();
            if (gameOverId == _lastGameOverRootId)
            {
                return;
            }
            _lastGameOverRootId = gameOverId;
            string text = ReadComponentVisibleText(gameOver.gameObject);
            if (text.Length == 0)
            {
                object isGameOver = GetPropertyValue(manager, "IsGameOver");
                text = isGameOver is bool && (bool)isGameOver ? "战斗结束" : string.Empty;
            }
            if (text.Length > 0)
            {
                string progressText = ReadProgressSummary(manager);
                if (progressText.Length > 0)
                {
                    text = text + "，" + progressText;
                }
                Log("GameOver announce text=" + Preview(text));
                AccessibilityRuntime.AnnounceQueued("realtime-game-over:" + gameOverId + ":" + DateTime.UtcNow.Ticks, text);
            }
        }

        /// <summary>
        /// Speaks edge cues and infers obstacles from movement input, throttled. A boundary cue
        /// repeats when its text changes or after 2 seconds. "障碍" is spoken when no boundary
        /// applies, the input length is above 0.5 and the player moved less than 0.015 since the
        /// previous scan, at most once per 2 seconds.
        /// </summary>
        private void ProcessBoundaryAndObstacle(Component manager)
        {
            DateTime now = DateTime.UtcNow;
            long ticks = now.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(ticks, ref _lastBoundaryScanTicks, BoundaryScanIntervalMs))
            {
                return;
            }
            Component player = GetFieldValue(manager, "_player") as Component;
            if (player == null || player.gameObject == null)
            {
                return;
            }

            Vector3 position = player.transform.position;
            Vector3 moveInput = ReadPlayerMoveInput(manager);
            string boundaryText = ReadBoundaryText(position, moveInput);
            if (boundaryText.Length > 0)
            {
                if (boundaryText != _lastBoundaryText || ticks - _lastBoundaryTicks > 20000000)
                {
                    _lastBoundaryText = boundaryText;
                    _lastBoundaryTicks = ticks;
                    Log("Boundary announce position=" + FormatVector(position) + " input=" + FormatVector(moveInput) + " text=" + boundaryText);
                    AccessibilityRuntime.AnnounceQueued("realtime-boundary:" + DateTime.UtcNow.Ticks, boundaryText);
                }
            }

            if (boundaryText.Length == 0 && moveInput.magnitude > 0.5f && Vector3.Distance(position, _lastPlayerPosition) < 0.015f)
            {
                if (ticks - _lastObstacleTicks > 20000000)
                {
                    _lastObstacleText = "障碍";
                    _lastObstacleTicks = ticks;
                    Log("Obstacle inferred position=" + FormatVector(position) + " input=" + FormatVector(moveInput));
                    AccessibilityRuntime.AnnounceQueued("realtime-obstacle:" + DateTime.UtcNow.Ticks, "障碍");
                }
            }
            else
            {
                _lastObstacleText = string.Empty;
            }
            // Updated on every scan, so the next comparison measures one scan interval of
            // movement.
            _lastPlayerPosition = position;
        }

        /// <summary>
        /// Reports the edge the player is pushing against: within 0.35 of it, with input above 0.2
        /// toward it. Example: EdgeX 10, x = -9.7 and input.x = -1 give the left edge, since -9.7
        /// &lt;= -9.65. X is checked before Z, so in a corner the side edge is reported.
        /// </summary>
        private string ReadBoundaryText(Vector3 position, Vector3 input)
        {
            object edge = FindGameEdge();
            if (edge == null)
            {
                return string.Empty;
            }
            float edgeX = ReadFloatProperty(edge, "EdgeX");
            float topZ = ReadFloatProperty(edge, "TopEdgeZ");
            float bottomZ = ReadFloatProperty(edge, "BottomEdgeZ");
            // A missing edge value reads as 0, which skips the side checks. Likewise, equal top
            // and bottom values skip the depth checks.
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
        /// Speaks the player's health, mana and state effects, plus the dodge and reflect rates
        /// when present.
        /// </summary>
        private void AnnouncePlayer(Component manager)
        {
            Component player = GetFieldValue(manager, "_player") as Component;
            if (player == null)
            {
                Log("AnnouncePlayer failed; _player missing.");
                return;
            }
            string text = RealtimeBattleText.PlayerInfo(FormatHealth(player), FormatPlayerMana(player), ReadStateEffects(player));
            string rates = ReadCharacterRates(player);
            if (rates.Length > 0)
            {
                text += "，" + rates;
            }
            Log("AnnouncePlayer text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("realtime-player:" + DateTime.UtcNow.Ticks, text);
        }

        private void EnsurePlayerActionsEnabled(Component manager)
        {
            if (IsBattleInteractionLocked(manager) || Equals(GetPropertyValue(manager, "IsPause"), true))
            {
                return;
            }
            object isGameOver = GetPropertyValue(manager, "IsGameOver");
            if (isGameOver is bool && (bool)isGameOver)
            {
                return;
            }
            Component readyPanel = GetFieldValue(manager, "_readyPanel") as Component;
            if (readyPanel != null && IsReadyPanelActive(manager, readyPanel))
            {
                return;
            }
            object controller = GetFieldValue(manager, "_playerController");
            if (controller == null)
            {
                LogThrottled("Player action restore skipped; _playerController missing.");
                return;
            }
            bool hasDisabledAction = IsInputActionDisabled(controller, "_moveAction")
                || IsInputActionDisabled(controller, "_dodgeAction")
                || IsInputActionDisabled(controller, "_attack1Action")
                || IsInputActionDisabled(controller, "_attack2Action")
                || IsInputActionDisabled(controller, "_talkAction");
            if (!hasDisabledAction)
            {
                return;
            }
            string before = ReadPlayerActionState(controller);
            InvokeMethod(controller, "EnableActions");
            string after = ReadPlayerActionState(controller);
            Log("Player actions restored before=" + before + " after=" + after);
        }

        private void SynchronizeRawMoveInput(Component manager)
        {
            object controller = GetFieldValue(manager, "_playerController");
            if (controller == null)
            {
                return;
            }
            Vector2 actionMove = ReadMoveActionValue(controller);
            Vector2 rawMove = ReadRawMoveInput(controller);
            bool actionMoving = actionMove.sqrMagnitude > 0.0001f;
            bool rawMoving = rawMove.sqrMagnitude > 0.0001f;
            if (RealtimeBattleText.ShouldClearRawMoveFallback(_rawMoveFallbackActive, actionMoving, rawMoving))
            {
                SetFieldValue(controller, "_moveDelta", Vector3.zero);
                _rawMoveFallbackActive = false;
                Log("Raw move fallback cleared actionMove=" + FormatVector2(actionMove) + " rawMove=" + FormatVector2(rawMove) + " result=" + FormatVector(ReadPlayerMoveInput(manager)));
                return;
            }
            Vector2 move = actionMove.sqrMagnitude > 0.0001f ? actionMove : rawMove;
            if (move.sqrMagnitude <= 0.0001f)
            {
                return;
            }
            Vector3 current = ReadPlayerMoveInput(manager);
            if (current.sqrMagnitude > 0.0001f && !_rawMoveFallbackActive)
            {
                return;
            }
            SetFieldValue(controller, "_moveDelta", new Vector3(move.x, move.y, 0f));
            _rawMoveFallbackActive = true;
            Log("Raw move fallback actionMove=" + FormatVector2(actionMove) + " rawMove=" + FormatVector2(rawMove) + " result=" + FormatVector(ReadPlayerMoveInput(manager)));
        }

        /// <summary>
        /// Reads the move action's current value. A missing or disabled action, or a read that
        /// throws, gives zero.
        /// </summary>
        private static Vector2 ReadMoveActionValue(object controller)
        {
            InputAction action = GetFieldValue(controller, "_moveAction") as InputAction;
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
        /// Reads the arrow and WASD keys from both input paths, counting a key only when the move
        /// action binds it. The combined vector is normalized when it is longer than 1, so (1, 1)
        /// becomes about (0.71, 0.71).
        /// </summary>
        private static Vector2 ReadRawMoveInput(object controller)
        {
            Keyboard keyboard = Keyboard.current;
            InputAction moveAction = GetFieldValue(controller, "_moveAction") as InputAction;
            bool left = IsMoveKeyBound(moveAction, "leftArrow") && (Input.GetKey(KeyCode.LeftArrow) || (keyboard != null && keyboard.leftArrowKey.isPressed));
            bool right = IsMoveKeyBound(moveAction, "rightArrow") && (Input.GetKey(KeyCode.RightArrow) || (keyboard != null && keyboard.rightArrowKey.isPressed));
            bool down = IsMoveKeyBound(moveAction, "downArrow") && (Input.GetKey(KeyCode.DownArrow) || (keyboard != null && keyboard.downArrowKey.isPressed));
            bool up = IsMoveKeyBound(moveAction, "upArrow") && (Input.GetKey(KeyCode.UpArrow) || (keyboard != null && keyboard.upArrowKey.isPressed));
            bool aLeft = IsMoveKeyBound(moveAction, "a") && (Input.GetKey(KeyCode.A) || (keyboard != null && keyboard.aKey.isPressed));
            bool aRight = IsMoveKeyBound(moveAction, "d") && (Input.GetKey(KeyCode.D) || (keyboard != null && keyboard.dKey.isPressed));
            bool aDown = IsMoveKeyBound(moveAction, "s") && (Input.GetKey(KeyCode.S) || (keyboard != null && keyboard.sKey.isPressed));
            bool aUp = IsMoveKeyBound(moveAction, "w") && (Input.GetKey(KeyCode.W) || (keyboard != null && keyboard.wKey.isPressed));
            float horizontal = RealtimeBattleText.MoveAxis(left, right, aLeft, aRight);
            float vertical = RealtimeBattleText.MoveAxis(down, up, aDown, aUp);
            Vector2 move = new Vector2(horizontal, vertical);
            return move.sqrMagnitude <= 1f ? move : move.normalized;
        }

        /// <summary>
        /// True when any binding's effective path, or its raw path when that is empty, ends with
        /// "/" plus the key name. With no action at all, only the arrow keys count as bound.
        /// </summary>
        private static bool IsMoveKeyBound(InputAction action, string keyName)
        {
            if (action == null)
            {
                return keyName == "leftArrow" || keyName == "rightArrow" || keyName == "downArrow" || keyName == "upArrow";
            }
            string suffix = "/" + keyName;
            for (int index = 0; index < action.bindings.Count; index++)
            {
                InputBinding binding = action.bindings[index];
                string path = binding.effectivePath;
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
        /// Logs the player's action bindings and the skill buttons once per manager instance.
        /// </summary>
        private void LogInputBindingsOnce(Component manager)
        {
            int rootId = manager != null && manager.gameObject != null ? manager.gameObject.GetInstanceID() : 0;
            if (rootId == 0 || _lastBindingSnapshotRootId == rootId)
            {
                return;
            }
            _lastBindingSnapshotRootId = rootId;
            Log("Input bindings player=" + DescribePlayerActionBindings(manager) + " skills=" + DescribeSkillButtons());
        }

        /// <summary>
        /// When a battle key goes down, logs a full key and state snapshot, at most once per
        /// 1,000,000 ticks (0.1 s).
        /// </summary>
        private void LogRawBattleKeysIfPressed(Component manager)
        {
            if (!AnyRawBattleKeyDown())
            {
                return;
            }
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastKeyDiagnosticTicks < 1000000)
            {
                return;
            }
            _lastKeyDiagnosticTicks = now;
            object controller = GetFieldValue(manager, "_playerController");
            Log("Key snapshot keys=" + ReadRawKeyState()
                + " actions=" + ReadPlayerActionState(controller)
                + " actionMove=" + FormatVector2(ReadMoveActionValue(controller))
                + " rawMove=" + FormatVector2(ReadRawMoveInput(controller))
                + " move=" + FormatVector(ReadPlayerMoveInput(manager))
                + " playerState=" + ReadPlayerBattleState(manager)
                + " positionState=" + ReadPlayerPositionState(manager)
                + " skills=" + DescribeSkillButtons());
        }

        /// <summary>
        /// True when a movement key, Z, X, or one of Q/W/E/R went down this frame in either the
        /// legacy Input or the Input System.
        /// </summary>
        private static bool AnyRawBattleKeyDown()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.W)
                || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.UpArrow)
                || Input.GetKeyDown(KeyCode.Z) || Input.GetKeyDown(KeyCode.X) || Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.R)
                || (keyboard != null && (keyboard.aKey.wasPressedThisFrame || keyboard.dKey.wasPressedThisFrame || keyboard.sKey.wasPressedThisFrame || keyboard.wKey.wasPressedThisFrame
                    || keyboard.leftArrowKey.wasPressedThisFrame || keyboard.rightArrowKey.wasPressedThisFrame || keyboard.downArrowKey.wasPressedThisFrame || keyboard.upArrowKey.wasPressedThisFrame
                    || keyboard.zKey.wasPressedThisFrame || keyboard.xKey.wasPressedThisFrame || keyboard.qKey.wasPressedThisFrame || keyboard.eKey.wasPressedThisFrame || keyboard.rKey.wasPressedThisFrame));
        }

        private static string ReadRawKeyState()
        {
            Keyboard keyboard = Keyboard.current;
            List<string> parts = new List<string>();
            AddKeyState(parts, "A", Input.GetKey(KeyCode.A), keyboard != null && keyboard.aKey.isPressed);
            AddKeyState(parts, "D", Input.GetKey(KeyCode.D), keyboard != null && keyboard.dKey.isPressed);
            AddKeyState(parts, "S", Input.GetKey(KeyCode.S), keyboard != null && keyboard.sKey.isPressed);
            AddKeyState(parts, "W", Input.GetKey(KeyCode.W), keyboard != null && keyboard.wKey.isPressed);
            AddKeyState(parts, "Left", Input.GetKey(KeyCode.LeftArrow), keyboard != null && keyboard.leftArrowKey.isPressed);
            AddKeyState(parts, "Right", Input.GetKey(KeyCode.RightArrow), keyboard != null && keyboard.rightArrowKey.isPressed);
            AddKeyState(parts, "Down", Input.GetKey(KeyCode.DownArrow), keyboard != null && keyboard.downArrowKey.isPressed);
            AddKeyState(parts, "Up", Input.GetKey(KeyCode.UpArrow), keyboard != null && keyboard.upArrowKey.isPressed);
            AddKeyState(parts, "Z", Input.GetKey(KeyCode.Z), keyboard != null && keyboard.zKey.isPressed);
            AddKeyState(parts, "X", Input.GetKey(KeyCode.X), keyboard != null && keyboard.xKey.isPressed);
            AddKeyState(parts, "Q", Input.GetKey(KeyCode.Q), keyboard != null && keyboard.qKey.isPressed);
            AddKeyState(parts, "E", Input.GetKey(KeyCode.E), keyboard != null && keyboard.eKey.isPressed);
            AddKeyState(parts, "R", Input.GetKey(KeyCode.R), keyboard != null && keyboard.rKey.isPressed);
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

        private static bool IsInputActionDisabled(object owner, string fieldName)
        {
            object action = GetFieldValue(owner, fieldName);
            object enabled = GetPropertyValue(action, "enabled");
            return enabled is bool && !(bool)enabled;
        }

        private static string ReadPlayerActionState(Component manager)
        {
            return ReadPlayerActionState(GetFieldValue(manager, "_playerController"));
        }

        /// <summary>
        /// Reports each player action as on, off, or null when its field is missing.
        /// </summary>
        private static string ReadPlayerActionState(object controller)
        {
            if (controller == null)
            {
                return "controller=<null>";
            }
            List<string> parts = new List<string>();
            AddActionState(parts, controller, "_moveAction", "move");
            AddActionState(parts, controller, "_dodgeAction", "dodge");
            AddActionState(parts, controller, "_attack1Action", "attack1");
            AddActionState(parts, controller, "_attack2Action", "attack2");
            AddActionState(parts, controller, "_talkAction", "talk");
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// A missing enabled property also prints "off"; only a missing action field prints "null".
        /// </summary>
        private static void AddActionState(List<string> parts, object owner, string fieldName, string label)
        {
            object action = GetFieldValue(owner, fieldName);
            object enabled = GetPropertyValue(action, "enabled");
            string text = enabled is bool && (bool)enabled ? "on" : "off";
            if (action == null)
            {
                text = "null";
            }
            parts.Add(label + "=" + text);
        }

        /// <summary>
        /// Describes the bindings of the five player actions, joined with ";".
        /// </summary>
        private static string DescribePlayerActionBindings(Component manager)
        {
            object controller = GetFieldValue(manager, "_playerController");
            if (controller == null)
            {
                return "controller=<null>";
            }
            List<string> parts = new List<string>();
            AddActionBinding(parts, controller, "_moveAction", "move");
            AddActionBinding(parts, controller, "_dodgeAction", "dodge");
            AddActionBinding(parts, controller, "_attack1Action", "attack1");
            AddActionBinding(parts, controller, "_attack2Action", "attack2");
            AddActionBinding(parts, controller, "_talkAction", "talk");
            return string.Join(";", parts.ToArray());
        }

        private static void AddActionBinding(List<string> parts, object owner, string fieldName, string label)
        {
            object action = GetFieldValue(owner, fieldName);
            parts.Add(label + "{" + DescribeInputAction(action as InputAction) + "}");
        }

        /// <summary>
        /// Scans every Component in the scene, which is why it is used only in diagnostics. It
        /// stops after 6 skill buttons.
        /// </summary>
        private static string DescribeSkillButtons()
        {
            List<string> parts = new List<string>();
            Component[] objects = UnityEngine.Object.FindObjectsOfType<Component>();
            for (int index = 0; index < objects.Length; index++)
            {
                Component component = objects[index];
                Type type = component != null ? component.GetType() : null;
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
        /// Diagnostics for one skill button. The remaining cooldown is read from
        /// _currentCooldownTime, falling back to _currentCoolDown when that field is missing.
        /// </summary>
        private static string DescribeSkillButton(Component button)
        {
            string keyText = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(button, "_keyText")));
            string path = CleanDiagnosticValue(GetFieldValue(button, "_inputActionPath"));
            object data = GetFieldValue(button, "_data");
            string dataKey = ReadPropertyString(data, "Key");
            string skillName = ResolveBattleSkillName(data);
            object active = GetFieldValue(button, "_active");
            object cooldown = GetFieldValue(button, "_isCoolDown");
            float cooldownTime = ReadFloatField(button, "_cooldownTime");
            float currentCooldown;
            string currentField = "_currentCooldownTime";
            if (!TryReadFloatField(button, "_currentCooldownTime", out currentCooldown))
            {
                currentField = "_currentCoolDown";
                TryReadFloatField(button, "_currentCoolDown", out currentCooldown);
            }
            InputAction action = GetFieldValue(button, "_inputAction") as InputAction;
            bool activeForRead = !(active is bool) || (bool)active;
            bool isCoolDown = cooldown is bool && (bool)cooldown;
            return ObjectName(button) + "(key=" + keyText + ",path=" + path + ",data=" + dataKey + ",name=" + skillName + ",active=" + CleanDiagnosticValue(active) + ",cooldown=" + CleanDiagnosticValue(cooldown) + ",currentField=" + currentField + ",currentRemaining=" + currentCooldown.ToString("0.00", CultureInfo.InvariantCulture) + ",cooldownText=" + RealtimeBattleText.SkillCooldown(activeForRead, isCoolDown, cooldownTime, currentCooldown) + ",action=" + DescribeInputAction(action) + ")";
        }

        /// <summary>
        /// Describes an action's name, enabled state, phase and every binding. ToDisplayString is
        /// wrapped in a try so a failure there only leaves the display text empty.
        /// </summary>
        private static string DescribeInputAction(InputAction action)
        {
            if (action == null)
            {
                return "<null>";
            }
            List<string> parts = new List<string>();
            parts.Add("name=" + CleanDiagnosticValue(action.name));
            parts.Add("enabled=" + action.enabled);
            parts.Add("phase=" + action.phase);
            List<string> bindings = new List<string>();
            for (int bindingIndex = 0, count = action.bindings.Count; bindingIndex < count; bindingIndex++)
            {
                InputBinding binding = action.bindings[bindingIndex];
                string display = string.Empty;
                try
                {
                    display = binding.ToDisplayString(InputBinding.DisplayStringOptions.DontOmitDevice);
                }
                catch
                {
                }
                string path = binding.effectivePath;
                if (string.IsNullOrEmpty(path))
                {
                    path = binding.path;
                }
                string text = bindingIndex.ToString(CultureInfo.InvariantCulture) + ":display=" + RealtimeBattleText.CleanKeyLabel(display) + ",path=" + CleanDiagnosticValue(path) + ",groups=" + CleanDiagnosticValue(binding.groups);
                if (!string.IsNullOrEmpty(binding.overridePath))
                {
                    text += ",override=" + CleanDiagnosticValue(binding.overridePath);
                }
                if (binding.isComposite)
                {
                    text += ",composite";
                }
                if (binding.isPartOfComposite)
                {
                    text += ",part";
                }
                bindings.Add(text);
            }
            parts.Add("bindings=[" + string.Join("/", bindings.ToArray()) + "]");
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// Diagnostic dump of manager, controller and character flags. Entries whose value is null
        /// or Missing.Value are left out by AddDiagnosticValue.
        /// </summary>
        private static string ReadPlayerBattleState(Component manager)
        {
            List<string> parts = new List<string>();
            AddDiagnosticValue(parts, "ready", GetPropertyValue(manager, "IsReady"));
            AddDiagnosticValue(parts, "pause", GetPropertyValue(manager, "IsPause"));
            AddDiagnosticValue(parts, "gameOver", GetPropertyValue(manager, "IsGameOver"));
            AddDiagnosticValue(parts, "hotkey", GetPropertyValue(manager, "EnableHotKey"));
            object playerController = GetFieldValue(manager, "_playerController");
            object playerCharacter = GetFieldValue(playerController, "_player");
            object gameplayState = GetPropertyValue(playerCharacter, "Character");
            if (gameplayState == null)
            {
                gameplayState = GetFieldValue(manager, "_player");
            }
            AddDiagnosticValue(parts, "loseControl", GetPropertyValue(gameplayState, "LoseControl"));
            AddDiagnosticValue(parts, "actionProcessing", GetPropertyValue(playerCharacter, "ActionProcessing"));
            AddDiagnosticValue(parts, "isDash", GetPropertyValue(playerCharacter, "IsDash"));
            AddDiagnosticValue(parts, "isDead", GetPropertyValue(gameplayState, "IsDead"));
            AddDiagnosticRatio(parts, "hp", GetPropertyValue(playerCharacter, "Health"));
            AddDiagnosticRatio(parts, "mana", GetPropertyValue(playerCharacter, "Mana"));
            object movementState = GetPropertyValue(gameplayState, "Movement");
            AddDiagnosticValue(parts, "speed", GetPropertyValue(movementState, "CurrentSpeed"));
            AddDiagnosticValue(parts, "canDodge", InvokeMethod(playerCharacter, "CanDodge"));
            AddDiagnosticValue(parts, "canAttack1", InvokeMethod(playerCharacter, "CanAttack1"));
            AddDiagnosticValue(parts, "canAttack2", InvokeMethod(playerCharacter, "CanAttack2"));
            AddDiagnosticValue(parts, "canAttack3", InvokeMethod(playerCharacter, "CanAttack3"));
            AddDiagnosticValue(parts, "canTalk", InvokeMethod(playerCharacter, "CanTalk"));
            AddDiagnosticValue(parts, "pressedDodge", InvokeMethod(playerController, "DodgePressed"));
            AddDiagnosticValue(parts, "pressAttack1", InvokeMethod(playerController, "Attack1Pressed"));
            AddDiagnosticValue(parts, "pressAttack2", InvokeMethod(playerController, "Attack2Pressed"));
            AddDiagnosticValue(parts, "pressAttack3", InvokeMethod(playerController, "Attack3Pressed"));
            AddDiagnosticValue(parts, "pressTalk", InvokeMethod(playerController, "TalkPressed"));
            AddDiagnosticValue(parts, "holdAttack2", GetFieldValue(playerController, "_holdAttack2"));
            AddDiagnosticValue(parts, "isCharge", GetFieldValue(playerController, "_isCharge"));
            return parts.Count > 0 ? string.Join(",", parts.ToArray()) : "<empty>";
        }

        /// <summary>
        /// Compares the simple class name of the player's current state, ordinally.
        /// </summary>
        private bool IsPlayerInEntryReadyState(Component manager)
        {
            return string.Equals(GetPlayerStateName(manager), "ReadyState", StringComparison.Ordinal);
        }

        /// <summary>
        /// Logs the entry-ready diagnostic once, until Tick clears the flag after leaving that
        /// state.
        /// </summary>
        private void LogReadyTransitionThrottled(Component manager)
        {
            if (_entryReadyReported)
            {
                return;
            }
            _entryReadyReported = true;
            Log("Entry ReadyState; scanners/hotkeys suspended. " + ReadReadyTransitionState(manager));
        }

        private static string ReadReadyTransitionState(Component manager)
        {
            List<string> parts = new List<string>();
            Component player = GetFieldValue(manager, "_player") as Component;
            object state = GetPlayerState(manager);
            AddDiagnosticValue(parts, "state", state != null ? state.GetType().Name : null);
            AddDiagnosticValue(parts, "stateCanTransition", GetPropertyValue(state, "CanTransition"));
            AddDiagnosticValue(parts, "ready", GetPropertyValue(manager, "IsReady"));
            AddDiagnosticValue(parts, "pause", GetPropertyValue(manager, "IsPause"));
            AddDiagnosticValue(parts, "deltaTime", Time.deltaTime);
            AddDiagnosticValue(parts, "timeScale", Time.timeScale);
            if (player != null)
            {
                Vector3 playerPosition = player.transform.position;
                parts.Add("player=" + FormatVector(playerPosition));
                Transform readyPoint = GetPropertyValue(player, "ReadyPoint") as Transform;
                if (readyPoint == null)
                {
                    readyPoint = GetFieldValue(player, "_readyPoint") as Transform;
                }
                if (readyPoint != null)
                {
                    parts.Add("readyPoint=" + FormatVector(readyPoint.position));
                    // Horizontal distance only: y is set to zero on both points before measuring.
                    float distance = Vector3.Distance(new Vector3(playerPosition.x, 0, playerPosition.z), new Vector3(readyPoint.position.x, 0, readyPoint.position.z));
                    AddDiagnosticValue(parts, "readyDistance", distance);
                }
                object reachDistance = GetFieldValue(player, "ReachDistance");
                AddDiagnosticValue(parts, "reachDistance", reachDistance);
                object movementState = GetPropertyValue(player, "Movement");
                AddDiagnosticValue(parts, "speed", GetPropertyValue(movementState, "CurrentSpeed"));
            }
            return parts.Count > 0 ? string.Join(",", parts.ToArray()) : "<empty>";
        }

        private static string ReadPlayerPositionState(Component manager)
        {
            List<string> parts = new List<string>();
            Component character = GetFieldValue(manager, "_player") as Component;
            if (character != null)
            {
                parts.Add("character=" + FormatVector(character.transform.position));
                parts.Add("local=" + FormatVector(character.transform.localPosition));
                object animation = GetPropertyValue(character, "Animation");
                Transform animationRoot = GetFieldValue(animation, "_root") as Transform;
                if (animationRoot != null)
                {
                    parts.Add("animRootLocal=" + FormatVector(animationRoot.localPosition));
                    parts.Add("animRootScale=" + FormatVector(animationRoot.localScale));
                }
                Component fsmHolder = character.GetComponent("Mortal.Battle.PlayerStateMachine");
                object stateMachine = GetFieldValue(fsmHolder, "_stateMachine");
                object state = GetPropertyValue(stateMachine, "CurrentState");
                if (state != null)
                {
                    parts.Add("state=" + state.GetType().Name);
                }
            }
            Component camera = GetFieldValue(manager, "_camera") as Component;
            if (camera != null)
            {
                Behaviour behaviour = camera as Behaviour;
                parts.Add("camera=" + FormatVector(camera.transform.position));
                parts.Add("cameraEnabled=" + camera.gameObject.activeInHierarchy + "/" + (behaviour != null && behaviour.enabled));
            }
            Component playerCamera = GetFieldValue(manager, "_playerCamera") as Component;
            if (playerCamera != null)
            {
                Behaviour behaviour = playerCamera as Behaviour;
                parts.Add("playerCamera=" + FormatVector(playerCamera.transform.position));
                parts.Add("playerCameraEnabled=" + playerCamera.gameObject.activeInHierarchy + "/" + (behaviour != null && behaviour.enabled));
            }
            Camera mainCamera = Camera.main;
            if (mainCamera != null)
            {
                parts.Add("mainCamera=" + FormatVector(mainCamera.transform.position));
            }
            return parts.Count > 0 ? string.Join(",", parts.ToArray()) : "<empty>";
        }

        /// <summary>
        /// Reads the current state through the player's "Mortal.Battle.PlayerStateMachine"
        /// component. A null at any step gives null.
        /// </summary>
        private static object GetPlayerState(Component manager)
        {
            Component player = GetFieldValue(manager, "_player") as Component;
            if (player == null)
            {
                return null;
            }
            Component fsmHolder = player.GetComponent("Mortal.Battle.PlayerStateMachine");
            object stateMachine = GetFieldValue(fsmHolder, "_stateMachine");
            return GetPropertyValue(stateMachine, "CurrentState");
        }

        private static string GetPlayerStateName(Component manager)
        {
            object state = GetPlayerState(manager);
            return state != null ? state.GetType().Name : string.Empty;
        }

        /// <summary>
        /// Tries the health properties first, then the mana properties, and adds nothing when
        /// neither pair can be read.
        /// </summary>
        private static void AddDiagnosticRatio(List<string> parts, string label, object instance)
        {
            object current = GetPropertyValue(instance, "CurrentHealth");
            object max = GetPropertyValue(instance, "MaxHealth");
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
        /// Floats and doubles print with two decimals in invariant culture, so 3.14159 prints
        /// "3.14". Null and Missing.Value print "&lt;null&gt;".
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
        /// Speaks x and z, the ground-plane coordinates; height is left out.
        /// </summary>
        private void AnnouncePosition(Component manager)
        {
            Vector3 position = GetPlayerPosition(manager);
            string text = RealtimeBattleText.Position(position.x, position.z);
            Log("AnnouncePosition position=" + FormatVector(position) + " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly("realtime-position:" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Combines spawner-based remaining counts, active counts from the catalog, visible drops
        /// and the progress summary. Each side falls back to its own active count when its spawner
        /// count can't be read.
        /// </summary>
        private void AnnounceBattleSummary(Component manager)
        {
            BattleCounts active = CountActiveTargets(manager);
            bool usedSpawnerCounts;
            BattleCounts remaining = ReadRemainingCounts(manager, active, out usedSpawnerCounts);
            int items = CountDropItems();
            string text = RealtimeBattleText.DetailedSummary(remaining.Friends, remaining.Enemies, remaining.Neutrals, items, active.Friends, active.Enemies, active.Neutrals);
            string progressText = ReadProgressSummary(manager);
            if (progressText.Length > 0)
            {
                text += "，" + progressText;
            }
            Log("AnnounceSummary dataSource=" + (usedSpawnerCounts ? "spawner.CurrentCount" : "activeEntitiesFallback") + " remaining=" + remaining.ToDiagnosticString() + " active=" + active.ToDiagnosticString() + " items=" + items + " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly("realtime-summary:" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// The _topTime text is spoken as the remaining time when present; money is always spoken,
        /// even as 0.
        /// </summary>
        private void AnnounceTimeAndMoney(Component manager)
        {
            string time = ReadVisibleTextField(GetFieldValue(manager, "_topTime"), "_text");
            string money = ReadMoney(manager).ToString();
            List<string> parts = new List<string>();
            if (time.Length > 0)
            {
                parts.Add("剩余时间 " + time);
            }
            parts.Add("本场已拾取银两 " + money);
            string progressText = ReadProgressSummary(manager);
            if (progressText.Length > 0)
            {
                parts.Add(progressText);
            }
            string text = string.Join("，", parts.ToArray());
            Log("AnnounceTimeAndMoney text=" + text);
            AccessibilityRuntime.AnnounceReadOnly("realtime-time-money:" + DateTime.UtcNow.Ticks, text);
        }

        private void ToggleDamageAnnouncements()
        {
            bool enabled = AccessibilityRuntime.ToggleRealtimeDamageAnnouncement();
            string text = RealtimeBattleText.DamageToggle(enabled);
            Log("ToggleDamageAnnouncements enabled=" + enabled + " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly("realtime-damage-toggle:" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Surrenders through the pause panel's give-up button when it exists, otherwise by calling
        /// ShowGameOver with EnemyWin. A refused surrender is logged together with the flags that
        /// decided it.
        /// </summary>
        private void SurrenderBattle(Component manager)
        {
            if (!CanSurrenderBattle(manager))
            {
                Log("Backspace surrender ignored root=" + ObjectName(manager)
                    + " isReady=" + GetPropertyValue(manager, "IsReady")
                    + " isGameOver=" + GetPropertyValue(manager, "IsGameOver")
                    + " enableHotKey=" + GetPropertyValue(manager, "EnableHotKey")
                    + " disablePause=" + IsPauseDisabled(manager));
                AccessibilityRuntime.AnnounceReadOnly("realtime-surrender-disabled:" + DateTime.UtcNow.Ticks, "当前不能投降");
                return;
            }

            Component pausePanel = GetFieldValue(manager, "_pausePanel") as Component;
            Button button = GetFieldValue(pausePanel, "_giveupButton") as Button;
            if (button != null)
            {
                Log("Backspace surrender invoking pause giveup button root=" + ObjectName(manager) + " pausePanel=" + ObjectName(pausePanel) + " button=" + ObjectName(button) + " isPause=" + GetPropertyValue(manager, "IsPause"));
                button.onClick.Invoke();
                AccessibilityRuntime.AnnounceReadOnly("realtime-surrender:" + DateTime.UtcNow.Ticks, RealtimeBattleText.Surrender());
                return;
            }

            Type gameOverType = FindType("Mortal.Battle.GameOverType");
            object source = gameOverType != null ? Enum.Parse(gameOverType, "EnemyWin") : null;
            // InvokeMethod returns Missing.Value when the method is missing or throws; that value
            // is treated as failure below.
            object result = source != null ? InvokeMethod(manager, "ShowGameOver", source, true) : Missing.Value;
            Log("Backspace surrender fallback root=" + ObjectName(manager) + " pausePanel=" + ObjectName(pausePanel) + " button=<null> enum=" + ObjectName(source) + " result=" + ObjectName(result));
            if (result != Missing.Value)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-surrender:" + DateTime.UtcNow.Ticks, RealtimeBattleText.Surrender());
            }
            else
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-surrender-failed:" + DateTime.UtcNow.Ticks, "投降失败");
            }
        }

        /// <summary>
        /// Refuses during a lock, after game over, before ready, with hotkeys off, or when the
        /// level disables pause. Flags that can't be read do not block the surrender.
        /// </summary>
        private bool CanSurrenderBattle(Component manager)
        {
            if (manager == null || IsBattleInteractionLocked(manager))
            {
                return false;
            }
            object isGameOver = GetPropertyValue(manager, "IsGameOver");
            if (isGameOver is bool && (bool)isGameOver)
            {
                return false;
            }
            object isReady = GetPropertyValue(manager, "IsReady");
            if (isReady is bool && !(bool)isReady)
            {
                return false;
            }
            object enableHotKey = GetPropertyValue(manager, "EnableHotKey");
            if (enableHotKey is bool && !(bool)enableHotKey)
            {
                return false;
            }
            return !IsPauseDisabled(manager);
        }

        private static bool IsPauseDisabled(Component manager)
        {
            object levelData = GetFieldValue(manager, "_levelData");
            object disablePause = GetPropertyValue(levelData, "DisablePause");
            return disablePause is bool && (bool)disablePause;
        }

        /// <summary>
        /// Reads a skill slot by its key label. Without a matching button, only the key is spoken.
        /// </summary>
        private void AnnounceSkillSlot(string key)
        {
            Component button = FindSkillButtonByKey(key);
            string text = button != null ? BuildSkillButtonText(button, key) : RealtimeBattleText.Skill(key, string.Empty, string.Empty, string.Empty);
            Log("AnnounceSkill key=" + key + " button=" + ObjectName(button) + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("realtime-skill:" + key + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Moves the target cursor by delta through the filtered list, skipping entries that are
        /// unavailable or whose live side no longer matches. When nothing is selected, the catalog
        /// is first pruned and re-sorted by current distance, so browsing starts from the nearest
        /// target.
        /// </summary>
        private void MoveTarget(Component manager, int delta)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            RefreshTargetCache(manager);
            // Re-sorting only when nothing is selected keeps the order steady while the player
            // steps through targets.
            if (_selectedTargetId == 0)
            {
                Vector3 playerPosition = GetPlayerPosition(manager);
                for (int index = _targetCatalog.Count - 1; index >= 0; index--)
                {
                    if (!IsTargetAvailable(_targetCatalog[index]))
                    {
                        _targetsById.Remove(_targetCatalog[index].Id);
                        _targetCatalog.RemoveAt(index);
                    }
                    else
                    {
                        UpdateTargetPosition(_targetCatalog[index], playerPosition);
                    }
                }
                _targetCatalog.Sort(CompareTargets);
                _targetFilterDirty = true;
            }
            List<TargetInfo> targets = CollectTargets(manager, _targetType);
            // Starts from the current index, which is -1 when there is none. At most Count steps
            // are tried, so a list with no available entry ends with no target.
            int candidate = _targetIndex;
            _targetIndex = -1;
            for (int offset = 0; offset < targets.Count; offset++)
            {
                candidate = RealtimeBattleTargetCursor.MoveIndex(candidate, delta, targets.Count);
                if (IsTargetAvailable(targets[candidate]) && MatchesTypeFilter(_targetType, ReadTargetType(targets[candidate])))
                {
                    _targetIndex = candidate;
                    break;
                }
            }
            if (_targetIndex < 0)
            {
                string emptyText = "目标类型 " + _targetType + " 没有目标";
                Log("MoveTarget empty type=" + _targetType + " delta=" + delta);
                AccessibilityRuntime.AnnounceReadOnly("realtime-target-empty:" + DateTime.UtcNow.Ticks, emptyText);
                return;
            }
            TargetInfo target = targets[_targetIndex];
            // The selection is stored by instance ID, so later re-filtering can find the same
            // object again.
            _selectedTargetId = target.GameObject.GetInstanceID();
            UpdateTargetPosition(target, GetPlayerPosition(manager));
            PlayHoverSound(target.GameObject);
            string text = BuildTargetAnnouncement(target);
            Log("MoveTarget type=" + _targetType + " index=" + _targetIndex + "/" + targets.Count + " target=" + ObjectName(target.GameObject) + " browseMs=" + sw.ElapsedMilliseconds + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("realtime-target:" + target.GameObject.GetInstanceID() + ":" + DateTime.UtcNow.Ticks, text);
        }

        private void AnnounceCurrentTarget(Component manager)
        {
            TargetInfo target = GetCurrentTarget(manager);
            if (target == null)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-target-none:" + DateTime.UtcNow.Ticks, "没有当前目标");
                Log("AnnounceCurrentTarget failed; no current target.");
                return;
            }
            string text = BuildTargetAnnouncement(target);
            Log("AnnounceCurrentTarget target=" + ObjectName(target.GameObject) + " text=" + Preview(text) + " locked=false playerAttacksUseFacingDirection");
            AccessibilityRuntime.AnnounceReadOnly("realtime-target-repeat:" + target.GameObject.GetInstanceID() + ":" + DateTime.UtcNow.Ticks, text);
        }

        private void AnnounceCurrentTargetDetails(Component manager)
        {
            TargetInfo target = GetCurrentTarget(manager);
            if (target == null)
            {
                AccessibilityRuntime.AnnounceReadOnly("realtime-target-details-none:" + DateTime.UtcNow.Ticks, "没有当前目标");
                return;
            }
            if (!target.IsCharacter)
            {
                Log("Target details skipped for non-character target=" + ObjectName(target.GameObject));
                return;
            }
            string text = RealtimeBattleText.TargetDetails(target.Name, FormatHealth(target.Character), FormatPlayerMana(target.Character), ReadStateEffects(target.Character));
            string rates = ReadCharacterRates(target.Character);
            if (rates.Length > 0)
            {
                text += "，" + rates;
            }
            Log("AnnounceTargetDetails target=" + ObjectName(target.GameObject) + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("realtime-target-details:" + target.GameObject.GetInstanceID() + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Returns the selected target only while its index is in range, it is available and its
        /// live side still matches the filter. Its offsets are refreshed before it is returned.
        /// </summary>
        private TargetInfo GetCurrentTarget(Component manager)
        {
            List<TargetInfo> targets = CollectTargets(manager, _targetType);
            if (_targetIndex < 0 || _targetIndex >= targets.Count || !IsTargetAvailable(targets[_targetIndex]) || !MatchesTypeFilter(_targetType, ReadTargetType(targets[_targetIndex])))
            {
                return null;
            }
            UpdateTargetPosition(targets[_targetIndex], GetPlayerPosition(manager));
            return targets[_targetIndex];
        }

        private string BuildTargetAnnouncement(TargetInfo target)
        {
            return RealtimeBattleText.Target(target.Name, target.Dx, target.Dy, target.Distance);
        }

        /// <summary>
        /// Rebuilds the filtered list only when needed, then re-finds the selected ID, so the index
        /// keeps following the same object across rebuilds.
        /// </summary>
        private List<TargetInfo> CollectTargets(Component manager, string typeFilter)
        {
            RefreshTargetCache(manager);
            if (_targetFilterDirty || _cachedTargetFilter != typeFilter)
            {
                _filteredTargets.Clear();
                _filteredTargetIds.Clear();
                for (int index = 0; index < _targetCatalog.Count; index++)
                {
                    TargetInfo candidate = _targetCatalog[index];
                    if (!MatchesTypeFilter(typeFilter, candidate.Type))
                    {
                        continue;
                    }
                    _filteredTargets.Add(candidate);
                    _filteredTargetIds.Add(candidate.GameObject.GetInstanceID());
                }
                _targetIndex = RealtimeBattleTargetCursor.FindIdentity(_selectedTargetId, _filteredTargetIds);
                _cachedTargetFilter = typeFilter;
                _targetFilterDirty = false;
            }
            return _filteredTargets;
        }

        /// <summary>
        /// Throttled merge of live entities and drops into the catalog. Entities come from the
        /// static EntityManager's AllEntities and need a known side. Entries not seen in this pass
        /// are removed, clearing the selection if it was one of them; new entries are sorted among
        /// themselves and appended.
        /// </summary>
        private void RefreshTargetCache(Component manager)
        {
            long now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastTargetRefreshTicks, TargetRefreshIntervalMs))
            {
                return;
            }
            Vector3 playerPosition = GetPlayerPosition(manager);
            HashSet<int> seen = new HashSet<int>();
            List<TargetInfo> added = new List<TargetInfo>();
            object entityManager = GetPropertyValue(FindType("Mortal.Battle.EntityManager"), "Instance");
            IEnumerable entities = GetPropertyValue(entityManager, "AllEntities") as IEnumerable;
            if (entities != null)
            {
                foreach (object raw in entities)
                {
                    Component entity = raw as Component;
                    if (entity == null)
                    {
                        continue;
                    }
                    string type = MapEntityType(GetPropertyValue(entity, "CurrentType"));
                    if (type.Length == 0)
                    {
                        continue;
                    }
                    CacheTarget(entity, type, BuildEntityName(entity, type), true, playerPosition, seen, added);
                }
            }

            List<int> removeDrops = new List<int>();
            // Destroyed or inactive drops are collected first and removed after the loop, because
            // a dictionary can't be changed while it is being enumerated.
            foreach (KeyValuePair<int, Component> pair in _dropItems)
            {
                if (pair.Value == null || !pair.Value.gameObject.activeInHierarchy)
                {
                    removeDrops.Add(pair.Key);
                    continue;
                }
                CacheTarget(pair.Value, "其他", BuildDropName(pair.Value.GetType().FullName), false, playerPosition, seen, added);
            }
            for (int index = 0; index < removeDrops.Count; index++)
            {
                _dropItems.Remove(removeDrops[index]);
            }
            for (int index = _targetCatalog.Count - 1; index >= 0; index--)
            {
                TargetInfo target = _targetCatalog[index];
                if (target.GameObject == null || !seen.Contains(target.Id))
                {
                    if (_selectedTargetId == target.Id)
                    {
                        _selectedTargetId = 0;
                        _targetIndex = -1;
                    }
                    _targetsById.Remove(target.Id);
                    _targetCatalog.RemoveAt(index);
                    _targetFilterDirty = true;
                }
            }
            if (added.Count > 0)
            {
                added.Sort(CompareTargets);
                _targetCatalog.AddRange(added);
                _targetFilterDirty = true;
            }
        }

        /// <summary>
        /// Adds or updates one catalog entry and records it in seen. A new character that is
        /// already dead is never added. An existing entry that is no longer available is removed
        /// from seen, so the pruning pass drops it. A side change marks the filter dirty.
        /// </summary>
        private void CacheTarget(Component source, string type, string name, bool isCharacter, Vector3 playerPosition, HashSet<int> seen, List<TargetInfo> added)
        {
            if (source == null || !source.gameObject.activeInHierarchy)
            {
                return;
            }
            int id = source.gameObject.GetInstanceID();
            if (!seen.Add(id))
            {
                return;
            }
            TargetInfo info;
            if (!_targetsById.TryGetValue(id, out info))
            {
                Component character = isCharacter ? source.GetComponent("Mortal.Battle.Character") : null;
                if (character != null && Equals(GetPropertyValue(character, "IsDead"), true))
                {
                    seen.Remove(id);
                    return;
                }
                info = new TargetInfo { Id = id, GameObject = source.gameObject, Entity = isCharacter ? source : null, Character = character, IsCharacter = character != null };
                _targetsById.Add(id, info);
                UpdateTargetPosition(info, playerPosition);
                added.Add(info);
            }
            if (info.Type != type)
            {
                _targetFilterDirty = true;
            }
            info.Type = type;
            info.Name = name;
            if (!IsTargetAvailable(info))
            {
                seen.Remove(id);
            }
        }

        /// <summary>
        /// Available means the object exists and is active and, for characters, the character
        /// component exists and is not dead.
        /// </summary>
        private static bool IsTargetAvailable(TargetInfo target)
        {
            return target != null && target.GameObject != null && target.GameObject.activeInHierarchy && (!target.IsCharacter || (target.Character != null && !Equals(GetPropertyValue(target.Character, "IsDead"), true)));
        }

        /// <summary>
        /// Reads the side live from the entity; drops have no entity, so their cached type is used.
        /// </summary>
        private static string ReadTargetType(TargetInfo target)
        {
            return target.Entity != null ? MapEntityType(GetPropertyValue(target.Entity, "CurrentType")) : target.Type;
        }

        /// <summary>
        /// Dx is measured along x and Dy along z. For example, offsets of 3 and 4 give a distance
        /// of 5.
        /// </summary>
        private static void UpdateTargetPosition(TargetInfo target, Vector3 playerPosition)
        {
            Vector3 position = target.GameObject.transform.position;
            target.Dx = position.x - playerPosition.x;
            target.Dy = position.z - playerPosition.z;
            target.Distance = Mathf.Sqrt(target.Dx * target.Dx + target.Dy * target.Dy);
        }

        /// <summary>
        /// Called from outside. Only money and potion drops are kept, keyed by instance ID, so
        /// registering the same object again replaces its entry.
        /// </summary>
        internal void RegisterDropItem(Component component)
        {
            if (component != null && IsDropItemType(component.GetType().FullName))
            {
                _dropItems[component.gameObject.GetInstanceID()] = component;
            }
        }

        /// <summary>
        /// Removes every trace of an object by its instance ID: the drop entry, the catalog entry
        /// and, when it was selected, the selection.
        /// </summary>
        internal void ForgetPooledTarget(Component component)
        {
            if (component == null)
            {
                return;
            }
            int id = component.gameObject.GetInstanceID();
            _dropItems.Remove(id);
            TargetInfo target;
            if (_targetsById.TryGetValue(id, out target))
            {
                _targetsById.Remove(id);
                _targetCatalog.Remove(target);
                _targetFilterDirty = true;
            }
            if (_selectedTargetId == id)
            {
                _selectedTargetId = 0;
                _targetIndex = -1;
            }
        }

        /// <summary>
        /// Nearest first; ties are broken by name in ordinal order, then by ID, so no two entries
        /// compare equal.
        /// </summary>
        private static int CompareTargets(TargetInfo left, TargetInfo right)
        {
            int result = left.Distance.CompareTo(right.Distance);
            if (result != 0)
            {
                return result;
            }
            result = string.Compare(left.Name, right.Name, StringComparison.Ordinal);
            return result != 0 ? result : left.Id.CompareTo(right.Id);
        }

        /// <summary>
        /// Counts available catalog entries by side. Drops, typed "其他", are not counted.
        /// </summary>
        private BattleCounts CountActiveTargets(Component manager)
        {
            BattleCounts result = new BattleCounts();
            RefreshTargetCache(manager);
            List<TargetInfo> targets = _targetCatalog;
            for (int index = 0; index < targets.Count; index++)
            {
                if (!IsTargetAvailable(targets[index]))
                {
                    continue;
                }
                if (targets[index].Type == "己方")
                {
                    result.Friends++;
                }
                else if (targets[index].Type == "敌方")
                {
                    result.Enemies++;
                }
                else if (targets[index].Type == "中立")
                {
                    result.Neutrals++;
                }
            }
            return result;
        }

        /// <summary>
        /// usedSpawnerCounts is true when at least one side came from its spawner.
        /// </summary>
        private BattleCounts ReadRemainingCounts(Component manager, BattleCounts fallback, out bool usedSpawnerCounts)
        {
            bool friendFound;
            bool enemyFound;
            bool neutralFound;
            BattleCounts result = new BattleCounts();
            result.Friends = ReadSpawnerCurrentCount(manager, "_friendSpawner", fallback.Friends, out friendFound);
            result.Enemies = ReadSpawnerCurrentCount(manager, "_enemySpawner", fallback.Enemies, out enemyFound);
            result.Neutrals = ReadSpawnerCurrentCount(manager, "_neutralSpawner", fallback.Neutrals, out neutralFound);
            usedSpawnerCounts = friendFound || enemyFound || neutralFound;
            return result;
        }

        /// <summary>
        /// TryReadIntProperty also accepts values whose text parses as an integer.
        /// </summary>
        private static int ReadSpawnerCurrentCount(Component manager, string fieldName, int fallback, out bool found)
        {
            object spawner = GetFieldValue(manager, fieldName);
            int count;
            if (TryReadIntProperty(spawner, "CurrentCount", out count))
            {
                found = true;
                return count;
            }
            found = false;
            return fallback;
        }

        /// <summary>
        /// Builds the five regions in a fixed order. Empty regions are left out, so indices shift;
        /// for example, without a skill list the keyboard region is at index 2.
        /// </summary>
        private List<ReadyRegion> BuildReadyRegions(Component manager, Component readyPanel)
        {
            List<ReadyRegion> regions = new List<ReadyRegion>();
            AddRegion(regions, "队伍列表", BuildTeamItems(manager));
            AddRegion(regions, "技能设置", BuildReadySkillItems(readyPanel));
            AddRegion(regions, "技能列表", BuildReadySkillListItems(readyPanel));
            AddRegion(regions, "键盘设定", BuildKeyboardSettingItems(readyPanel));
            AddRegion(regions, "出征按钮", BuildStartItems(readyPanel));
            return regions;
        }

        /// <summary>
        /// Text-only items with no target: the battle name, the victory condition and the side
        /// counts. A neutral count of 0 is left out.
        /// </summary>
        private List<ReadyItem> BuildTeamItems(Component manager)
        {
            List<ReadyItem> items = new List<ReadyItem>();
            string name = ReadBattleName(manager);
            if (name.Length > 0)
            {
                items.Add(new ReadyItem("战意名称 " + name, null));
            }
            string condition = ReadVictoryCondition(manager);
            if (condition.Length > 0)
            {
                items.Add(new ReadyItem("胜利条件 " + condition, null));
            }
            object levelData = GetFieldValue(manager, "_levelData");
            int friends = InvokeInt(levelData, "GetFriendPeople");
            int enemies = InvokeInt(levelData, "GetEnemyPeople");
            int neutrals = ReadIntProperty(levelData, "NeutralPeople");
            items.Add(new ReadyItem("己方 " + friends, null));
            items.Add(new ReadyItem("敌方 " + enemies, null));
            if (neutrals > 0)
            {
                items.Add(new ReadyItem("中立 " + neutrals, null));
            }
            return items;
        }

        /// <summary>
        /// Also rebuilds the slot-to-button cache. Example: a third button with an empty key label
        /// is listed under the key "3".
        /// </summary>
        private List<ReadyItem> BuildReadySkillItems(Component readyPanel)
        {
            List<ReadyItem> items = new List<ReadyItem>();
            ClearReadySetSkillButtonCache();
            Array buttons = GetFieldValue(readyPanel, "_setSkillButtons") as Array;
            if (buttons == null)
            {
                return items;
            }
            for (int index = 0; index < buttons.Length; index++)
            {
                Component button = buttons.GetValue(index) as Component;
                if (button == null)
                {
                    continue;
                }
                string key = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(button, "_keyText")));
                if (key.Length == 0)
                {
                    key = (index + 1).ToString();
                }
                string text = BuildSetSkillButtonText(button, key);
                items.Add(new ReadyItem(text, button.gameObject));
                // Only slots 1 to 4 enter the cache.
                int buttonSlotIndex = RealtimeBattleSkillAssignment.ResolveTargetSlotIndex("技能槽 " + key, ReadSkillSlotIndex(button));
                if (buttonSlotIndex >= 1 && buttonSlotIndex <= 4)
                {
                    _readySetSkillButtonsBySlot[buttonSlotIndex] = button;
                }
            }
            return items;
        }

        /// <summary>
        /// Lists the active buttons from the panel's _infoButtonList. If that gives none, it falls
        /// back to active descendants of type BattleSkillInfoButton.
        /// </summary>
        private List<ReadyItem> BuildReadySkillListItems(Component readyPanel)
        {
            List<ReadyItem> items = new List<ReadyItem>();
            Component skillPanel = FindReadyBattleSkillPanel(readyPanel);
            if (skillPanel == null)
            {
                LogThrottled("Ready skill list panel not found. readyPanel=" + ObjectName(readyPanel));
                return items;
            }
            object data = GetFieldValue(skillPanel, "_infoButtonList");
            IEnumerable infoButtons = data as IEnumerable;
            if (infoButtons != null)
            {
                foreach (object item in infoButtons)
                {
                    Component button = item as Component;
                    if (button == null || button.gameObject == null || !button.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    string text = BuildReadySkillInfoButtonText(button);
                    items.Add(new ReadyItem(text, button.gameObject));
                }
            }
            if (items.Count == 0)
            {
                Component[] descendants = skillPanel.gameObject.GetComponentsInChildren<Component>(false);
                for (int index = 0; index < descendants.Length; index++)
                {
                    Component component = descendants[index];
                    Type type = component != null ? component.GetType() : null;
                    if (type == null || type.FullName != "Mortal.Core.BattleSkillInfoButton")
                    {
                        continue;
                    }
                    string text = BuildReadySkillInfoButtonText(component);
                    items.Add(new ReadyItem(text, component.gameObject));
                }
            }
            Log("Ready skill list built panel=" + ObjectName(skillPanel) + " items=" + items.Count);
            return items;
        }

        private List<ReadyItem> BuildKeyboardSettingItems(Component readyPanel)
        {
            List<ReadyItem> items = new List<ReadyItem>();
            Button keyboardSettingButton = FindKeyboardSettingButton(readyPanel);
            if (keyboardSettingButton == null)
            {
                LogThrottled("Ready keyboard setting button not found. panel=" + ObjectName(readyPanel));
                return items;
            }
            items.Add(new ReadyItem("键盘设定", keyboardSettingButton.gameObject));
            return items;
        }

        private List<ReadyItem> BuildStartItems(Component readyPanel)
        {
            List<ReadyItem> result = new List<ReadyItem>();
            Button startButton = GetFieldValue(readyPanel, "_startButton") as Button;
            if (startButton != null)
            {
                string text = ReadButtonText(startButton);
                if (text.Length == 0)
                {
                    text = "出征";
                }
                result.Add(new ReadyItem(text, startButton.gameObject));
            }
            return result;
        }

        /// <summary>
        /// The summary uses only the item texts of the slot region "技能设置", plus the battle name,
        /// the victory condition and the side counts.
        /// </summary>
        private string BuildReadySummary(Component manager, List<ReadyRegion> regions)
        {
            List<string> skills = new List<string>();
            for (int regionIndex = 0; regionIndex < regions.Count; regionIndex++)
            {
                ReadyRegion region = regions[regionIndex];
                if (!string.Equals(region.Name, "技能设置", StringComparison.Ordinal))
                {
                    continue;
                }
                for (int itemIndex = 0; itemIndex < region.Items.Count; itemIndex++)
                {
                    skills.Add(region.Items[itemIndex].Text);
                }
            }
            object levelData = GetFieldValue(manager, "_levelData");
            string summary = RealtimeBattleText.ReadySummary(ReadBattleName(manager), ReadVictoryCondition(manager), InvokeInt(levelData, "GetFriendPeople"), InvokeInt(levelData, "GetEnemyPeople"), skills);
            return summary;
        }

        private static void AddRegion(List<ReadyRegion> regions, string name, List<ReadyItem> items)
        {
            if (items != null && items.Count > 0)
            {
                regions.Add(new ReadyRegion(name, items));
            }
        }

        private static int FindReadyRegionIndex(List<ReadyRegion> regions, string name)
        {
            if (regions == null)
            {
                return -1;
            }
            for (int index = 0; index < regions.Count; index++)
            {
                if (regions[index] != null && string.Equals(regions[index].Name, name, StringComparison.Ordinal))
                {
                    return index;
                }
            }
            return -1;
        }

        private static bool ContainsReadyText(List<ReadyItem> items, string text)
        {
            for (int index = 0; index < items.Count; index++)
            {
                if (items[index].Text == text)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Slot text is built from the button's Data property, with no cooldown part.
        /// </summary>
        private string BuildSetSkillButtonText(Component button, string key)
        {
            object data = GetPropertyValue(button, "Data");
            string skillName = ResolveBattleSkillName(data);
            string skillDesc = ResolveBattleSkillDesc(data);
            return RealtimeBattleText.Skill(key, skillName, string.Empty, skillDesc);
        }

        /// <summary>
        /// Skill-list text with the name, description and used state. The object name is used when
        /// no localized name is found.
        /// </summary>
        private string BuildReadySkillInfoButtonText(Component button)
        {
            object data = GetPropertyValue(button, "Data");
            if (data == null)
            {
                data = GetFieldValue(button, "_data");
            }
            string skillName = ResolveBattleSkillName(data);
            string skillDesc = ResolveBattleSkillDesc(data);
            object usedValue = GetFieldValue(button, "_used");
            bool used = usedValue is bool && (bool)usedValue;
            if (skillName.Length == 0)
            {
                skillName = CleanObjectName(button != null && button.gameObject != null ? button.gameObject.name : string.Empty);
            }
            string text = RealtimeBattleText.ReadySkillListItem(skillName, skillDesc, used);
            Log("Ready skill list item button=" + ObjectName(button) + " used=" + used + " data=" + CleanDiagnosticValue(ReadPropertyString(data, "Key")) + " text=" + Preview(text));
            return text;
        }

        /// <summary>
        /// In-battle skill text reads the _data field and adds the cooldown.
        /// </summary>
        private string BuildSkillButtonText(Component button, string key)
        {
            object data = GetFieldValue(button, "_data");
            string skillName = ResolveBattleSkillName(data);
            string skillDesc = ResolveBattleSkillDesc(data);
            string cooldown = ReadSkillCooldown(button);
            return RealtimeBattleText.Skill(key, skillName, cooldown, skillDesc);
        }

        /// <summary>
        /// While the Shift guard is on, _active is forced false, so the active state for the
        /// cooldown text comes from the snapshot.
        /// </summary>
        private string ReadSkillCooldown(Component button)
        {
            bool active = ReadOriginalSkillButtonActive(button);
            object isCoolDown = GetFieldValue(button, "_isCoolDown");
            bool cooling = isCoolDown is bool && (bool)isCoolDown;
            float cooldownTime;
            TryReadFloatField(button, "_cooldownTime", out cooldownTime);
            float currentCooldown;
            string currentField = "_currentCooldownTime";
            if (!TryReadFloatField(button, "_currentCooldownTime", out currentCooldown))
            {
                currentField = "_currentCoolDown";
                TryReadFloatField(button, "_currentCoolDown", out currentCooldown);
            }
            string text = RealtimeBattleText.SkillCooldown(active, cooling, cooldownTime, currentCooldown);
            Log("ReadSkillCooldown button=" + ObjectName(button) + " activeForRead=" + active + " shiftGuard=" + _shiftGuardActive + " rawActive=" + CleanDiagnosticValue(GetFieldValue(button, "_active")) + " isCooldown=" + cooling + " cooldownTime=" + cooldownTime.ToString("0.00", CultureInfo.InvariantCulture) + " currentField=" + currentField + " currentRemaining=" + currentCooldown.ToString("0.00", CultureInfo.InvariantCulture) + " text=" + CleanDiagnosticValue(text));
            return text;
        }

        /// <summary>
        /// A missing _active counts as active. While the guard is on, a recorded snapshot value
        /// takes precedence.
        /// </summary>
        private bool ReadOriginalSkillButtonActive(Component button)
        {
            object activeValue = GetFieldValue(button, "_active");
            bool active = !(activeValue is bool) || (bool)activeValue;
            bool snapshot;
            if (button != null && button.gameObject != null && _shiftGuardActive && _skillActiveSnapshot.TryGetValue(button.gameObject.GetInstanceID(), out snapshot))
            {
                return snapshot;
            }
            return active;
        }

        /// <summary>
        /// Compares cleaned key labels without regard to case.
        /// </summary>
        private Component FindSkillButtonByKey(string key)
        {
            Component[] buttons = GetSkillButtons();
            for (int index = 0; index < buttons.Length; index++)
            {
                Component button = buttons[index];
                Type type = button != null ? button.GetType() : null;
                if (type == null || type.FullName != "Mortal.Battle.SkillButton")
                {
                    continue;
                }
                string keyLabel = RealtimeBattleText.CleanKeyLabel(ReadTextObject(GetFieldValue(button, "_keyText")));
                if (string.Equals(keyLabel, RealtimeBattleText.CleanKeyLabel(key), StringComparison.OrdinalIgnoreCase))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Reuses the cached buttons while any of them still exists; Unity's null check treats
        /// destroyed objects as null. Otherwise it rescans, throttled, and returns the old array
        /// between probes.
        /// </summary>
        private Component[] GetSkillButtons()
        {
            bool valid = false;
            for (int index = 0; index < _skillButtons.Length; index++)
            {
                if (_skillButtons[index] != null)
                {
                    valid = true;
                    break;
                }
            }
            if (!valid)
            {
                long now = DateTime.UtcNow.Ticks;
                if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastSkillButtonProbeTicks, TargetRefreshIntervalMs))
                {
                    return _skillButtons;
                }
                _skillButtons = FindTypedComponents(FindType("Mortal.Battle.SkillButton"));
            }
            return _skillButtons;
        }

        /// <summary>
        /// With Shift up, restores the buttons and clears the scan timestamp. With Shift down, on
        /// each probe it records every button's original state once, forces _active false and
        /// disables the button's input action.
        /// </summary>
        private void GuardSkillHotkeysWhenShiftHeld()
        {
            bool shiftDown = IsShiftPressed();
            if (!shiftDown)
            {
                RestoreSkillHotkeys();
                _lastSkillGuardScanTicks = 0;
                return;
            }
            long now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastSkillGuardScanTicks, SkillGuardScanIntervalMs))
            {
                return;
            }
            Component[] buttons = GetSkillButtons();
            for (int index = 0; index < buttons.Length; index++)
            {
                Component button = buttons[index];
                Type type = button != null ? button.GetType() : null;
                if (type == null || type.FullName != "Mortal.Battle.SkillButton")
                {
                    continue;
                }
                int id = button.gameObject.GetInstanceID();
                // Only the first value is kept, because later scans would see the guard's own
                // false.
                if (!_skillActiveSnapshot.ContainsKey(id))
                {
                    object active = GetFieldValue(button, "_active");
                    _skillActiveSnapshot[id] = active is bool && (bool)active;
                }
                SetFieldValue(button, "_active", false);

                object input = GetFieldValue(button, "_inputAction");
                if (input != null)
                {
                    if (!_skillInputEnabledSnapshot.ContainsKey(id))
                    {
                        object enabled = GetPropertyValue(input, "enabled");
                        _skillInputEnabledSnapshot[id] = enabled is bool && (bool)enabled;
                    }
                    InvokeMethod(input, "Disable");
                }
            }
            if (!_shiftGuardActive)
            {
                _shiftGuardActive = true;
                Log("Shift skill guard enabled buttons=" + _skillActiveSnapshot.Count);
            }
        }

        /// <summary>
        /// Puts back the recorded _active values, re-enables only the actions that were enabled
        /// before, then clears both snapshots and the guard flag. Returns at once when there is
        /// nothing to restore.
        /// </summary>
        private void RestoreSkillHotkeys()
        {
            if (!_shiftGuardActive && _skillActiveSnapshot.Count == 0)
            {
                return;
            }
            foreach (Component button in _skillButtons)
            {
                Type type = button != null ? button.GetType() : null;
                if (type == null || type.FullName != "Mortal.Battle.SkillButton")
                {
                    continue;
                }
                int id = button.gameObject.GetInstanceID();
                bool oldActive;
                if (_skillActiveSnapshot.TryGetValue(id, out oldActive))
                {
                    SetFieldValue(button, "_active", oldActive);
                }
                bool oldEnabled;
                object input = GetFieldValue(button, "_inputAction");
                if (input != null && _skillInputEnabledSnapshot.TryGetValue(id, out oldEnabled))
                {
                    if (oldEnabled)
                    {
                        InvokeMethod(input, "Enable");
                    }
                }
            }
            Log("Shift skill guard restored buttons=" + _skillActiveSnapshot.Count);
            _skillActiveSnapshot.Clear();
            _skillInputEnabledSnapshot.Clear();
            _shiftGuardActive = false;
        }

        /// <summary>
        /// A missing IsReady counts as not ready, so a visible panel then counts as active.
        /// </summary>
        private static bool IsReadyPanelActive(Component manager, Component readyPanel)
        {
            if (readyPanel == null || !IsVisible(readyPanel.gameObject))
            {
                return false;
            }
            object isReady = GetPropertyValue(manager, "IsReady");
            return !(isReady is bool) || !(bool)isReady;
        }

        private static void DisableReadyStartInputHotkey(Component readyPanel)
        {
            Button startButton = GetFieldValue(readyPanel, "_startButton") as Button;
            if (startButton == null)
            {
                return;
            }
            object inputButton = startButton.GetComponent("Mortal.Core.InputButton");
            if (inputButton != null)
            {
                InvokeMethod(inputButton, "SetActive", false);
            }
        }

        /// <summary>
        /// Returns the text before the first "，", or the whole text when it has none or begins with
        /// it; for example, "A，B" gives "A".
        /// </summary>
        private static string ReadySlotLabel(string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return string.Empty;
            }
            int separator = clean.IndexOf('，');
            return separator > 0 ? clean.Substring(0, separator) : clean;
        }

        /// <summary>
        /// True only when IsGameOver is true and the _gameOver panel is visible.
        /// </summary>
        private static bool IsGameOverPanelActive(Component manager)
        {
            object isGameOver = GetPropertyValue(manager, "IsGameOver");
            if (!(isGameOver is bool) || !(bool)isGameOver)
            {
                return false;
            }
            Component gameOver = GetFieldValue(manager, "_gameOver") as Component;
            return gameOver != null && IsVisible(gameOver.gameObject);
        }

        /// <summary>
        /// Uses the localized name when it differs from the key, then the _enemyNameText label,
        /// then the raw key.
        /// </summary>
        private static string ReadBattleName(Component manager)
        {
            object levelData = GetFieldValue(manager, "_levelData");
            object key = InvokeMethod(levelData, "GetNameKey");
            string rawKey = key != null ? AccessibleText.Clean(key.ToString()) : string.Empty;
            string localized = ResolveLocalizedText(rawKey);
            if (localized.Length > 0 && localized != rawKey)
            {
                return localized;
            }
            string fallback = ReadVisibleTextField(manager, "_enemyNameText");
            return fallback.Length > 0 ? fallback : rawKey;
        }

        /// <summary>
        /// Lists a time-limited victory with the level's Time value and a defeat-all victory. Empty
        /// when neither flag is true.
        /// </summary>
        private static string ReadVictoryCondition(Component manager)
        {
            object levelData = GetFieldValue(manager, "_levelData");
            object timeout = GetPropertyValue(levelData, "VictoryTimeout");
            object defeat = GetPropertyValue(levelData, "VitoryDefeat");
            List<string> parts = new List<string>();
            if (timeout is bool && (bool)timeout)
            {
                object time = GetPropertyValue(levelData, "Time");
                parts.Add("限时 " + (time != null ? time.ToString() : string.Empty));
            }
            if (defeat is bool && (bool)defeat)
            {
                parts.Add("歼灭敌人");
            }
            return parts.Count > 0 ? string.Join("，", parts.ToArray()) : string.Empty;
        }

        private static bool LooksLikeKeyboardHelp(string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return false;
            }
            return clean.IndexOf("[", StringComparison.Ordinal) >= 0
                || clean.IndexOf("ESC", StringComparison.OrdinalIgnoreCase) >= 0
                || clean.IndexOf("箭头", StringComparison.Ordinal) >= 0
                || clean.IndexOf("操作", StringComparison.Ordinal) >= 0
                || (clean.IndexOf("技能", StringComparison.Ordinal) >= 0 && clean.IndexOf("Q", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string[] ReadAllVisibleTexts()
        {
            List<string> result = new List<string>();
            Text[] texts = UnityEngine.Object.FindObjectsOfType<Text>();
            for (int index = 0; index < texts.Length; index++)
            {
                if (texts[index] != null && IsVisible(texts[index].gameObject))
                {
                    AddDistinct(result, texts[index].text);
                }
            }
            TMPro.TMP_Text[] tmpTexts = UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>();
            for (int index = 0; index < tmpTexts.Length; index++)
            {
                if (tmpTexts[index] != null && IsVisible(tmpTexts[index].gameObject))
                {
                    AddDistinct(result, tmpTexts[index].text);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Searches inactive children too but keeps only visible ones. Text components come before
        /// TMP text, duplicates drop out, and the parts are joined with "，".
        /// </summary>
        private static string ReadComponentVisibleText(GameObject root)
        {
            List<string> result = new List<string>();
            if (root == null)
            {
                return string.Empty;
            }
            Text[] texts = root.GetComponentsInChildren<Text>(true);
            for (int index = 0; index < texts.Length; index++)
            {
                if (texts[index] != null && IsVisible(texts[index].gameObject))
                {
                    AddDistinct(result, texts[index].text);
                }
            }
            TMPro.TMP_Text[] tmpTexts = root.GetComponentsInChildren<TMPro.TMP_Text>(true);
            for (int index = 0; index < tmpTexts.Length; index++)
            {
                if (tmpTexts[index] != null && IsVisible(tmpTexts[index].gameObject))
                {
                    AddDistinct(result, tmpTexts[index].text);
                }
            }
            return string.Join("，", result.ToArray());
        }

        /// <summary>
        /// Cleans the text and adds it only when it is non-empty and not already present.
        /// </summary>
        private static void AddDistinct(List<string> result, string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length > 0 && !result.Contains(clean))
            {
                result.Add(clean);
            }
        }

        private static List<string> ReadVisibleTextList(GameObject root)
        {
            List<string> result = new List<string>();
            if (root == null)
            {
                return result;
            }
            Text[] texts = root.GetComponentsInChildren<Text>(true);
            for (int index = 0; index < texts.Length; index++)
            {
                if (texts[index] != null && IsVisible(texts[index].gameObject))
                {
                    AddDistinct(result, texts[index].text);
                }
            }
            TMPro.TMP_Text[] tmpTexts = root.GetComponentsInChildren<TMPro.TMP_Text>(true);
            for (int index = 0; index < tmpTexts.Length; index++)
            {
                if (tmpTexts[index] != null && IsVisible(tmpTexts[index].gameObject))
                {
                    AddDistinct(result, tmpTexts[index].text);
                }
            }
            return result;
        }

        /// <summary>
        /// Full scene scan of all components. It is reached only through the throttled panel
        /// search.
        /// </summary>
        private static Component FindVisibleKeyboardBindingPanel()
        {
            Component[] components = UnityEngine.Object.FindObjectsOfType<Component>();
            for (int index = 0; index < components.Length; index++)
            {
                Component component = components[index];
                Type type = component != null ? component.GetType() : null;
                if (type != null && type.FullName == "Mortal.Core.KeyboradBindingPanel" && IsVisible(component.gameObject))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the ready panel's own descendants first, then the whole scene.
        /// </summary>
        private static Component FindReadyBattleSkillPanel(Component readyPanel)
        {
            if (readyPanel != null && readyPanel.gameObject != null)
            {
                Component[] localComponents = readyPanel.gameObject.GetComponentsInChildren<Component>(true);
                for (int index = 0; index < localComponents.Length; index++)
                {
                    Component component = localComponents[index];
                    Type type = component != null ? component.GetType() : null;
                    if (type != null && type.FullName == "Mortal.Core.BattleSkillPanel" && IsVisible(component.gameObject))
                    {
                        return component;
                    }
                }
            }
            Component[] components = UnityEngine.Object.FindObjectsOfType<Component>();
            for (int index = 0; index < components.Length; index++)
            {
                Component component = components[index];
                Type type = component != null ? component.GetType() : null;
                if (type != null && type.FullName == "Mortal.Core.BattleSkillPanel" && IsVisible(component.gameObject))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first visible button whose caption or object name looks like keyboard
        /// settings.
        /// </summary>
        private static Button FindKeyboardSettingButton(Component readyPanel)
        {
            if (readyPanel == null || readyPanel.gameObject == null)
            {
                return null;
            }
            Button[] buttons = readyPanel.GetComponentsInChildren<Button>(true);
            for (int index = 0; index < buttons.Length; index++)
            {
                Button button = buttons[index];
                if (button == null || !IsVisible(button.gameObject))
                {
                    continue;
                }
                string text = ReadButtonText(button);
                string objectName = CleanObjectName(button.gameObject.name);
                if (LooksLikeKeyboardSettingButton(text) || LooksLikeKeyboardSettingButton(objectName))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches exact captions, plus "keyboard" or "keyborad" anywhere in the lower-cased text.
        /// </summary>
        private static bool LooksLikeKeyboardSettingButton(string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return false;
            }
            string lower = clean.ToLowerInvariant();
            return clean == "操作"
                || clean == "键盘设定"
                || clean == "键盘设置"
                || clean == "鍵盤設定"
                || clean == "按键设定"
                || lower.IndexOf("keyboard", StringComparison.Ordinal) >= 0
                || lower.IndexOf("keyborad", StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Prefers a visible button whose caption contains 设 or 設 and does not contain 预 or 預.
        /// Falls back to the first visible button, then to the row itself.
        /// </summary>
        private static GameObject FindKeyboardBindingSetTarget(Component item)
        {
            if (item == null)
            {
                return null;
            }
            Button[] buttons = item.GetComponentsInChildren<Button>(true);
            Button fallback = null;
            for (int index = 0; index < buttons.Length; index++)
            {
                Button button = buttons[index];
                if (button == null || !IsVisible(button.gameObject))
                {
                    continue;
                }
                if (fallback == null)
                {
                    fallback = button;
                }
                string text = AccessibleText.Clean(ReadButtonText(button));
                if ((text.IndexOf("设", StringComparison.Ordinal) >= 0 || text.IndexOf("設", StringComparison.Ordinal) >= 0)
                    && text.IndexOf("预", StringComparison.Ordinal) < 0
                    && text.IndexOf("預", StringComparison.Ordinal) < 0)
                {
                    return button.gameObject;
                }
            }
            return fallback != null ? fallback.gameObject : item.gameObject;
        }

        /// <summary>
        /// Skips buttons inside binding rows, so a row's own button is never taken as the save
        /// button.
        /// </summary>
        private static Button FindKeyboardSaveButton(Component panel)
        {
            if (panel == null)
            {
                return null;
            }
            Button[] buttons = panel.GetComponentsInChildren<Button>(true);
            for (int index = 0; index < buttons.Length; index++)
            {
                Button button = buttons[index];
                if (button == null || !IsVisible(button.gameObject) || HasParentComponent(button.transform, "Mortal.Core.KeyboradBindingItem"))
                {
                    continue;
                }
                string text = AccessibleText.Clean(ReadButtonText(button));
                if (text == "储存" || text == "儲存" || text == "保存" || text.Equals("Save", StringComparison.OrdinalIgnoreCase))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the transform itself and every ancestor.
        /// </summary>
        private static bool HasParentComponent(Transform transform, string fullName)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                Component[] components = current.GetComponents<Component>();
                for (int index = 0; index < components.Length; index++)
                {
                    Type type = components[index] != null ? components[index].GetType() : null;
                    if (type != null && type.FullName == fullName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same upward walk, returning the first matching component found from the object toward
        /// the root.
        /// </summary>
        private static Component FindParentComponentByTypeName(GameObject gameObject, string fullName)
        {
            for (Transform current = gameObject != null ? gameObject.transform : null; current != null; current = current.parent)
            {
                Component[] components = current.GetComponents<Component>();
                for (int index = 0; index < components.Length; index++)
                {
                    Type type = components[index] != null ? components[index].GetType() : null;
                    if (type != null && type.FullName == fullName)
                    {
                        return components[index];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at the object itself, not at its children or parents.
        /// </summary>
        private static Component GetComponentByTypeName(GameObject gameObject, string fullName)
        {
            if (gameObject == null)
            {
                return null;
            }
            Component[] components = gameObject.GetComponents<Component>();
            for (int index = 0; index < components.Length; index++)
            {
                Type type = components[index] != null ? components[index].GetType() : null;
                if (type != null && type.FullName == fullName)
                {
                    return components[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the localized name, or an empty string when the lookup gives back the key itself
        /// or nothing.
        /// </summary>
        private static string ResolveBattleSkillName(object data)
        {
            object nameKey = InvokeMethod(data, "GetNameKey");
            string rawKey = nameKey != null ? AccessibleText.Clean(nameKey.ToString()) : string.Empty;
            string localized = ResolveLocalizedText(rawKey);
            return localized.Length > 0 && localized != rawKey ? localized : string.Empty;
        }

        private static string ResolveBattleSkillDesc(object data)
        {
            object descKey = InvokeMethod(data, "GetDescKey");
            string rawKey = descKey != null ? AccessibleText.Clean(descKey.ToString()) : string.Empty;
            string localized = ResolveLocalizedText(rawKey);
            return localized.Length > 0 && localized != rawKey ? localized : string.Empty;
        }

        private static bool IsRealtimeBattleSpeechPanel(string fullName)
        {
            return fullName == "Mortal.Battle.BattleDialogPanel" || fullName == "Mortal.Battle.BattleSkillCutPanel" || fullName == "Mortal.Battle.SkillDialogPanel";
        }

        /// <summary>
        /// "全部" matches every side; any other filter must equal the side exactly.
        /// </summary>
        private static bool MatchesTypeFilter(string filter, string targetType)
        {
            string cleanFilter = AccessibleText.Clean(filter);
            return cleanFilter == "全部" || cleanFilter == targetType;
        }

        /// <summary>
        /// Maps the enum names to side labels. Anything else gives an empty string, which
        /// RefreshTargetCache skips.
        /// </summary>
        private static string MapEntityType(object type)
        {
            string text = type != null ? AccessibleText.Clean(type.ToString()) : string.Empty;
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
        /// Prefixes the side unless the object name already contains it. For example, an enemy
        /// named "Guard(Clone)" becomes "敌方 Guard".
        /// </summary>
        private static string BuildEntityName(Component entity, string targetType)
        {
            string objectName = CleanObjectName(entity != null && entity.gameObject != null ? entity.gameObject.name : string.Empty);
            if (objectName.Length == 0)
            {
                return targetType;
            }
            return objectName.IndexOf(targetType, StringComparison.Ordinal) >= 0 ? objectName : targetType + " " + objectName;
        }

        /// <summary>
        /// Drop labels by exact type name; any other type is labelled generically.
        /// </summary>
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
            return fullTypeName == "Mortal.Battle.Money" || fullTypeName == "Mortal.Battle.HealthPotion" || fullTypeName == "Mortal.Battle.ManaPotion";
        }

        private static int CountEntities()
        {
            object entityManager = GetPropertyValue(FindType("Mortal.Battle.EntityManager"), "Instance");
            ICollection entities = GetPropertyValue(entityManager, "AllEntities") as ICollection;
            return entities == null ? 0 : entities.Count;
        }

        /// <summary>
        /// Counts the registered drops that still exist and are active.
        /// </summary>
        private int CountDropItems()
        {
            int count = 0;
            foreach (Component component in _dropItems.Values)
            {
                if (component != null && component.gameObject.activeInHierarchy)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Zero vector when the player is missing, which makes every offset relative to the origin.
        /// </summary>
        private static Vector3 GetPlayerPosition(Component manager)
        {
            Component player = GetFieldValue(manager, "_player") as Component;
            return player != null ? player.transform.position : Vector3.zero;
        }

        private static Vector3 ReadPlayerMoveInput(Component manager)
        {
            object controller = GetFieldValue(manager, "_playerController");
            object value = InvokeMethod(controller, "GetMoveInput");
            return value is Vector3 ? (Vector3)value : Vector3.zero;
        }

        /// <summary>
        /// Returns "current/max" when both values are readable, otherwise the current value alone.
        /// The CharacterHealth component is the fallback source.
        /// </summary>
        private static string FormatHealth(Component character)
        {
            object health = GetPropertyValue(character, "Health");
            if (health == null)
            {
                health = character != null ? character.GetComponent("Mortal.Battle.CharacterHealth") : null;
            }
            string current = ReadPropertyString(health, "CurrentHealth");
            string max = ReadPropertyString(health, "MaxHealth");
            return current.Length > 0 && max.Length > 0 ? current + "/" + max : current;
        }

        private static bool TryReadHealth(Component character, out int health)
        {
            health = 0;
            object healthComponent = GetPropertyValue(character, "Health");
            if (healthComponent == null)
            {
                healthComponent = character != null ? character.GetComponent("Mortal.Battle.CharacterHealth") : null;
            }
            object current = GetPropertyValue(healthComponent, "CurrentHealth");
            if (current is int)
            {
                health = (int)current;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads mana from a PlayerCharacter component, so characters without one give an empty
        /// string.
        /// </summary>
        private static string FormatPlayerMana(Component character)
        {
            Component playerCharacter = character != null ? character.GetComponent("Mortal.Battle.PlayerCharacter") : null;
            object mana = GetPropertyValue(playerCharacter, "Mana");
            string current = ReadPropertyString(mana, "CurrentMana");
            string max = ReadPropertyString(mana, "MaxMana");
            return current.Length > 0 && max.Length > 0 ? current + "/" + max : current;
        }

        /// <summary>
        /// Skips finished effects and describes buffs in detail. The list is then passed through
        /// CombatStatusText.GroupEffects.
        /// </summary>
        private static List<string> ReadStateEffects(Component character)
        {
            List<string> result = new List<string>();
            object effectMachine = GetPropertyValue(character, "StateEffect");
            IEnumerable effects = GetFieldValue(effectMachine, "_stateEffects") as IEnumerable;
            if (effects == null)
            {
                return result;
            }
            foreach (object effect in effects)
            {
                object finished = GetPropertyValue(effect, "IsFinished");
                if (finished is bool && (bool)finished)
                {
                    continue;
                }
                object type = GetPropertyValue(effect, "Type");
                string text = MapStateEffect(type);
                if (type != null && type.ToString() == "Buff")
                {
                    text = ReadBuff(effect);
                }
                if (text.Length > 0)
                {
                    result.Add(text);
                }
            }
            return new List<string>(CombatStatusText.GroupEffects(result));
        }

        private static string ReadCharacterRates(Component character)
        {
            List<string> parts = new List<string>();
            AddDistinct(parts, RealtimeBattleText.Rate("闪避率", GetPropertyValue(character, "DodgeRate") as float?));
            AddDistinct(parts, RealtimeBattleText.Rate("反伤比例", GetPropertyValue(character, "ReflectRate") as float?));
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// Lists the non-zero buff values, heal rates above 0, and a finite non-negative duration.
        /// For example, a duration of 2.5 prints "持续时间 2.5秒" and 3 prints "持续时间 3秒".
        /// </summary>
        private static string ReadBuff(object effect)
        {
            List<string> parts = new List<string>();
            parts.Add("增益效果");
            object data = GetFieldValue(effect, "_data");
            string[] floats = new string[] { "Attack", "Defence", "Speed", "Dodge" };
            string[] labels = new string[] { "攻击加成", "防御加成", "移速加成", "闪避加成" };
            for (int index = 0; index < floats.Length; index++)
            {
                object value = GetPropertyValue(data, floats[index]);
                if (value is float && (float)value != 0f)
                {
                    AddDistinct(parts, RealtimeBattleText.Rate(labels[index], (float)value));
                }
            }
            object healPerSecond = GetPropertyValue(data, "HealPerSecond");
            if (healPerSecond is int && (int)healPerSecond > 0)
            {
                parts.Add("每秒恢复生命 " + healPerSecond);
            }
            object healPctPerSecond = GetPropertyValue(data, "HealPctPerSecond");
            if (healPctPerSecond is float && (float)healPctPerSecond > 0)
            {
                AddDistinct(parts, RealtimeBattleText.Rate("每秒恢复生命比例", (float)healPctPerSecond));
            }
            object duration = GetPropertyValue(effect, "Duration");
            if (duration is float && (float)duration >= 0 && !float.IsInfinity((float)duration))
            {
                parts.Add("持续时间 " + ((float)duration).ToString("0.#", CultureInfo.InvariantCulture) + "秒");
            }
            return string.Join("，", parts.ToArray());
        }

        private static string MapStateEffect(object type)
        {
            string text = type != null ? AccessibleText.Clean(type.ToString()) : string.Empty;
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
            if (text == "Buff")
            {
                return "增益效果";
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads Count of _moneyPicked as a property, then as a field, else returns 0.
        /// </summary>
        private static int ReadMoney(Component manager)
        {
            object picked = GetFieldValue(manager, "_moneyPicked");
            object count = GetPropertyValue(picked, "Count");
            if (count is int)
            {
                return (int)count;
            }
            object field = GetFieldValue(picked, "Count");
            return field is int ? (int)field : 0;
        }

        /// <summary>
        /// Takes the edge object from the first active SkillManager, else from the first active
        /// PlayerCameraController.
        /// </summary>
        private static object FindGameEdge()
        {
            Component skillManager = StoryHudReader.FindFirstActiveComponent("Mortal.Battle.SkillManager");
            object edge = GetFieldValue(skillManager, "_edge");
            if (edge != null)
            {
                return edge;
            }
            Component cameraController = StoryHudReader.FindFirstActiveComponent("Mortal.Battle.PlayerCameraController");
            return GetFieldValue(cameraController, "_edge");
        }

        /// <summary>
        /// Selects the object and sends a UI submit. When no handler ran, it invokes the button's
        /// onClick if the fallback is allowed and the button is active and interactable. Returns
        /// true if a selectable exists, even when nothing handled the submit.
        /// </summary>
        private static bool SubmitGameObject(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return false;
            }
            var current = EventSystem.current;
            if (current == null)
            {
                return false;
            }
            var selectable = gameObject.GetComponent<Selectable>();
            if (selectable != null)
            {
                selectable.Select();
            }
            bool submitted = ExecuteEvents.Execute(gameObject, new BaseEventData(current), ExecuteEvents.submitHandler);
            if (submitted)
            {
                return true;
            }
            var button = gameObject.GetComponent<Button>();
            if (RealtimeBattleTargetCursor.ShouldInvokeButtonFallback(submitted, button != null) && button.IsActive() && button.IsInteractable())
            {
                button.onClick.Invoke();
                return true;
            }
            return selectable != null;
        }

        /// <summary>
        /// Stores the first hover sound key found among the children of the ready, pause and
        /// game-over panels.
        /// </summary>
        private void CacheHoverSound(Component manager)
        {
            string[] fields = new string[] { "_readyPanel", "_pausePanel", "_gameOver" };
            for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
            {
                string fieldName = fields[fieldIndex];
                Component root = GetFieldValue(manager, fieldName) as Component;
                if (root == null)
                {
                    continue;
                }
                Component[] components = root.GetComponentsInChildren<Component>(true);
                for (int index = 0; index < components.Length; index++)
                {
                    _hoverSoundKey = ReadHoverSoundKey(components[index]);
                    if (_hoverSoundKey.Length > 0)
                    {
                        return;
                    }
                }
            }
        }

        private static string ReadHoverSoundKey(Component component)
        {
            string[] fields = new string[] { "_hoverSoundData", "_hoverSound" };
            for (int index = 0; index < fields.Length; index++)
            {
                string key = ReadPropertyString(GetFieldValue(component, fields[index]), "Key");
                if (key.Length > 0)
                {
                    return key;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Plays the object's own hover sound data first, then the cached key. Returns whether a
        /// play call went through.
        /// </summary>
        private bool PlayHoverSound(GameObject gameObject)
        {
            if (gameObject != null)
            {
                if (PlaySoundData(gameObject, "_hoverSoundData") || PlaySoundData(gameObject, "_hoverSound"))
                {
                    return true;
                }
            }
            if (_hoverSoundKey.Length > 0)
            {
                Type soundType = FindType("Mortal.Core.SoundManager");
                object manager = GetPropertyValue(soundType, "Instance");
                return InvokeMethod(manager, "PlaySound", _hoverSoundKey) != Missing.Value;
            }
            return false;
        }

        /// <summary>
        /// A key found here also becomes the cached fallback key for later objects without sound
        /// data.
        /// </summary>
        private bool PlaySoundData(GameObject gameObject, string fieldName)
        {
            Component[] components = gameObject != null ? gameObject.GetComponents<Component>() : new Component[0];
            for (int index = 0; index < components.Length; index++)
            {
                Component component = components[index];
                object data = GetFieldValue(component, fieldName);
                string key = ReadPropertyString(data, "Key");
                if (key.Length > 0)
                {
                    _hoverSoundKey = key;
                    Type soundType = FindType("Mortal.Core.SoundManager");
                    object manager = GetPropertyValue(soundType, "Instance");
                    object result = InvokeMethod(manager, "PlaySound", key);
                    return result != Missing.Value;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads Text before TMP text, searching inactive children too.
        /// </summary>
        private static string ReadButtonText(Button button)
        {
            if (button == null)
            {
                return string.Empty;
            }
            Text text = button.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }
            TMPro.TMP_Text tmp = button.GetComponentInChildren<TMPro.TMP_Text>(true);
            return tmp != null ? AccessibleText.Clean(tmp.text) : string.Empty;
        }

        private static string ReadVisibleTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        private static string ReadTextObject(object value)
        {
            Text text = value as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }
            TMPro.TMP_Text tmp = value as TMPro.TMP_Text;
            return tmp != null ? AccessibleText.Clean(tmp.text) : string.Empty;
        }

        /// <summary>
        /// Looks the key up through the static LocalizationManager's LocaleResolver. Empty when any
        /// step is missing.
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
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        private static int InvokeInt(object instance, string methodName)
        {
            object result = InvokeMethod(instance, methodName);
            return result is int ? (int)result : 0;
        }

        private static int ReadIntProperty(object instance, string propertyName)
        {
            object value = GetPropertyValue(instance, propertyName);
            return value is int ? (int)value : 0;
        }

        /// <summary>
        /// Accepts an int, or any value whose text parses as an int. Otherwise returns false with
        /// 0.
        /// </summary>
        private static bool TryReadIntProperty(object instance, string propertyName, out int result)
        {
            object value = GetPropertyValue(instance, propertyName);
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

        private static float ReadFloatProperty(object instance, string propertyName)
        {
            object value = GetPropertyValue(instance, propertyName);
            return value is float ? (float)value : 0f;
        }

        private static float ReadFloatField(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            return value is float ? (float)value : 0f;
        }

        /// <summary>
        /// Accepts float, double or int fields and converts them to float.
        /// </summary>
        private static bool TryReadFloatField(object instance, string fieldName, out float result)
        {
            object value = GetFieldValue(instance, fieldName);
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
            object value = GetPropertyValue(instance, propertyName);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        /// <summary>
        /// Reads a field by name on an instance or, when given a Type, a static field. It walks
        /// base types because private fields of base classes aren't returned from derived types.
        /// Any exception gives null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance as Type ?? (instance != null ? instance.GetType() : null);
            object target = instance is Type ? null : instance;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    try { return field.GetValue(target); } catch { return null; }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Sets instance fields only, walking base types. Returns true when the value was written.
        /// </summary>
        private static bool SetFieldValue(object instance, string fieldName, object value)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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
        /// Same lookup as GetFieldValue, for properties; a Type means a static property, and
        /// exceptions give null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type ?? (instance != null ? instance.GetType() : null);
            object target = instance is Type ? null : instance;
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null)
                {
                    try { return property.GetValue(target, null); } catch { return null; }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Returns Missing.Value when no method matches or the call throws, so a real null result,
        /// including from void methods, can still be told apart.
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
                    try { return method.Invoke(target, args); } catch { return Missing.Value; }
                }
                type = type.BaseType;
            }
            return Missing.Value;
        }

        /// <summary>
        /// Returns the first method with the given name, parameter count and runtime-compatible
        /// arguments. Null arguments match any parameter type.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string methodName, object[] args)
        {
            MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            for (int index = 0; index < methods.Length; index++)
            {
                MethodInfo method = methods[index];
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
                for (int parameterIndex = 0; parameterIndex < parameters.Length; parameterIndex++)
                {
                    if (args[parameterIndex] != null && !parameters[parameterIndex].ParameterType.IsInstanceOfType(args[parameterIndex]))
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
        /// Searches every loaded assembly and returns the first match.
        /// </summary>
        private static Type FindType(string fullName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int index = 0; index < assemblies.Length; index++)
            {
                Type type = assemblies[index].GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Visible means active in the hierarchy, with no active CanvasGroup on the object or an
        /// ancestor at alpha 0.01 or below.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }
            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int index = 0; index < groups.Length; index++)
            {
                CanvasGroup group = groups[index];
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This and the key helpers below each check both the legacy Input manager and the Input
        /// System keyboard.
        /// </summary>
        private static bool IsControlPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || (keyboard != null && (keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed));
        }

        private static bool IsShiftPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || (keyboard != null && (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed));
        }

        /// <summary>
        /// Checks Q, W, E and R in that order, so only the first one pressed this frame is
        /// returned.
        /// </summary>
        private static string ReadShiftSkillKey()
        {
            if (!IsShiftPressed())
            {
                return string.Empty;
            }
            Keyboard keyboard = Keyboard.current;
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

        private static bool IsHPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.H) || (keyboard != null && keyboard.hKey.wasPressedThisFrame);
        }

        private static bool IsVPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.V) || (keyboard != null && keyboard.vKey.wasPressedThisFrame);
        }

        private static bool IsTPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.T) || (keyboard != null && keyboard.tKey.wasPressedThisFrame);
        }

        private static bool IsUPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.U) || (keyboard != null && keyboard.uKey.wasPressedThisFrame);
        }

        private static bool IsGPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.G) || (keyboard != null && keyboard.gKey.wasPressedThisFrame);
        }

        private static bool IsFPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.F) || (keyboard != null && keyboard.fKey.wasPressedThisFrame);
        }

        private static bool IsMPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.M) || (keyboard != null && keyboard.mKey.wasPressedThisFrame);
        }

        private static bool IsYPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.Y) || (keyboard != null && keyboard.yKey.wasPressedThisFrame);
        }

        private static bool IsJPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.J) || (keyboard != null && keyboard.jKey.wasPressedThisFrame);
        }

        private static bool IsBackspacePressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.Backspace) || (keyboard != null && keyboard.backspaceKey.wasPressedThisFrame);
        }

        private static bool IsLeftPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.LeftArrow) || (keyboard != null && keyboard.leftArrowKey.wasPressedThisFrame);
        }

        private static bool IsRightPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.RightArrow) || (keyboard != null && keyboard.rightArrowKey.wasPressedThisFrame);
        }

        private static bool IsUpPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.UpArrow) || (keyboard != null && keyboard.upArrowKey.wasPressedThisFrame);
        }

        private static bool IsDownPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.DownArrow) || (keyboard != null && keyboard.downArrowKey.wasPressedThisFrame);
        }

        private static bool IsSpacePressed()
        {
            Keyboard keyboard = Keyboard.current;
            return Input.GetKeyDown(KeyCode.Space) || (keyboard != null && keyboard.spaceKey.wasPressedThisFrame);
        }

        /// <summary>
        /// Skips a message identical to the previous throttled one; any different message resets
        /// this.
        /// </summary>
        private void LogThrottled(string message)
        {
            if (message == _lastDiagnosticState)
            {
                return;
            }
            _lastDiagnosticState = message;
            Log(message);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("RealtimeBattleNavigator " + message);
        }

        /// <summary>
        /// Cleans the name and removes Unity's "(Clone)" suffix.
        /// </summary>
        private static string CleanObjectName(string name)
        {
            string clean = AccessibleText.Clean(name);
            return clean.Replace("(Clone)", string.Empty).Trim();
        }

        /// <summary>
        /// Formats Unity objects as "name#instanceId" for logs.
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
            return value != null ? value.GetType().FullName : "<null>";
        }

        private static string FormatVector(Vector3 value)
        {
            return value.x.ToString("0.00", CultureInfo.InvariantCulture) + "," + value.y.ToString("0.00", CultureInfo.InvariantCulture) + "," + value.z.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string FormatVector2(Vector2 value)
        {
            return value.x.ToString("0.00", CultureInfo.InvariantCulture) + "," + value.y.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the first 80 cleaned characters.
        /// </summary>
        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean.Length > 80 ? clean.Substring(0, 80) : clean;
        }

        /// <summary>
        /// One catalog entry. Dx, Dy and Distance are relative to the player and are refreshed by
        /// UpdateTargetPosition.
        /// </summary>
        private sealed class TargetInfo
        {
            public int Id;
            public GameObject GameObject;
            public Component Entity;
            public string Type;
            public string Name;
            public float Dx;
            public float Dy;
            public float Distance;
            public Component Character;
            public bool IsCharacter;
        }

        /// <summary>
        /// Per-side counts for the battle summary.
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
        /// A named group of items in the preparation panel.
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
        /// One preparation item; Target is null for text-only lines.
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
        /// One binding row or the save button. Position is the root's world position, captured once
        /// for sorting.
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
