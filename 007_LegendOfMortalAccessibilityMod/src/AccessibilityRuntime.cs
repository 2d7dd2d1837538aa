/*
 * Game hooks call into this static hub, and it turns game state into spoken text for an external
 * reader through files in the game root. Each public entry first checks the verification gate. It
 * then skips objects that a dedicated navigator owns, builds a SelectionDescription and either
 * overwrites the .event file with the latest announcement or appends a line to the .queue file.
 * TickPanelNavigation runs per frame behind a frame gate and gives input to the first active
 * navigator in a fixed order, with a system-menu probe ahead of all others. Static fields hold the
 * last story line, the duplicate windows for combat messages, the realtime damage scopes and the
 * system-menu priority flags, and Reset clears most of them together. Reflection helpers at the
 * end read game members by name, so a missing member usually yields empty text.
 */
namespace LegendOfMortalAccessibilityMod
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using UnityEngine;
    using UnityEngine.InputSystem;

    public static partial class AccessibilityRuntime
    {
        /// <summary>
        /// Only WriteDescription consults this filter. An immediate announcement is written only
        /// when TryGetAnnouncement accepts its key and text, while queued writes never pass through
        /// it.
        /// </summary>
        private static readonly SelectionAnnouncer Announcer = new SelectionAnnouncer();
        /// <summary>
        /// Attached to each opened panel in NotifyPanelOpen and ticked on every frame that gets
        /// past the exclusive navigators in TickPanelNavigation.
        /// </summary>
        private static readonly ReadOnlyTextNavigator ReadOnlyNavigator = new ReadOnlyTextNavigator();
        /// <summary>
        /// Attached together with the read-only navigator on panel open. Its IsStatusObject check
        /// silences NotifySelection without a diagnostic, and its IsActive flag blocks story input
        /// and the story HUD keys.
        /// </summary>
        private static readonly PlayerStatusNavigator StatusNavigator = new PlayerStatusNavigator();
        private static readonly StoryRecallNavigator RecallNavigator = new StoryRecallNavigator();
        private static readonly CharacterIntroNavigator CharacterIntroNavigator = new CharacterIntroNavigator();
        private static readonly DiceChoiceNavigator DiceChoiceNavigator = new DiceChoiceNavigator();
        private static readonly StoryChoiceNavigator StoryChoiceNavigator = new StoryChoiceNavigator();
        private static readonly ConfirmDialogNavigator ConfirmDialogNavigator = new ConfirmDialogNavigator();
        private static readonly GenericPopupNavigator GenericPopupNavigator = new GenericPopupNavigator();
        private static readonly LibraryLegendDetailNavigator LibraryLegendDetailNavigator = new LibraryLegendDetailNavigator();
        private static readonly LoadGameDeleteNavigator LoadGameDeleteNavigator = new LoadGameDeleteNavigator();
        private static readonly NormalEndingNavigator NormalEndingNavigator = new NormalEndingNavigator();
        private static readonly GameOverPageNavigator GameOverPageNavigator = new GameOverPageNavigator();
        private static readonly GameMenuNavigator GameMenuNavigator = new GameMenuNavigator();
        private static readonly FreePositionActionNavigator FreePositionActionNavigator = new FreePositionActionNavigator();
        private static readonly FateBonusNavigator FateBonusNavigator = new FateBonusNavigator();
        private static readonly ShopNavigator ShopNavigator = new ShopNavigator();
        private static readonly UpgradeForgeNavigator UpgradeForgeNavigator = new UpgradeForgeNavigator();
        private static readonly UpgradeDevelopNavigator UpgradeDevelopNavigator = new UpgradeDevelopNavigator();
        private static readonly MartialTrainingNavigator MartialTrainingNavigator = new MartialTrainingNavigator();
        private static readonly CombatIntroNavigator CombatIntroNavigator = new CombatIntroNavigator();
        private static readonly RealtimeBattleNavigator RealtimeBattleNavigator = new RealtimeBattleNavigator();
        private static readonly CombatStatusNavigator CombatStatusNavigator = new CombatStatusNavigator();
        private static readonly CombatNavigator CombatNavigator = new CombatNavigator();
        private static readonly PinballNavigator PinballNavigator = new PinballNavigator();
        /// <summary>
        /// Remembers which assist or support source fired and when. NotifyCombatDisplayHealth and
        /// NotifyCombatDisplayStamina then get text only while that entry is inside
        /// CombatAssistEffectWindowTicks.
        /// </summary>
        private static readonly CombatAssistEffectTracker CombatAssistEffectTracker = new CombatAssistEffectTracker();
        /// <summary>
        /// Consulted with Time.frameCount at the top of TickPanelNavigation; the body runs only
        /// when ShouldRun accepts the current frame.
        /// </summary>
        private static readonly RuntimeTickGate TickGate = new RuntimeTickGate();
        /// <summary>
        /// 50,000,000 ticks of 100 ns each is 5 seconds. After an assist action or support cast,
        /// health and stamina display changes are attributed to that source for this long.
        /// </summary>
        private const long CombatAssistEffectWindowTicks = 50000000L;
        /// <summary>
        /// 30,000,000 ticks is 3 seconds. A second game-over signal with the same win flag inside
        /// this window is treated as a duplicate.
        /// </summary>
        private const long CombatGameOverDuplicateWindowTicks = 30000000L;
        /// <summary>
        /// 5 seconds, passed to VerificationCheckPolicy as the interval that governs when
        /// IsRuntimeVerified probes again.
        /// </summary>
        private const long VerificationProbeTicks = 50000000L;
        /// <summary>
        /// Converted to ticks as 1000 × 10,000 = 10,000,000, which is 1 second after Escape or a
        /// root-menu signal during which the system-menu layers are probed first.
        /// </summary>
        private const int SystemMenuEscProbeWindowMs = 1000;
        /// <summary>
        /// The text the Y key repeats. It is set by plain story text, by position descriptions and
        /// by dialogue announcements.
        /// </summary>
        private static string _lastStoryText = string.Empty;
        /// <summary>
        /// A one-shot marker set by NotifyCharacterSayDialog. The identical line arriving next
        /// through NotifyStoryText is dropped once, so dialogue is not spoken twice.
        /// </summary>
        private static string _suppressNextStoryText = string.Empty;
        /// <summary>
        /// Time of the last accepted story HUD key, used by CanHandleHudKey to throttle key
        /// handling.
        /// </summary>
        private static long _lastHudKeyTicks;
        /// <summary>
        /// These two fields let LogStoryBlockDecision log only on a change of result, or at most
        /// once per second while the result stays the same.
        /// </summary>
        private static long _lastStoryBlockLogTicks;
        private static bool _lastStoryBlockResult;
        /// <summary>
        /// Cached output paths. An empty value is not cached, so the path is recomputed on the next
        /// call until the game root resolves.
        /// </summary>
        private static string _eventPath;
        private static string _queuePath;
        /// <summary>
        /// The navigator returned by AttachPanelNavigator for the last opened panel. It is dropped
        /// whenever a root menu becomes active.
        /// </summary>
        private static AccessibilityPanelNavigator _panelNavigator;
        private static TitleMenuNavigator _titleMenuNavigator;
        /// <summary>
        /// Off by default and after Reset; ToggleRealtimeDamageAnnouncement flips it.
        /// </summary>
        private static bool _realtimeDamageAnnouncementEnabled;
        /// <summary>
        /// Tracks nested and per-source scopes in which damage counts as player damage. The
        /// 300,000,000-tick argument equals 30 seconds, and its use lives in the tracker.
        /// </summary>
        private static readonly RealtimeBattleDamageTracker RealtimeDamageTracker = new RealtimeBattleDamageTracker(300000000L);
        /// <summary>
        /// Last queued combat runtime text and its time, used by QueueCombatRuntimeAnnouncement to
        /// drop identical text repeated within half a second.
        /// </summary>
        private static string _lastCombatRuntimeText = string.Empty;
        private static long _lastCombatRuntimeTicks;
        /// <summary>
        /// Marker for the last announced combat result, shared by NotifyCombatGameOver and
        /// ShouldSuppressCombatLogEntry.
        /// </summary>
        private static bool _hasRecentCombatGameOver;
        private static bool _recentCombatGameOverWin;
        private static long _recentCombatGameOverTicks;
        /// <summary>
        /// Verification cache. _verificationChecked says whether a probe has ever run, and
        /// _lastVerificationDiagnostic keeps the log from repeating an unchanged result.
        /// </summary>
        private static string _lastVerificationDiagnostic = string.Empty;
        private static bool _verificationChecked;
        private static bool _verificationVerified;
        private static long _lastVerificationCheckTicks;
        /// <summary>
        /// Time of the last navigation-priority diagnostic, which throttles those messages to one
        /// per second.
        /// </summary>
        private static long _lastNavigationPriorityDiagnosticTicks;
        /// <summary>
        /// _systemMenuPriorityActive and _rootMenuSignalActive keep the system-menu probe running
        /// after a menu claimed a frame. _systemMenuProbeUntilTicks is the end of the probe window
        /// that Escape or a root-menu signal opens, and 0 means no window.
        /// </summary>
        private static bool _systemMenuPriorityActive;
        private static bool _rootMenuSignalActive;
        private static long _systemMenuProbeUntilTicks;

        /// <summary>
        /// Announces a newly selected UI object unless a specialised navigator already speaks for
        /// it. Status objects are skipped silently, other owned objects leave a diagnostic, and
        /// anything else goes through UnitySelectionDescriber.DescribeObject into the immediate
        /// event file.
        /// </summary>
        public static void NotifySelection(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                if (StatusNavigator.IsStatusObject(instance))
                {
                    return;
                }

                // The first navigator that claims the object wins; the order only changes which
                // diagnostic text is logged. A navigator added to TickPanelNavigation that
                // announces its own objects needs a check here, and in the labelled overload, or
                // its selections will be spoken twice.
                if (GameMenuNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for game menu object.");
                    return;
                }

                if (GenericPopupNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for generic popup object.");
                    return;
                }

                if (LibraryLegendDetailNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for library legend detail object.");
                    return;
                }

                if (StoryChoiceNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for story choice object.");
                    return;
                }

                if (NormalEndingNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for normal ending object.");
                    return;
                }

                if (GameOverPageNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for game over page object.");
                    return;
                }

                if (ShopNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for shop object.");
                    return;
                }

                if (FateBonusNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for fate bonus object.");
                    return;
                }

                if (CombatNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for combat action object.");
                    return;
                }

                if (UpgradeForgeNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for upgrade forge object.");
                    return;
                }

                if (UpgradeDevelopNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for upgrade develop object.");
                    return;
                }

                if (MartialTrainingNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for martial training object.");
                    return;
                }

                if (PinballNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection suppressed for pinball object.");
                    return;
                }

                // A description can still be dropped later in WriteDescription when it is empty,
                // noisy or refused by the announcer.
                WriteDescription(UnitySelectionDescriber.DescribeObject(instance));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifySelection failed: " + exception.Message);
            }
        }

        /// <summary>
        /// The same ownership filter as the single-argument overload, in the same order. The two
        /// chains need to be kept in step. The fallback label and the control-value flag only
        /// matter to the describer once no navigator owns the object.
        /// </summary>
        public static void NotifySelection(object instance, string fallbackLabel, bool includeControlValue)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                if (StatusNavigator.IsStatusObject(instance))
                {
                    return;
                }

                if (GameMenuNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for game menu object.");
                    return;
                }

                if (GenericPopupNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for generic popup object.");
                    return;
                }

                if (LibraryLegendDetailNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for library legend detail object.");
                    return;
                }

                if (StoryChoiceNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for story choice object.");
                    return;
                }

                if (NormalEndingNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for normal ending object.");
                    return;
                }

                if (GameOverPageNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for game over page object.");
                    return;
                }

                if (ShopNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for shop object.");
                    return;
                }

                if (FateBonusNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for fate bonus object.");
                    return;
                }

                if (CombatNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for combat action object.");
                    return;
                }

                if (UpgradeForgeNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for upgrade forge object.");
                    return;
                }

                if (UpgradeDevelopNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for upgrade develop object.");
                    return;
                }

                if (MartialTrainingNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for martial training object.");
                    return;
                }

                if (PinballNavigator.OwnsObject(instance))
                {
                    WriteDiagnostic("NotifySelection with label suppressed for pinball object.");
                    return;
                }

                WriteDescription(UnitySelectionDescriber.DescribeObject(instance, fallbackLabel, includeControlValue));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifySelection with label failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Re-targets the per-panel navigators at a newly opened panel. The HUD component cache is
        /// invalidated first so the navigators attach against the current scene, and
        /// _panelNavigator is replaced even when the describer returns null.
        /// </summary>
        public static void NotifyPanelOpen(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                StoryHudReader.InvalidateActiveComponentCache();
                _panelNavigator = UnitySelectionDescriber.AttachPanelNavigator(instance);
                ReadOnlyNavigator.Attach(instance);
                StatusNavigator.Attach(instance);
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyPanelOpen failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Speaks a story line after cleaning and noise filtering. A line matching the dialogue
        /// marker is consumed silently; otherwise a position description takes precedence, and
        /// plain text is written with kind "story".
        /// </summary>
        public static void NotifyStoryText(string text)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string clean = AccessibleText.Clean(text);
                if (clean.Length == 0)
                {
                    return;
                }

                if (StoryNoiseFilter.ShouldSuppress(clean))
                {
                    WriteDiagnostic("NotifyStoryText suppressed noisy story text: " + Preview(clean));
                    return;
                }

                // Example: NotifyCharacterSayDialog(x, "Hello") sets the marker to "Hello". The
                // next NotifyStoryText("Hello") is dropped and clears the marker. A different line
                // leaves the marker in place until a matching line comes or another dialogue
                // replaces it.
                if (_suppressNextStoryText.Length > 0 && _suppressNextStoryText == clean)
                {
                    _suppressNextStoryText = string.Empty;
                    return;
                }

                // When the describer recognises the text as a position, its own text becomes the
                // repeatable line and goes out with the default "selection" kind instead of
                // "story".
                SelectionDescription positionDescription = UnitySelectionDescriber.DescribePositionForStoryText(clean);
                if (positionDescription != null && !positionDescription.IsEmpty)
                {
                    _lastStoryText = positionDescription.Text;
                    WriteDescription(positionDescription);
                    return;
                }

                _lastStoryText = clean;
                // The key is built from the text alone, so the announcer sees two identical story
                // lines as the same key.
                WriteDescription(new SelectionDescription("story:" + clean, clean), "story");
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyStoryText failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Announces a spoken line with its speaker name. Nothing is written, and no suppression
        /// marker is set, when either the speaker or the composed announcement is empty.
        /// </summary>
        public static void NotifyCharacterSayDialog(object instance, string text)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string clean = AccessibleText.Clean(text);
                string speaker = StoryHudReader.GetSpeakerName(instance);
                string announcement = StoryHudAnnouncement.Dialogue(speaker, clean);
                if (speaker.Length == 0 || announcement.Length == 0)
                {
                    return;
                }

                // Marks the raw line so that the same text, when the story pipeline also reports
                // it, is not announced a second time without the speaker.
                _suppressNextStoryText = clean;
                _lastStoryText = announcement;
                // A tick-based key makes every dialogue line distinct to the announcer, so a
                // repeated line is still spoken.
                WriteDescription(new SelectionDescription(
                    "character-story:" + DateTime.UtcNow.Ticks,
                    announcement), "story");
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyCharacterSayDialog failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Announces that a story choice menu opened. The HUD cache and the dice choice navigator
        /// are reset first so the new menu is read fresh, and a fixed prompt is used when the menu
        /// has none.
        /// </summary>
        public static void NotifyStoryMenuOpen(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                StoryHudReader.InvalidateActiveComponentCache();
                DiceChoiceNavigator.Reset();
                string prompt = StoryHudReader.GetChoicePrompt(instance);
                if (prompt.Length == 0)
                {
                    prompt = "你的抉择";
                }

                // The tick-suffixed key lets reopening the same menu announce again.
                WriteDescription(new SelectionDescription(
                    "story-choice:" + DateTime.UtcNow.Ticks,
                    prompt), "selection");
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyStoryMenuOpen failed: " + exception.Message);
            }
        }

        /// <summary>
        /// The per-frame driver. After the verification and frame gates, an optional system-menu
        /// probe may claim the frame. Otherwise navigators are ticked in a fixed order, and the
        /// first one whose Tick returns true ends the frame, so earlier entries shadow later ones.
        /// The finally block runs even when a navigator throws or the frame returns early.
        /// </summary>
        public static void TickPanelNavigation()
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                if (!TickGate.ShouldRun(Time.frameCount))
                {
                    return;
                }

                // This has to run before the probe check so that an Escape press in this frame
                // opens the window in the same tick.
                ArmSystemMenuProbeAfterEsc();
                // Confirm dialog, system menu and system-menu inner panel are tried in that order.
                // Each call to ChooseFirstActive passes a single candidate flag, so it only maps
                // that flag to its layer. Claiming a layer sets the priority flag, which keeps the
                // probe running on later frames.
                if (ShouldProbeSystemMenuPriority())
                {
                    // A pinball charge must not be released under the system menu.
                    PinballNavigator.Suspend();
                    bool recordConfirmActive = ConfirmDialogNavigator.Tick();
                    if (RuntimeNavigationPriority.ChooseFirstActive(
                        recordConfirmActive,
                        false,
                        false) == RuntimeNavigationLayer.Modal)
                    {
                        _systemMenuPriorityActive = true;
                        _rootMenuSignalActive = false;
                        LogNavigationPriority("ConfirmDialog preempts system and background navigators");
                        return;
                    }

                    // GameMenuNavigator.Tick is reached only when no confirm dialog claimed the
                    // frame, so the menu does not take input meant for the dialog.
                    bool systemMenuActive = GameMenuNavigator.Tick();
                    if (RuntimeNavigationPriority.ChooseFirstActive(
                        false,
                        systemMenuActive,
                        false) == RuntimeNavigationLayer.SystemMenu)
                    {
                        _systemMenuPriorityActive = true;
                        _rootMenuSignalActive = false;
                        LogNavigationPriority("SystemMenu preempts background navigators");
                        return;
                    }

                    // An open inner panel of the system menu, such as a load or settings page, is
                    // neither the menu root nor a dialog. Only the menu-related navigators in
                    // TickSystemMenuInnerNavigation run for it.
                    bool systemMenuInnerActive = GameMenuNavigator.IsInnerPanelActive();
                    if (RuntimeNavigationPriority.ChooseFirstActive(
                        false,
                        false,
                        systemMenuInnerActive,
                        false) == RuntimeNavigationLayer.SystemMenu)
                    {
                        _systemMenuPriorityActive = true;
                        _rootMenuSignalActive = false;
                        TickSystemMenuInnerNavigation();
                        LogNavigationPriority(
                            "SystemMenu inner panel preempts background navigators inner=" +
                            GameMenuNavigator.GetActiveInnerPanelName());
                        return;
                    }

                    // Logs the end of priority only when one of the flags was set, so that
                    // ordinary frames stay quiet.
                    if (_systemMenuPriorityActive || _rootMenuSignalActive)
                    {
                        LogNavigationPriority("SystemMenu priority ended");
                    }

                    // With the flags cleared, the next frame probes again only inside the Escape
                    // window or while a navigator reports itself active through
                    // ShouldProbeSystemMenuPriority.
                    _systemMenuPriorityActive = false;
                    _rootMenuSignalActive = false;
                }

                // Background chain: a navigator returning true owns the frame, and later
                // navigators, the panel navigators and the story HUD keys are skipped. Moving an
                // entry changes which screen wins when two report active at once.
                bool realtimeBattleActive = RealtimeBattleNavigator.Tick();
                if (realtimeBattleActive)
                {
                    return;
                }

                bool pinballActive = PinballNavigator.Tick();
                if (pinballActive)
                {
                    return;
                }

                bool recallActive = RecallNavigator.Tick();
                if (recallActive)
                {
                    return;
                }

                bool characterIntroActive = CharacterIntroNavigator.Tick();
                if (characterIntroActive)
                {
                    return;
                }

                bool diceChoiceActive = DiceChoiceNavigator.Tick();
                if (diceChoiceActive)
                {
                    return;
                }

                bool storyChoiceActive = StoryChoiceNavigator.Tick();
                if (storyChoiceActive)
                {
                    return;
                }

                bool popupActive = GenericPopupNavigator.Tick();
                if (popupActive)
                {
                    // The normal ending navigator is not ticked on frames the popup claims, so it
                    // is told here that the save confirm was shown.
                    if (GenericPopupNavigator.IsEndGameSaveConfirmActive)
                    {
                        NormalEndingNavigator.MarkRecordConfirmSeen();
                    }

                    return;
                }

                bool loadDeleteActive = LoadGameDeleteNavigator.Tick();
                if (loadDeleteActive)
                {
                    return;
                }

                bool legendDetailActive = LibraryLegendDetailNavigator.Tick();
                if (legendDetailActive)
                {
                    return;
                }

                bool normalEndingActive = NormalEndingNavigator.Tick();
                if (normalEndingActive)
                {
                    return;
                }

                bool gameOverActive = GameOverPageNavigator.Tick();
                if (gameOverActive)
                {
                    return;
                }

                bool fateBonusActive = FateBonusNavigator.Tick();
                if (fateBonusActive)
                {
                    return;
                }

                bool shopActive = ShopNavigator.Tick();
                if (shopActive)
                {
                    return;
                }

                bool upgradeDevelopActive = UpgradeDevelopNavigator.Tick();
                if (upgradeDevelopActive)
                {
                    return;
                }

                bool upgradeForgeActive = UpgradeForgeNavigator.Tick();
                if (upgradeForgeActive)
                {
                    return;
                }

                bool martialTrainingActive = MartialTrainingNavigator.Tick();
                if (martialTrainingActive)
                {
                    return;
                }

                bool freePositionActionActive = FreePositionActionNavigator.Tick();
                if (freePositionActionActive)
                {
                    return;
                }

                // The panel and title menu navigators do not end the frame. Execution continues to
                // the read-only, status and combat intro navigators, which also tick on every
                // frame that reaches this point.
                if (_panelNavigator != null && _panelNavigator.isActiveAndEnabled)
                {
                    _panelNavigator.Tick();
                }

                if (_titleMenuNavigator != null && _titleMenuNavigator.isActiveAndEnabled)
                {
                    _titleMenuNavigator.Tick();
                }

                ReadOnlyNavigator.Tick();
                StatusNavigator.Tick();
                CombatIntroNavigator.Tick();
                // Combat and combat status navigators are exclusive again, so the story HUD keys
                // are read only outside those screens.
                bool combatActive = CombatNavigator.Tick();
                if (combatActive)
                {
                    return;
                }

                bool combatStatusActive = CombatStatusNavigator.Tick();
                if (combatStatusActive)
                {
                    return;
                }

                // Reached only when no exclusive navigator claimed the frame.
                TickStoryHudKeys();
            }
            catch (Exception exception)
            {
                WriteDiagnostic("TickPanelNavigation failed: " + exception.Message);
            }
            finally
            {
                // After the navigators of this frame: a keyboard guard none of them renewed gives
                // its bindings back.
                NativeKeyboardInputGuard.ReleaseIfUnused();
            }
        }

        /// <summary>
        /// A reduced chain used while a system-menu inner panel is open: a popup first, then
        /// load-game delete, then the current panel navigator. Story and combat navigators cannot
        /// act underneath the menu.
        /// </summary>
        private static void TickSystemMenuInnerNavigation()
        {
            bool popupActive = GenericPopupNavigator.Tick();
            if (popupActive)
            {
                return;
            }

            bool loadDeleteActive = LoadGameDeleteNavigator.Tick();
            if (loadDeleteActive)
            {
                return;
            }

            if (_panelNavigator != null && _panelNavigator.isActiveAndEnabled)
            {
                _panelNavigator.Tick();
            }
        }

        /// <summary>
        /// Only the legacy Input manager is read for Escape here. A press sets the window to now
        /// plus 10,000,000 ticks; for example at tick T the probe stays armed until T + 10,000,000,
        /// one second later.
        /// </summary>
        private static void ArmSystemMenuProbeAfterEsc()
        {
            if (!Input.GetKeyDown(KeyCode.Escape))
            {
                return;
            }

            _systemMenuProbeUntilTicks = DateTime.UtcNow.Ticks +
                SystemMenuEscProbeWindowMs * 10000L;
            LogNavigationPriority("SystemMenu probe armed by Escape");
        }

        /// <summary>
        /// RuntimeNavigationPriority decides whether to probe, using the remembered priority flags,
        /// the navigators' own active flags and whether the Escape window is open. An expired
        /// window is reset to 0 only on a frame that does not need a probe, so a window that ends
        /// during an active menu is cleared after the menu closes.
        /// </summary>
        private static bool ShouldProbeSystemMenuPriority()
        {
            long nowTicks = DateTime.UtcNow.Ticks;
            bool escProbeActive = nowTicks <= _systemMenuProbeUntilTicks;
            bool shouldProbe = RuntimeNavigationPriority.ShouldProbeSystemMenuPriority(
                _systemMenuPriorityActive,
                GameMenuNavigator.IsActive,
                ConfirmDialogNavigator.IsActive,
                _rootMenuSignalActive,
                escProbeActive);
            if (!shouldProbe && _systemMenuProbeUntilTicks != 0 && nowTicks > _systemMenuProbeUntilTicks)
            {
                _systemMenuProbeUntilTicks = 0;
            }

            return shouldProbe;
        }

        /// <summary>
        /// Reads the instance's "_buttons" collection and "_currentIndex" field by name to describe
        /// the button now focused. The diagnostic logs the announced length, 0 when no description
        /// was built.
        /// </summary>
        public static void NotifyButtonNavigation(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                SelectionDescription description = UnitySelectionDescriber.DescribeIndexedNavigation(
                    instance,
                    "_buttons",
                    "_currentIndex");
                WriteDiagnostic("NotifyButtonNavigation instance=" + ObjectName(instance) +
                    " announced=" + (description == null ? 0 : description.Text.Length));
                WriteDescription(description);
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyButtonNavigation failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Same as NotifyButtonNavigation, using the "_toggleButtons" collection and the
        /// "_currentToggleIndex" field.
        /// </summary>
        public static void NotifyToggleNavigation(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                SelectionDescription description = UnitySelectionDescriber.DescribeIndexedNavigation(
                    instance,
                    "_toggleButtons",
                    "_currentToggleIndex");
                WriteDiagnostic("NotifyToggleNavigation instance=" + ObjectName(instance) +
                    " announced=" + (description == null ? 0 : description.Text.Length));
                WriteDescription(description);
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyToggleNavigation failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Signals that a root or system menu is showing. The panel navigator is dropped, both
        /// priority flags are set and a one-second probe window opens, so the next ticks give the
        /// menu precedence. The game menu navigator restarts and state "root" goes to the event
        /// file.
        /// </summary>
        public static void NotifyRootMenuActive()
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            _panelNavigator = null;
            _systemMenuPriorityActive = true;
            _rootMenuSignalActive = true;
            _systemMenuProbeUntilTicks = DateTime.UtcNow.Ticks + SystemMenuEscProbeWindowMs * 10000L;
            StoryHudReader.InvalidateActiveComponentCache();
            GameMenuNavigator.Reset();
            WriteDiagnostic("NotifyRootMenuActive invalidated active component cache.");
            WriteState("root");
        }

        /// <summary>
        /// Same as the parameterless overload, and also attaches a title menu navigator to the
        /// instance. This version runs inside a try block, so a failed attach becomes a diagnostic.
        /// </summary>
        public static void NotifyRootMenuActive(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                _panelNavigator = null;
                _titleMenuNavigator = UnitySelectionDescriber.AttachTitleMenuNavigator(instance);
                _systemMenuPriorityActive = true;
                _rootMenuSignalActive = true;
                _systemMenuProbeUntilTicks = DateTime.UtcNow.Ticks + SystemMenuEscProbeWindowMs * 10000L;
                StoryHudReader.InvalidateActiveComponentCache();
                GameMenuNavigator.Reset();
                WriteDiagnostic("NotifyRootMenuActive instance=" + ObjectName(instance) +
                    " invalidated active component cache.");
                WriteState("root");
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyRootMenuActive with instance failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Undoes the root-menu signal: it clears both priority flags and the probe window, drops
        /// the title menu navigator and writes state "inactive" to the event file.
        /// </summary>
        public static void NotifyRootMenuInactive()
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            StoryHudReader.InvalidateActiveComponentCache();
            GameMenuNavigator.Reset();
            _titleMenuNavigator = null;
            _systemMenuPriorityActive = false;
            _rootMenuSignalActive = false;
            _systemMenuProbeUntilTicks = 0;
            WriteDiagnostic("NotifyRootMenuInactive reset system menu navigation.");
            WriteState("inactive");
        }

        /// <summary>
        /// Stat changes are queued, not overwritten, so several changes in a row are all delivered.
        /// The key holds the time, the stat and the value, which makes each event unique.
        /// </summary>
        public static void NotifyStatModification(object stat, int addValue)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                // Falls back from the localized label to the StatType value and then to the Name
                // property; see ResolveStatLabel.
                string statName = ResolveStatLabel(stat);
                string text = ModificationAnnouncement.Build(statName, addValue);
                if (text.Length == 0)
                {
                    return;
                }

                WriteQueuedDescription(new SelectionDescription(
                    "stat-mod:" + DateTime.UtcNow.Ticks + ":" + statName + ":" + addValue,
                    text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyStatModification failed: " + exception.Message);
            }
        }

        /// <summary>
        /// The icon that shows the change is mapped back to a relationship entry in the player's
        /// relationship list to find its name. An empty label still reaches
        /// ModificationAnnouncement, which decides whether any text results.
        /// </summary>
        public static void NotifyRelationshipModification(object icon, int addValue)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string relationshipName = ResolveRelationshipLabel(icon);
                string text = ModificationAnnouncement.BuildRelationship(relationshipName, addValue);
                if (text.Length == 0)
                {
                    return;
                }

                WriteDiagnostic("NotifyRelationshipModification source=" + Preview(relationshipName) +
                    " icon=" + ObjectName(icon) + " value=" + addValue);
                WriteQueuedDescription(new SelectionDescription(
                    "relationship-mod:" + DateTime.UtcNow.Ticks + ":" + relationshipName + ":" + addValue,
                    text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyRelationshipModification failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Game messages are appended to the queue file so that a burst of messages keeps every
        /// line.
        /// </summary>
        public static void NotifyGameMessage(string message)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string clean = AccessibleText.Clean(message);
                if (clean.Length == 0)
                {
                    return;
                }

                WriteQueuedDescription(new SelectionDescription(
                    "game-message:" + DateTime.UtcNow.Ticks + ":" + clean,
                    clean));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyGameMessage failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Queues the combat result once. A second call with the same win flag within 3 seconds is
        /// only logged. Example: a win at T is announced, a win at T + 2 s is suppressed, and a win
        /// at T + 4 s, or a loss at T + 1 s, is announced and moves the marker.
        /// </summary>
        public static void NotifyCombatGameOver(bool win)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                long nowTicks = DateTime.UtcNow.Ticks;
                string text = CombatAnnouncementText.GameOver(win);
                if (IsRecentCombatGameOverDuplicate(win, nowTicks))
                {
                    WriteDiagnostic("NotifyCombatGameOver suppressed duplicate win=" + win +
                        " text=" + text);
                    return;
                }

                // The marker is set before queueing so that a combat log line for the same result,
                // checked through ShouldSuppressCombatLogEntry, is dropped.
                MarkRecentCombatGameOver(win, nowTicks);
                WriteDiagnostic("NotifyCombatGameOver win=" + win + " text=" + text);
                WriteQueuedDescription(new SelectionDescription(
                    "combat-game-over:" + DateTime.UtcNow.Ticks + ":" + win,
                    text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyCombatGameOver failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Combat display messages share the half-second identical-text filter in
        /// QueueCombatRuntimeAnnouncement with the other combat runtime announcements.
        /// </summary>
        public static void NotifyCombatDisplayMessage(string message)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string clean = AccessibleText.Clean(message);
                if (clean.Length == 0)
                {
                    return;
                }

                QueueCombatRuntimeAnnouncement(
                    "combat-display-message",
                    clean,
                    "NotifyCombatDisplayMessage message=" + Preview(clean));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyCombatDisplayMessage failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Announces a friend assist or support punch event. The tracker records the source name
        /// for 5 seconds so that health and stamina display changes that follow can be spoken as
        /// that source's effect.
        /// </summary>
        public static void NotifyCombatAssistAction(object action, object combatManager)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string sourceName;
                string text = BuildCombatAssistActionText(action, combatManager, out sourceName);
                if (text.Length == 0)
                {
                    WriteDiagnostic("NotifyCombatAssistAction skipped action=" +
                        ObjectName(action) + " manager=" + ObjectName(combatManager));
                    return;
                }

                // Begin runs before queueing, and only after text was built, so a skipped action
                // never opens an attribution window.
                CombatAssistEffectTracker.Begin(sourceName, DateTime.UtcNow.Ticks, CombatAssistEffectWindowTicks);
                QueueCombatRuntimeAnnouncement(
                    "combat-assist-action",
                    text,
                    "NotifyCombatAssistAction action=" + ObjectName(action) + " text=" + Preview(text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyCombatAssistAction failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Reads the support UI's Effect property, names it through localization and announces the
        /// cast. Like an assist action, it opens a 5-second attribution window in the tracker.
        /// </summary>
        public static void NotifyCombatSupportCast(object supportUi)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                object effect = GetPropertyValue(supportUi, "Effect");
                if (effect == null)
                {
                    WriteDiagnostic("NotifyCombatSupportCast skipped; effect missing ui=" + ObjectName(supportUi));
                    return;
                }

                string name = ResolveCombatEffectName(effect);
                string text = CombatAnnouncementText.Assist("支援发动", name);
                if (text.Length == 0)
                {
                    WriteDiagnostic("NotifyCombatSupportCast skipped ui=" + ObjectName(supportUi) +
                        " effect=" + ObjectName(effect));
                    return;
                }

                CombatAssistEffectTracker.Begin(name, DateTime.UtcNow.Ticks, CombatAssistEffectWindowTicks);
                QueueCombatRuntimeAnnouncement(
                    "combat-support-cast",
                    text,
                    "NotifyCombatSupportCast ui=" + ObjectName(supportUi) +
                        " effect=" + ObjectName(effect) + " text=" + Preview(text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyCombatSupportCast failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Speaks a health display change only while the tracker holds an active assist effect that
        /// matches this target's CharacterName. Outside that window BuildEffectIfActive returns
        /// empty text and nothing is queued.
        /// </summary>
        public static void NotifyCombatDisplayHealth(int health, object target)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string targetName = ReadStringMember(target, "CharacterName");
                string text = CombatAssistEffectTracker.BuildEffectIfActive(
                    targetName,
                    "health",
                    health,
                    DateTime.UtcNow.Ticks,
                    CombatAssistEffectWindowTicks);
                if (text.Length == 0)
                {
                    return;
                }

                QueueCombatRuntimeAnnouncement(
                    "combat-assist-health",
                    text,
                    "NotifyCombatDisplayHealth target=" + ObjectName(target) +
                        " value=" + health + " text=" + Preview(text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyCombatDisplayHealth failed: " + exception.Message);
            }
        }

        /// <summary>
        /// The stamina counterpart of NotifyCombatDisplayHealth, with the same tracker window and
        /// the same duplicate filter.
        /// </summary>
        public static void NotifyCombatDisplayStamina(int stamina, object target)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string targetName = ReadStringMember(target, "CharacterName");
                string text = CombatAssistEffectTracker.BuildEffectIfActive(
                    targetName,
                    "stamina",
                    stamina,
                    DateTime.UtcNow.Ticks,
                    CombatAssistEffectWindowTicks);
                if (text.Length == 0)
                {
                    return;
                }

                QueueCombatRuntimeAnnouncement(
                    "combat-assist-stamina",
                    text,
                    "NotifyCombatDisplayStamina target=" + ObjectName(target) +
                        " value=" + stamina + " text=" + Preview(text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyCombatDisplayStamina failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the new setting. When unverified it returns false without changing anything.
        /// </summary>
        public static bool ToggleRealtimeDamageAnnouncement()
        {
            if (!IsRuntimeVerified()) {
                return false;
            }

            _realtimeDamageAnnouncementEnabled = !_realtimeDamageAnnouncementEnabled;
            WriteDiagnostic("Realtime damage announcement toggled enabled=" + _realtimeDamageAnnouncementEnabled);
            return _realtimeDamageAnnouncementEnabled;
        }

        /// <summary>
        /// Opens an unscoped player-damage section and raises the tracker's depth. It is meant to
        /// pair with EndRealtimePlayerDamage; the log shows the depth after each step.
        /// </summary>
        public static void BeginRealtimePlayerDamage()
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            RealtimeDamageTracker.BeginUnscoped();
            WriteDiagnostic("Realtime player damage begin depth=" + RealtimeDamageTracker.Depth);
        }

        public static void EndRealtimePlayerDamage()
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            bool ended = RealtimeDamageTracker.EndUnscoped();
            WriteDiagnostic("Realtime player damage end ended=" + ended + " depth=" + RealtimeDamageTracker.Depth);
        }

        /// <summary>
        /// Opens a scope only for weapons whose owning entity is of type Player. The scope is keyed
        /// by the object's runtime id, so the matching end call has to pass the same object.
        /// </summary>
        public static void BeginRealtimePlayerDamageIfPlayerMeleeWeapon(object source)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            if (!IsRealtimePlayerMeleeWeapon(source))
            {
                return;
            }

            int sourceId;
            if (!TryGetRuntimeObjectId(source, out sourceId))
            {
                WriteDiagnostic("Realtime player melee damage begin skipped; source missing id.");
                return;
            }

            // The source is marked first, which also prunes expired marks, and then the owned
            // scope for its id is opened.
            MarkRealtimePlayerDamageSource(source);
            RealtimeDamageTracker.TryBeginOwnedScope(sourceId, DateTime.UtcNow.Ticks);
            WriteDiagnostic("Realtime player melee damage begin source=" + ObjectName(source) +
                " id=" + sourceId + " depth=" + RealtimeDamageTracker.Depth);
        }

        /// <summary>
        /// Unlike the begin call, this does not check the player type; any object whose id has an
        /// owned scope closes it. A log line is written only when a scope actually ended.
        /// </summary>
        public static void EndRealtimePlayerDamageIfPlayerMeleeWeapon(object source)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            int sourceId;
            if (!TryGetRuntimeObjectId(source, out sourceId))
            {
                WriteDiagnostic("Realtime player melee damage end skipped; source missing id.");
                return;
            }

            bool ended = RealtimeDamageTracker.EndOwnedScope(sourceId);
            if (ended)
            {
                WriteDiagnostic("Realtime player melee damage end source=" + ObjectName(source) +
                    " id=" + sourceId + " depth=" + RealtimeDamageTracker.Depth);
            }
        }

        /// <summary>
        /// Opens a scope only when the tracker's TryBeginOwnedScope accepts this id; the acceptance
        /// rule lives in the tracker. Objects without an id are ignored silently.
        /// </summary>
        public static void BeginRealtimePlayerDamageIfOwned(object source)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            int sourceId;
            if (!TryGetRuntimeObjectId(source, out sourceId))
            {
                return;
            }

            if (!RealtimeDamageTracker.TryBeginOwnedScope(sourceId, DateTime.UtcNow.Ticks))
            {
                return;
            }

            WriteDiagnostic("Realtime owned player damage begin source=" + ObjectName(source) +
                " id=" + sourceId + " depth=" + RealtimeDamageTracker.Depth);
        }

        public static void EndRealtimePlayerDamageIfOwned(object source)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            int sourceId;
            if (!TryGetRuntimeObjectId(source, out sourceId))
            {
                return;
            }

            bool ended = RealtimeDamageTracker.EndOwnedScope(sourceId);
            if (ended)
            {
                WriteDiagnostic("Realtime owned player damage end source=" + ObjectName(source) +
                    " id=" + sourceId + " depth=" + RealtimeDamageTracker.Depth);
            }
        }

        /// <summary>
        /// Records the source id as a player damage source at the current time. Expired marks are
        /// cleaned up first, and the number removed is logged.
        /// </summary>
        public static void MarkRealtimePlayerDamageSource(object source)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            int sourceId;
            if (!TryGetRuntimeObjectId(source, out sourceId))
            {
                WriteDiagnostic("Realtime player damage mark skipped; source missing.");
                return;
            }

            long ticks = DateTime.UtcNow.Ticks;
            int cleaned = RealtimeDamageTracker.Cleanup(ticks);
            if (cleaned > 0)
            {
                WriteDiagnostic("Realtime player damage sources cleaned count=" + cleaned +
                    " remaining=" + RealtimeDamageTracker.SourceCount);
            }

            RealtimeDamageTracker.MarkSource(sourceId, ticks);
            WriteDiagnostic("Realtime player damage source marked source=" + ObjectName(source) +
                " id=" + sourceId + " depth=" + RealtimeDamageTracker.Depth +
                " sources=" + RealtimeDamageTracker.SourceCount);
        }

        /// <summary>
        /// Marks the source only while IsPlayerDamageActive reports an open player-damage scope or
        /// depth, and otherwise returns silently.
        /// </summary>
        public static void MarkRealtimePlayerDamageSourceIfActive(object source)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            if (!RealtimeDamageTracker.IsPlayerDamageActive)
            {
                return;
            }

            MarkRealtimePlayerDamageSource(source);
        }

        /// <summary>
        /// Removes the mark for this id and closes any scopes it still owns. The result is logged
        /// only when something was marked or closed.
        /// </summary>
        public static void ClearRealtimePlayerDamageSource(object source)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            int sourceId;
            if (!TryGetRuntimeObjectId(source, out sourceId))
            {
                WriteDiagnostic("Realtime player damage source clear skipped; source missing.");
                return;
            }

            // The mark is read before ClearSource, because afterwards it would be gone and the log
            // condition could not tell whether anything changed.
            bool wasMarked = RealtimeDamageTracker.IsMarked(sourceId, DateTime.UtcNow.Ticks);
            int closedScopes = RealtimeDamageTracker.ClearSource(sourceId);
            if (wasMarked || closedScopes > 0)
            {
                WriteDiagnostic("Realtime player damage source cleared source=" + ObjectName(source) +
                    " id=" + sourceId + " closedScopes=" + closedScopes +
                    " depth=" + RealtimeDamageTracker.Depth +
                    " sources=" + RealtimeDamageTracker.SourceCount);
            }
        }

        /// <summary>
        /// Three gates in order: the damage value must produce text, player damage must be active
        /// in the tracker, and the toggle must be on. Passing hits are written to the event file
        /// right away, not queued, and the tick key keeps equal values from being merged by the
        /// announcer.
        /// </summary>
        public static void NotifyRealtimePlayerDamage(object target, int damage)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string text = RealtimeBattleText.DamageValue(damage);
                if (text.Length == 0)
                {
                    WriteDiagnostic("Realtime player damage skipped invalid damage=" + damage +
                        " target=" + ObjectName(target));
                    return;
                }

                if (!RealtimeDamageTracker.IsPlayerDamageActive)
                {
                    WriteDiagnostic("Realtime player damage skipped outside player source damage=" +
                        damage + " target=" + ObjectName(target));
                    return;
                }

                if (!_realtimeDamageAnnouncementEnabled)
                {
                    WriteDiagnostic("Realtime player damage skipped disabled damage=" +
                        damage + " target=" + ObjectName(target));
                    return;
                }

                WriteDiagnostic("Realtime player damage announce damage=" + damage +
                    " target=" + ObjectName(target) + " depth=" + RealtimeDamageTracker.Depth);
                WriteDescription(new SelectionDescription(
                    "realtime-player-damage:" + DateTime.UtcNow.Ticks + ":" + damage,
                    text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyRealtimePlayerDamage failed: " + exception.Message);
            }
        }

        /// <summary>
        /// A sub panel opening over the title reports "inactive", and its closing reports "root"
        /// again.
        /// </summary>
        public static void NotifyTitleSubPanelState(bool show)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            WriteState(show ? "inactive" : "root");
        }

        /// <summary>
        /// Clears navigator and announcement state, for example on a scene change. It runs without
        /// the verification gate, and the verification cache and the cached file paths survive it.
        /// </summary>
        public static void Reset()
        {
            Announcer.Reset();
            TickGate.Reset();
            StoryHudReader.InvalidateActiveComponentCache();
            CharacterIntroNavigator.Reset();
            DiceChoiceNavigator.Reset();
            StoryChoiceNavigator.Reset();
            ConfirmDialogNavigator.Reset();
            GenericPopupNavigator.Reset();
            LibraryLegendDetailNavigator.Reset();
            NormalEndingNavigator.Reset();
            GameOverPageNavigator.Reset();
            GameMenuNavigator.Reset();
            FreePositionActionNavigator.Reset();
            FateBonusNavigator.Reset();
            ShopNavigator.Reset();
            UpgradeForgeNavigator.Reset();
            UpgradeDevelopNavigator.Reset();
            MartialTrainingNavigator.Reset();
            CombatIntroNavigator.Reset();
            RealtimeBattleNavigator.Reset();
            CombatStatusNavigator.Reset();
            CombatNavigator.Reset();
            PinballNavigator.Reset();
            _lastStoryText = string.Empty;
            _lastHudKeyTicks = 0;
            _lastCombatRuntimeText = string.Empty;
            _lastCombatRuntimeTicks = 0;
            _hasRecentCombatGameOver = false;
            _recentCombatGameOverWin = false;
            _recentCombatGameOverTicks = 0;
            CombatAssistEffectTracker.Reset();
            _realtimeDamageAnnouncementEnabled = false;
            RealtimeDamageTracker.Reset();
            _lastNavigationPriorityDiagnosticTicks = 0;
            _systemMenuPriorityActive = false;
            _rootMenuSignalActive = false;
            _systemMenuProbeUntilTicks = 0;
        }

        /// <summary>
        /// Lets other classes of the mod speak immediately with their own key, so the announcer's
        /// repeat filtering applies to that key.
        /// </summary>
        internal static void AnnounceReadOnly(string key, string text)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            WriteDescription(new SelectionDescription(key, text));
        }

        /// <summary>
        /// Lets other classes append to the queue file, which has no announcer filter; every call
        /// produces a line unless the text is empty or noisy.
        /// </summary>
        internal static void AnnounceQueued(string key, string text)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            WriteQueuedDescription(new SelectionDescription(key, text));
        }

        /// <summary>
        /// Called for combat log lines; it is not gated by verification. It returns true only when
        /// the text parses as a game-over result matching the marker left by NotifyCombatGameOver
        /// within 3 seconds, and it never sets the marker itself.
        /// </summary>
        internal static bool ShouldSuppressCombatLogEntry(string text)
        {
            bool win;
            if (!CombatAnnouncementText.TryGetGameOverResult(text, out win))
            {
                return false;
            }

            long nowTicks = DateTime.UtcNow.Ticks;
            if (!IsRecentCombatGameOverDuplicate(win, nowTicks))
            {
                return false;
            }

            WriteDiagnostic("Combat log suppressed duplicate game-over win=" + win +
                " text=" + Preview(text));
            return true;
        }

        private static void MarkRecentCombatGameOver(bool win, long ticks)
        {
            _hasRecentCombatGameOver = true;
            _recentCombatGameOverWin = win;
            _recentCombatGameOverTicks = ticks;
        }

        /// <summary>
        /// The "&gt;= 0" test keeps a marker stamped later than the current time from counting as
        /// recent. The window is inclusive: a gap of exactly 30,000,000 ticks still counts as a
        /// duplicate.
        /// </summary>
        private static bool IsRecentCombatGameOverDuplicate(bool win, long ticks)
        {
            return _hasRecentCombatGameOver &&
                _recentCombatGameOverWin == win &&
                ticks - _recentCombatGameOverTicks >= 0 &&
                ticks - _recentCombatGameOverTicks <= CombatGameOverDuplicateWindowTicks;
        }

        /// <summary>
        /// Tells the game hook whether story input should be held back because a mod navigator or
        /// the status panel is using the keys. It returns false when unverified or when a check
        /// throws, so a failure leaves the game's input alone.
        /// </summary>
        public static bool ShouldBlockStoryInput()
        {
            if (!IsRuntimeVerified()) {
                return false;
            }

            try
            {
                bool navigatorActive = StatusNavigator.IsActive;
                bool panelVisible = StoryHudReader.IsStatusPanelVisible();
                bool diceChoiceActive = DiceChoiceNavigator.ShouldBlockStoryInput();
                bool storyChoiceActive = StoryChoiceNavigator.IsActive;
                bool genericPopupActive = GenericPopupNavigator.IsActive;
                bool normalEndingRecordActive = NormalEndingNavigator.IsRecordActive;
                bool freePositionActionActive = FreePositionActionNavigator.IsActive;
                bool fateBonusActive = FateBonusNavigator.IsActive;
                bool shopActive = ShopNavigator.IsActive;
                bool upgradeForgeActive = UpgradeForgeNavigator.IsActive;
                bool upgradeDevelopActive = UpgradeDevelopNavigator.IsActive;
                bool martialTrainingActive = MartialTrainingNavigator.IsActive;
                bool block = navigatorActive ||
                    panelVisible ||
                    diceChoiceActive ||
                    storyChoiceActive ||
                    genericPopupActive ||
                    normalEndingRecordActive ||
                    freePositionActionActive ||
                    fateBonusActive ||
                    shopActive ||
                    upgradeForgeActive ||
                    upgradeDevelopActive ||
                    martialTrainingActive;
                // Logging is throttled inside LogStoryBlockDecision, because this check can run
                // every frame.
                LogStoryBlockDecision(
                    block,
                    navigatorActive,
                    panelVisible,
                    diceChoiceActive,
                    storyChoiceActive,
                    genericPopupActive,
                    normalEndingRecordActive,
                    freePositionActionActive,
                    fateBonusActive,
                    shopActive,
                    upgradeForgeActive,
                    upgradeDevelopActive,
                    martialTrainingActive);
                return block;
            }
            catch (Exception exception)
            {
                WriteDiagnostic("ShouldBlockStoryInput failed: " + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Handles the story HUD keys: T date, H status summary, Y repeat of the last story line,
        /// F1 help, J open status panel. Only the first matching key in that order is acted on per
        /// accepted frame.
        /// </summary>
        private static void TickStoryHudKeys()
        {
            if (StatusNavigator.IsActive)
            {
                return;
            }

            // J gets its own check before the throttle, so a press outside the story HUD is logged
            // without updating the throttle time.
            if (IsKeyDown(KeyCode.J) && !StoryHudReader.IsStoryHudActive())
            {
                WriteDiagnostic("Story HUD J ignored because story HUD is not active.");
                return;
            }

            // CanHandleHudKey also records the key time. When the HUD is inactive it is never
            // called, so the throttle is not consumed.
            if (!StoryHudReader.IsStoryHudActive() || !CanHandleHudKey())
            {
                return;
            }

            if (IsKeyDown(KeyCode.T))
            {
                AnnounceDirect("story-date", StoryHudReader.GetDateText());
                return;
            }

            if (IsKeyDown(KeyCode.H))
            {
                AnnounceDirect("story-status", StoryHudReader.GetStatusSummary());
                return;
            }

            if (IsKeyDown(KeyCode.Y))
            {
                // AnnounceDirect adds the time to the key, so a repeat request always gets past
                // the announcer even for identical text.
                AnnounceDirect("story-repeat", _lastStoryText);
                return;
            }

            if (IsKeyDown(KeyCode.F1))
            {
                AnnounceDirect("story-help", StoryHudAnnouncement.KeyHelp());
                return;
            }

            if (IsKeyDown(KeyCode.J))
            {
                WriteDiagnostic("Story HUD J detected; opening status panel.");
                OpenStatusPanel();
            }
        }

        /// <summary>
        /// 1,200,000 ticks is 120 ms. The time is updated only when one of the five HUD keys is
        /// down. Example: a key at T is accepted, a key at T + 100 ms is refused, and a key at T +
        /// 150 ms is accepted.
        /// </summary>
        private static bool CanHandleHudKey()
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastHudKeyTicks < 1200000L)
            {
                return false;
            }

            if (IsKeyDown(KeyCode.T) ||
                IsKeyDown(KeyCode.H) ||
                IsKeyDown(KeyCode.Y) ||
                IsKeyDown(KeyCode.F1) ||
                IsKeyDown(KeyCode.J))
            {
                _lastHudKeyTicks = now;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries click strategies in a fixed order: InputButton by action path, then InputButton by
        /// object name, then Button by object name, then Button by either spelling of the visible
        /// label. It stops at the first success. When all fail, it logs the visible candidates and
        /// speaks a failure message.
        /// </summary>
        private static void OpenStatusPanel()
        {
            if (StoryHudReader.IsStatusPanelVisible())
            {
                WriteDiagnostic("OpenStatusPanel skipped because status panel is already visible.");
                return;
            }

            if (StoryHudReader.ClickVisibleInputButton("Player/Status"))
            {
                WriteDiagnostic("OpenStatusPanel clicked InputButton action Player/Status. visibleAfterClick=" +
                    StoryHudReader.IsStatusPanelVisible());
                return;
            }

            if (StoryHudReader.ClickVisibleInputButton("Status"))
            {
                WriteDiagnostic("OpenStatusPanel clicked InputButton action Status. visibleAfterClick=" +
                    StoryHudReader.IsStatusPanelVisible());
                return;
            }

            if (StoryHudReader.ClickVisibleInputButtonByObjectName(
                "StatusButton",
                "PlayerStatus",
                "ToggleButton_Status"))
            {
                WriteDiagnostic("OpenStatusPanel clicked InputButton by object name. visibleAfterClick=" +
                    StoryHudReader.IsStatusPanelVisible());
                return;
            }

            if (StoryHudReader.ClickVisibleButtonByObjectName(
                "StatusButton",
                "PlayerStatus",
                "ToggleButton_Status"))
            {
                WriteDiagnostic("OpenStatusPanel clicked Button by object name. visibleAfterClick=" +
                    StoryHudReader.IsStatusPanelVisible());
                return;
            }

            if (StoryHudReader.ClickVisibleButton("状态") ||
                StoryHudReader.ClickVisibleButton("狀態"))
            {
                WriteDiagnostic("OpenStatusPanel clicked Button by visible status label. visibleAfterClick=" +
                    StoryHudReader.IsStatusPanelVisible());
                return;
            }

            WriteDiagnostic("OpenStatusPanel failed. " +
                StoryHudReader.DescribeVisibleButtonCandidates());
            WriteDescription(new SelectionDescription(
                "story-status-open-failed:" + DateTime.UtcNow.Ticks,
                "没有找到状态按钮"));
        }

        /// <summary>
        /// Checks the legacy Input manager first and then the new Input System keyboard. Only T, H,
        /// Y, J and F1 are mapped on the new system; any other key answers from the legacy manager
        /// alone.
        /// </summary>
        private static bool IsKeyDown(KeyCode key)
        {
            if (Input.GetKeyDown(key))
            {
                return true;
            }

            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return false;
            }

            if (key == KeyCode.T)
            {
                return keyboard.tKey.wasPressedThisFrame;
            }

            if (key == KeyCode.H)
            {
                return keyboard.hKey.wasPressedThisFrame;
            }

            if (key == KeyCode.Y)
            {
                return keyboard.yKey.wasPressedThisFrame;
            }

            if (key == KeyCode.J)
            {
                return keyboard.jKey.wasPressedThisFrame;
            }

            if (key == KeyCode.F1)
            {
                return keyboard.f1Key.wasPressedThisFrame;
            }

            return false;
        }

        /// <summary>
        /// Drops empty text after cleaning. The tick suffix makes every call a new key, so the
        /// announcer never treats it as a repeat.
        /// </summary>
        private static void AnnounceDirect(string key, string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return;
            }

            WriteDescription(new SelectionDescription(
                key + ":" + DateTime.UtcNow.Ticks,
                clean));
        }

        /// <summary>
        /// Walks up the base types because Type.GetField with these flags does not return private
        /// fields declared on a base class. The first field with the name wins, and a null instance
        /// yields null.
        /// </summary>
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

        private static void WriteDescription(SelectionDescription description)
        {
            WriteDescription(description, "selection");
        }

        /// <summary>
        /// The path of an immediate announcement: gate, empty check, noise filter, announcer, event
        /// path. The file is then overwritten with one line "ticks&lt;TAB&gt;kind&lt;TAB&gt;text"
        /// and no newline. Example: at tick 1000, kind "story" and text "A" give "1000\tstory\tA",
        /// which replaces whatever was there.
        /// </summary>
        private static void WriteDescription(SelectionDescription description, string kind)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            if (description == null || description.IsEmpty)
            {
                return;
            }

            if (StoryNoiseFilter.ShouldSuppress(description.Text))
            {
                WriteDiagnostic("WriteDescription suppressed noisy text kind=" + kind +
                    " key=" + Preview(description.Key) + " text=" + Preview(description.Text));
                return;
            }

            if (!Announcer.TryGetAnnouncement(description.Key, description.Text))
            {
                return;
            }

            string path = GetEventPath();
            if (path.Length == 0)
            {
                return;
            }

            WriteEvent(path, DateTime.UtcNow.Ticks + "\t" + AccessibleText.Clean(kind) + "\t" + description.Text);
        }

        /// <summary>
        /// Skips the announcer and appends "ticks&lt;TAB&gt;queued&lt;TAB&gt;text" plus a newline.
        /// Queued lines accumulate, whereas the event file only ever holds the latest line.
        /// </summary>
        private static void WriteQueuedDescription(SelectionDescription description)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            if (description == null || description.IsEmpty)
            {
                return;
            }

            if (StoryNoiseFilter.ShouldSuppress(description.Text))
            {
                WriteDiagnostic("WriteQueuedDescription suppressed noisy text key=" +
                    Preview(description.Key) + " text=" + Preview(description.Text));
                return;
            }

            string path = GetQueuePath();
            if (path.Length == 0)
            {
                return;
            }

            AppendEvent(path, DateTime.UtcNow.Ticks + "\tqueued\t" + description.Text + Environment.NewLine);
        }

        /// <summary>
        /// Uses the same event file as announcements, so a state line replaces the most recent
        /// announcement, and the next announcement replaces it in turn.
        /// </summary>
        private static void WriteState(string state)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            string path = GetEventPath();
            if (path.Length == 0)
            {
                return;
            }

            WriteEvent(path, DateTime.UtcNow.Ticks + "\tstate\t" + AccessibleText.Clean(state));
        }

        /// <summary>
        /// Truncates and writes the file with FileShare.ReadWrite so that a reader holding it open
        /// does not block the write. Four attempts are made with a 5 ms pause after each
        /// IOException. A fifth attempt runs outside any try, so its exception reaches the caller's
        /// catch.
        /// </summary>
        private static void WriteEvent(string path, string text)
        {
            for (int attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        writer.Write(text);
                    }

                    return;
                }
                catch (IOException)
                {
                    Thread.Sleep(5);
                }
            }

            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            {
                writer.Write(text);
            }
        }

        /// <summary>
        /// The appending twin of WriteEvent, with the same four retries and a final unguarded
        /// attempt, so queued lines are added to the file and never replace it.
        /// </summary>
        private static void AppendEvent(string path, string text)
        {
            for (int attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        writer.Write(text);
                    }

                    return;
                }
                catch (IOException)
                {
                    Thread.Sleep(5);
                }
            }

            using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            {
                writer.Write(text);
            }
        }

        /// <summary>
        /// Logs when the block result changes, or once per second while it stays the same. Example:
        /// true at T is logged, true at T + 0.5 s is skipped, false at T + 0.6 s is logged, and
        /// false at T + 1.7 s is logged again.
        /// </summary>
        private static void LogStoryBlockDecision(
            bool block,
            bool navigatorActive,
            bool panelVisible,
            bool diceChoiceActive,
            bool storyChoiceActive,
            bool genericPopupActive,
            bool normalEndingRecordActive,
            bool freePositionActionActive,
            bool fateBonusActive,
            bool shopActive,
            bool upgradeForgeActive,
            bool upgradeDevelopActive,
            bool martialTrainingActive)
        {
            long now = DateTime.UtcNow.Ticks;
            if (block == _lastStoryBlockResult && now - _lastStoryBlockLogTicks < 10000000L)
            {
                return;
            }

            _lastStoryBlockResult = block;
            _lastStoryBlockLogTicks = now;
            WriteDiagnostic(
                "ShouldBlockStoryInput block=" + block +
                " navigatorActive=" + navigatorActive +
                " panelVisible=" + panelVisible +
                " diceChoiceActive=" + diceChoiceActive +
                " storyChoiceActive=" + storyChoiceActive +
                " genericPopupActive=" + genericPopupActive +
                " normalEndingRecordActive=" + normalEndingRecordActive +
                " freePositionActionActive=" + freePositionActionActive +
                " fateBonusActive=" + fateBonusActive +
                " shopActive=" + shopActive +
                " upgradeForgeActive=" + upgradeForgeActive +
                " upgradeDevelopActive=" + upgradeDevelopActive +
                " martialTrainingActive=" + martialTrainingActive);
        }

        /// <summary>
        /// The one-second throttle covers all priority messages, so a different message within a
        /// second of the last one is dropped too.
        /// </summary>
        private static void LogNavigationPriority(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastNavigationPriorityDiagnosticTicks < 10000000L)
            {
                return;
            }

            _lastNavigationPriorityDiagnosticTicks = now;
            WriteDiagnostic("NavigationPriority " + message);
        }

        /// <summary>
        /// Drops identical cleaned text within 5,000,000 ticks (half a second), whatever its kind.
        /// Example: an assist text "A" at T followed by a display message "A" at T + 0.3 s is only
        /// logged; at T + 0.6 s it would be queued.
        /// </summary>
        private static void QueueCombatRuntimeAnnouncement(string kind, string text, string diagnostic)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return;
            }

            long ticks = DateTime.UtcNow.Ticks;
            if (clean == _lastCombatRuntimeText && ticks - _lastCombatRuntimeTicks < 5000000L)
            {
                WriteDiagnostic("Combat runtime announcement suppressed duplicate kind=" + kind +
                    " text=" + Preview(clean));
                return;
            }

            _lastCombatRuntimeText = clean;
            _lastCombatRuntimeTicks = ticks;
            WriteDiagnostic(diagnostic);
            WriteQueuedDescription(new SelectionDescription(kind + ":" + ticks + ":" + clean, clean));
        }

        /// <summary>
        /// Recognises two combat event types by their full type name. A relationship attack is
        /// announced only when the target's controller exists and is not dead, and it is named
        /// through the relationship data. A support punch needs a resolvable effect, and its name
        /// falls back to the _support object. Every other type returns empty text with an empty
        /// source name.
        /// </summary>
        private static string BuildCombatAssistActionText(object action, object combatManager, out string sourceName)
        {
            sourceName = string.Empty;
            Type type = action == null ? null : action.GetType();
            string typeName = type == null ? string.Empty : type.FullName;
            if (typeName == "Mortal.Combat.CombatEventActionRelationshipAttack")
            {
                if (!CanCombatEventTargetAct(action, combatManager))
                {
                    return string.Empty;
                }

                sourceName = ResolveRelationshipName(GetFieldValue(action, "_relationshipData"));
                return CombatAnnouncementText.Assist("好友助战", sourceName);
            }

            if (typeName == "Mortal.Combat.CombatEventActionPunchSupport")
            {
                object effect = ResolveCombatEventSupportEffect(action, combatManager);
                if (effect == null)
                {
                    return string.Empty;
                }

                sourceName = ResolveCombatEffectName(effect);
                if (sourceName.Length == 0)
                {
                    sourceName = ResolveCombatEffectName(GetFieldValue(action, "_support"));
                }

                return CombatAnnouncementText.Assist("支援发动", sourceName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks up the character's controller through the combat manager. A missing controller
        /// means the character cannot act, and an IsDead value that is not a bool counts as alive.
        /// </summary>
        private static bool CanCombatEventTargetAct(object action, object combatManager)
        {
            object character = GetFieldValue(action, "_character");
            object controller = InvokeMethod(combatManager, "GetActionController", new object[] { character });
            object isDead = GetPropertyValue(controller, "IsDead");
            return controller != null && !(isDead is bool && (bool)isDead);
        }

        /// <summary>
        /// The support's Key has to be non-empty. The effect is then fetched through the
        /// character's controller with GetEffect(key); a missing controller or effect gives null.
        /// </summary>
        private static object ResolveCombatEventSupportEffect(object action, object combatManager)
        {
            object character = GetFieldValue(action, "_character");
            object support = GetFieldValue(action, "_support");
            string key = ReadStringMember(support, "Key");
            if (key.Length == 0)
            {
                return null;
            }

            object controller = InvokeMethod(combatManager, "GetActionController", new object[] { character });
            return InvokeMethod(controller, "GetEffect", new object[] { key });
        }

        /// <summary>
        /// Looks up "CombatSkill/Name/" plus the effect key. When localization returns nothing or
        /// the key text itself, the raw key is used; an empty key gives empty text.
        /// </summary>
        private static string ResolveCombatEffectName(object effect)
        {
            string key = ReadStringMember(effect, "Key");
            if (key.Length == 0)
            {
                return string.Empty;
            }

            string name = ResolveLocalizedText("CombatSkill/Name/" + key);
            if (!IsResolvedLocalizedText(name, "CombatSkill/Name/" + key))
            {
                return key;
            }

            return name;
        }

        /// <summary>
        /// A resolver that cannot find a key may hand back the key itself or an empty string. Both
        /// count as unresolved after cleaning.
        /// </summary>
        private static bool IsResolvedLocalizedText(string text, string key)
        {
            string clean = AccessibleText.Clean(text);
            string localizationKey = AccessibleText.Clean(key);
            return clean.Length > 0 && clean != localizationKey;
        }

        /// <summary>
        /// Follows source.Character.Entity.CurrentType. The result is true only when the cleaned
        /// enum text equals "Player" ignoring case; any missing link returns false.
        /// </summary>
        private static bool IsRealtimePlayerMeleeWeapon(object source)
        {
            object character = GetPropertyValue(source, "Character");
            object entity = GetPropertyValue(character, "Entity");
            object currentType = GetPropertyValue(entity, "CurrentType");
            return currentType != null &&
                string.Equals(AccessibleText.Clean(currentType.ToString()), "Player", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reports whether the tracker still holds a current mark for the object's id; objects with
        /// no id are never marked.
        /// </summary>
        private static bool IsRealtimePlayerDamageSource(object source)
        {
            int sourceId;
            if (!TryGetRuntimeObjectId(source, out sourceId))
            {
                return false;
            }

            return RealtimeDamageTracker.IsMarked(sourceId, DateTime.UtcNow.Ticks);
        }

        private static void CleanupRealtimePlayerDamageSources()
        {
            int cleaned = RealtimeDamageTracker.Cleanup(DateTime.UtcNow.Ticks);
            if (cleaned > 0)
            {
                WriteDiagnostic("Realtime player damage sources cleaned count=" + cleaned +
                    " remaining=" + RealtimeDamageTracker.SourceCount);
            }
        }

        /// <summary>
        /// Unity objects use their instance id. Other objects use GetHashCode, so two distinct
        /// non-Unity objects can share an id. Unity's overloaded != treats a destroyed object as
        /// null, so a destroyed object falls through to the GetHashCode branch.
        /// </summary>
        private static bool TryGetRuntimeObjectId(object source, out int id)
        {
            UnityEngine.Object unityObject = source as UnityEngine.Object;
            if (unityObject != null)
            {
                id = unityObject.GetInstanceID();
                return true;
            }

            if (source != null)
            {
                id = source.GetHashCode();
                return true;
            }

            id = 0;
            return false;
        }

        /// <summary>
        /// Every public entry point calls this first. The policy decides from the cached state and
        /// the 5-second interval whether to probe again; otherwise the cached answer is returned. A
        /// probe builds fingerprints for this machine, looks for a verification file in the game
        /// root and validates it. A missing file means not verified. The diagnostic is logged on
        /// the first probe, on a change of result or when its text changes.
        /// </summary>
        private static bool IsRuntimeVerified()
        {
            long now = DateTime.UtcNow.Ticks;
            if (!VerificationCheckPolicy.ShouldRunRuntimeVerificationProbe(
                _verificationChecked,
                _verificationVerified,
                now,
                _lastVerificationCheckTicks,
                VerificationProbeTicks))
            {
                return _verificationVerified;
            }

            bool previous = _verificationVerified;
            bool wasChecked = _verificationChecked;
            _verificationChecked = true;
            _lastVerificationCheckTicks = now;

            string fingerprintDiagnostic;
            string[] currentFingerprints = VerificationGate.BuildCurrentMachineFingerprints(out fingerprintDiagnostic);
            string verificationFile = VerificationGate.FindVerificationFileInGameRoot(GetGameRoot());
            string reason;
            bool verified = false;
            if (verificationFile.Length == 0)
            {
                reason = "verification file missing";
            }
            else
            {
                verified = VerificationGate.TryValidateVerificationFile(
                    verificationFile,
                    currentFingerprints,
                    out reason);
            }

            _verificationVerified = verified;

            string diagnostic = "Verification gate verified=" + verified +
                " reason=" + reason +
                " file=" + verificationFile +
                " " + fingerprintDiagnostic;
            if (!wasChecked || previous != verified || diagnostic != _lastVerificationDiagnostic)
            {
                _lastVerificationDiagnostic = diagnostic;
                WriteDiagnostic(diagnostic);
            }

            return _verificationVerified;
        }

        /// <summary>
        /// Appends a line stamped with local time to a log in the game root and swallows every
        /// exception, so logging never breaks a hook. It is not behind the verification gate, so
        /// diagnostics still appear while unverified.
        /// </summary>
        internal static void WriteDiagnostic(string message)
        {
            try
            {
                string path = Path.Combine(
                    GetGameRoot(),
                    "LegendOfMortalAccessibilityRuntime.log");
                File.AppendAllText(
                    path,
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine,
                    Encoding.UTF8);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Built once from the game root. While the root is empty the empty path is returned and
        /// nothing is cached, so callers skip writing and try again on the next call.
        /// </summary>
        private static string GetEventPath()
        {
            if (!string.IsNullOrEmpty(_eventPath))
            {
                return _eventPath;
            }

            string root = GetGameRoot();
            _eventPath = root.Length > 0
                ? Path.Combine(root, "LegendOfMortalAccessibilityRuntime.event")
                : string.Empty;
            return _eventPath;
        }

        /// <summary>
        /// Same caching rule as GetEventPath, for the queue file that queued announcements append
        /// to.
        /// </summary>
        private static string GetQueuePath()
        {
            if (!string.IsNullOrEmpty(_queuePath))
            {
                return _queuePath;
            }

            string root = GetGameRoot();
            _queuePath = root.Length > 0
                ? Path.Combine(root, "LegendOfMortalAccessibilityRuntime.queue")
                : string.Empty;
            return _queuePath;
        }

        /// <summary>
        /// Order: the localized label from the stat's locale key, then the StatType value, then the
        /// Name property. Each step is cleaned, and the first non-empty one is used.
        /// </summary>
        private static string ResolveStatLabel(object stat)
        {
            if (stat == null)
            {
                return string.Empty;
            }

            string label = ResolveLocalizedStatLabel(stat);
            if (label.Length > 0)
            {
                return label;
            }

            object statType = GetPropertyValue(stat, "StatType");
            if (statType != null)
            {
                label = AccessibleText.Clean(statType.ToString());
                if (label.Length > 0)
                {
                    return label;
                }
            }

            object name = GetPropertyValue(stat, "Name");
            return name == null ? string.Empty : AccessibleText.Clean(name.ToString());
        }

        /// <summary>
        /// Reaches the static PlayerStatManagerData.Instance by passing the Type itself to
        /// GetPropertyValue, then reads the relationship list from the List property or else the
        /// _list field. It returns the name of the first entry whose icon matches and whose name is
        /// not empty.
        /// </summary>
        private static string ResolveRelationshipLabel(object icon)
        {
            if (icon == null)
            {
                return string.Empty;
            }

            object manager = GetPropertyValue(FindType("Mortal.Core.PlayerStatManagerData"), "Instance");
            object relationships = GetPropertyValue(manager, "Relationships");
            object list = GetPropertyValue(relationships, "List");
            if (list == null)
            {
                list = GetFieldValue(relationships, "_list");
            }

            IEnumerable relationshipList = list as IEnumerable;
            if (relationshipList == null)
            {
                return string.Empty;
            }

            foreach (object relationship in relationshipList)
            {
                if (relationship == null || !MatchesRelationshipIcon(relationship, icon))
                {
                    continue;
                }

                string name = ResolveRelationshipName(relationship);
                if (name.Length > 0)
                {
                    return name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// An icon counts as belonging to a relationship when any of its Icon, HeadIcon or Avatar
        /// properties is that object.
        /// </summary>
        private static bool MatchesRelationshipIcon(object relationship, object icon)
        {
            return SameUnityObject(GetPropertyValue(relationship, "Icon"), icon) ||
                SameUnityObject(GetPropertyValue(relationship, "HeadIcon"), icon) ||
                SameUnityObject(GetPropertyValue(relationship, "Avatar"), icon);
        }

        /// <summary>
        /// Reference equality covers non-Unity objects, and equal instance ids cover two references
        /// to the same Unity object. Two nulls are equal by reference, which is why
        /// ResolveRelationshipLabel rejects a null icon before matching.
        /// </summary>
        private static bool SameUnityObject(object left, object right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            UnityEngine.Object leftObject = left as UnityEngine.Object;
            UnityEngine.Object rightObject = right as UnityEngine.Object;
            return leftObject != null && rightObject != null && leftObject.GetInstanceID() == rightObject.GetInstanceID();
        }

        /// <summary>
        /// The relationship's Type enum is mapped through its StringValue attribute to a
        /// "Character/..." localization key. When that key does not resolve, the enum's ToString
        /// text is used instead.
        /// </summary>
        private static string ResolveRelationshipName(object relationship)
        {
            object type = GetPropertyValue(relationship, "Type");
            string stringValue = ResolveEnumStringValue(type);
            if (stringValue.Length > 0)
            {
                string localized = ResolveLocalizedText("Character/" + stringValue);
                if (localized.Length > 0 && localized != "Character/" + stringValue)
                {
                    return localized;
                }
            }

            return type == null ? string.Empty : AccessibleText.Clean(type.ToString());
        }

        /// <summary>
        /// Enum.GetName gives null for a value with no named member, which leads to empty text. The
        /// first attribute whose type name contains "StringValue" is read through Value, then
        /// StringValue, then _value, and the first non-empty result wins.
        /// </summary>
        private static string ResolveEnumStringValue(object enumValue)
        {
            if (enumValue == null)
            {
                return string.Empty;
            }

            Type enumType = enumValue.GetType();
            string enumName = Enum.GetName(enumType, enumValue);
            if (string.IsNullOrEmpty(enumName))
            {
                return string.Empty;
            }

            FieldInfo field = enumType.GetField(enumName);
            if (field == null)
            {
                return string.Empty;
            }

            object[] attributes = field.GetCustomAttributes(false);
            foreach (object attribute in attributes)
            {
                Type attributeType = attribute == null ? null : attribute.GetType();
                if (attributeType == null ||
                    attributeType.Name.IndexOf("StringValue", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                string value = ReadStringMember(attribute, "Value");
                if (value.Length == 0)
                {
                    value = ReadStringMember(attribute, "StringValue");
                }
                if (value.Length == 0)
                {
                    value = ReadStringMember(attribute, "_value");
                }
                if (value.Length > 0)
                {
                    return value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The property is tried before the field of the same name; the value's ToString is
        /// cleaned, and a missing member gives an empty string.
        /// </summary>
        private static string ReadStringMember(object instance, string memberName)
        {
            object value = GetPropertyValue(instance, memberName);
            if (value == null)
            {
                value = GetFieldValue(instance, memberName);
            }

            return value == null ? string.Empty : AccessibleText.Clean(value.ToString());
        }

        /// <summary>
        /// Passing a Type reads a static property, with a null target; passing an object reads an
        /// instance property. Base types are searched, and a getter that throws gives null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type;
            object target = null;
            if (type == null)
            {
                target = instance;
                type = instance == null ? null : instance.GetType();
            }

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
        /// The stat must have a GetLocaleKey method returning a non-empty string, and the game's
        /// LocalizationManager type must be loaded. Any exception gives an empty string.
        /// </summary>
        private static string ResolveLocalizedStatLabel(object stat)
        {
            try
            {
                object key = InvokeMethod(stat, "GetLocaleKey");
                string localKey = key as string;
                if (string.IsNullOrEmpty(localKey))
                {
                    return string.Empty;
                }

                Type localizationType = FindType("Mortal.Core.LocalizationManager");
                if (localizationType == null)
                {
                    return string.Empty;
                }

                return ResolveLocalizedText(localKey);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Calls LocalizationManager.Instance.LocaleResolver.GetString(key) by reflection. A
        /// missing manager, instance or resolver makes InvokeMethod return null and thus empty
        /// text, but an exception thrown by GetString itself reaches the caller.
        /// </summary>
        private static string ResolveLocalizedText(string key)
        {
            key = AccessibleText.Clean(key);
            if (key.Length == 0)
            {
                return string.Empty;
            }

            Type localizationType = FindType("Mortal.Core.LocalizationManager");
            if (localizationType == null)
            {
                return string.Empty;
            }

            object instance = GetPropertyValue(localizationType, "Instance");
            object resolver = GetPropertyValue(instance, "LocaleResolver");
            object value = InvokeMethod(resolver, "GetString", key);
            return value == null ? string.Empty : AccessibleText.Clean(value.ToString());
        }

        /// <summary>
        /// Cuts cleaned text to its first 32 characters for diagnostics.
        /// </summary>
        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean.Length <= 32 ? clean : clean.Substring(0, 32);
        }

        /// <summary>
        /// Unity objects appear as "name#instanceId" and other objects as their type's full name. A
        /// destroyed Unity object fails Unity's null check and is shown by type name.
        /// </summary>
        private static string ObjectName(object value)
        {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null)
            {
                return unityObject.name + "#" + unityObject.GetInstanceID();
            }

            return value == null ? string.Empty : value.GetType().FullName;
        }

        /// <summary>
        /// Searches every loaded assembly on each call, with no cache, and returns the first match;
        /// null when no assembly has the type.
        /// </summary>
        private static Type FindType(string fullName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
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
        /// A Type argument means a static call, with a null target. Otherwise the instance's type
        /// and its base types are searched for a matching method by name and argument count.
        /// Exceptions thrown by the invoked method propagate to the caller.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            Type type = instance as Type;
            object target = null;
            if (type == null)
            {
                target = instance;
                type = instance == null ? null : instance.GetType();
            }

            while (type != null)
            {
                MethodInfo method = FindMethod(type, methodName, args);
                if (method != null)
                {
                    return method.Invoke(target, args);
                }

                type = type.BaseType;
            }

            return null;
        }

        /// <summary>
        /// Returns the first method, in GetMethods order, with the right name and parameter count
        /// whose parameter types accept each non-null argument. Example: GetActionController(null)
        /// matches any one-parameter overload of that name, and the first one listed is used.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string methodName, object[] args)
        {
            MethodInfo[] methods = type.GetMethods(
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (MethodInfo method in methods)
            {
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

                bool matched = true;
                for (int i = 0; i < parameters.Length; i++)
                {
                    // A null argument cannot be checked against a parameter type, so it is taken
                    // as compatible with any parameter.
                    if (args[i] == null)
                    {
                        continue;
                    }

                    if (!parameters[i].ParameterType.IsInstanceOfType(args[i]))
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
        /// Application.dataPath points at the game's data folder, so its parent is the game root,
        /// where the log, event, queue and verification files live. When that lookup throws, the
        /// AppDomain base directory is used.
        /// </summary>
        private static string GetGameRoot()
        {
            try
            {
                DirectoryInfo dataDirectory = Directory.GetParent(Application.dataPath);
                return dataDirectory.FullName;
            }
            catch
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
    }
}
