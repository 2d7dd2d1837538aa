/*
 * Gives keyboard and screen-reader access to the end-of-game screens. Each Tick first looks for a
 * visible save-legend record panel and runs record mode if one is found; otherwise it looks for an
 * ending page and announces its title and description. Both modes cache the component they found,
 * rescan the scene at most every 300 ms, and re-read their content on their own 300 ms refresh
 * timer. Record mode keeps a cursor over the visible save slots plus a close button and copies
 * that cursor into the game's selection and hover handlers. A visible confirm-save panel stamps a
 * time that feeds a 400 ms submit block.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds all state for the two modes. The page fields and the record fields are cleared
    /// independently, so only one mode keeps an attached root at a time.
    /// </summary>
    internal sealed class NormalEndingNavigator
    {
        /// <summary>
        /// All three intervals are in milliseconds. The code multiplies them by
        /// TimeSpan.TicksPerMillisecond (10,000), so 300 ms becomes 3,000,000 ticks when compared
        /// with DateTime.UtcNow.Ticks.
        /// </summary>
        private const int ProbeIntervalMs = 300;
        private const int RefreshIntervalMs = 300;
        /// <summary>
        /// Window passed to NormalEndingText.ShouldBlockRecordSubmitAfterConfirm, measured from the
        /// last time a confirm-save panel was seen.
        /// </summary>
        private const int ConfirmSubmitBlockMs = 400;

        /// <summary>
        /// Rebuilt on every record refresh: visible save slots in array order, then the close
        /// button last if it is visible.
        /// </summary>
        private readonly List<RecordItem> _recordItems = new List<RecordItem>();

        private Component _pageController;
        private GameObject _pageRoot;
        /// <summary>
        /// Instance ID of the attached page root. Zero means no page is attached, which ResetPage
        /// relies on to decide whether to log.
        /// </summary>
        private int _pageRootId;
        /// <summary>
        /// Earliest tick at which FindPageController may scan the scene again. A cached controller
        /// bypasses this throttle.
        /// </summary>
        private long _nextPageProbeTicks;
        private long _nextPageRefreshTicks;
        /// <summary>
        /// Title and description joined by "|". An announcement is made only when this changes, so
        /// an unchanged page is spoken once.
        /// </summary>
        private string _lastPageSignature = string.Empty;

        private Component _recordOwner;
        private GameObject _recordRoot;
        private int _recordRootId;
        /// <summary>
        /// Cursor into _recordItems. -1 means no item; RefreshRecord clamps it to Count - 1, which
        /// also gives -1 when the list is empty.
        /// </summary>
        private int _recordIndex = -1;
        private string _recordPrompt = string.Empty;
        private long _nextRecordProbeTicks;
        private long _nextRecordRefreshTicks;
        /// <summary>
        /// Tick of the last confirm-save sighting. Zero means never, and Reset returns it to zero.
        /// </summary>
        private long _lastRecordConfirmTicks;
        /// <summary>
        /// Shared by every LogThrottled call, so one throttled message can hold back a different
        /// one.
        /// </summary>
        private long _lastDiagnosticTicks;

        /// <summary>
        /// True only while the stored record root exists and passes IsVisible. A record root that
        /// is cached but hidden counts as inactive.
        /// </summary>
        public bool IsRecordActive
        {
            get
            {
                return _recordRoot != null && IsVisible(_recordRoot);
            }
        }

        /// <summary>
        /// Accepts a GameObject or a Component. Returns true when the target is inside, equal to,
        /// or an ancestor of the visible record root, or failing that the visible page root.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject target = ResolveGameObject(instance);
            if (target == null)
            {
                return false;
            }
            if (_recordRoot != null && IsVisible(_recordRoot) && AreRelated(target.transform, _recordRoot.transform))
            {
                return true;
            }
            return _pageRoot != null && IsVisible(_pageRoot) && AreRelated(target.transform, _pageRoot.transform);
        }

        /// <summary>
        /// Record mode wins over page mode, and the page state is dropped whenever a record
        /// candidate exists. Returns false only when neither a record panel nor a page controller
        /// is found; every handled frame returns true.
        /// </summary>
        public bool Tick()
        {
            RecordCandidate record = FindRecordCandidate();
            if (record.IsValid)
            {
                ResetPage();
                return TickRecord(record);
            }

            ResetRecord();
            Component controller = FindPageController();
            if (controller == null)
            {
                ResetPage();
                return false;
            }
            return TickPage(controller);
        }

        /// <summary>
        /// Unlike ResetPage and ResetRecord alone, this also zeroes both probe timers so the next
        /// Tick scans immediately, and clears the confirm and diagnostic timestamps.
        /// </summary>
        public void Reset()
        {
            ResetPage();
            ResetRecord();
            _nextPageProbeTicks = 0;
            _nextRecordProbeTicks = 0;
            _lastRecordConfirmTicks = 0;
            _lastDiagnosticTicks = 0;
        }

        /// <summary>
        /// Logs only when this is the first sighting or more than 10,000,000 ticks (one second)
        /// have passed since the previous one. The timestamp is updated on every call, so a panel
        /// that stays visible keeps pushing the submit block forward while logging once.
        /// </summary>
        public void MarkRecordConfirmSeen()
        {
            long now = DateTime.UtcNow.Ticks;
            bool shouldLog = _lastRecordConfirmTicks == 0 || now - _lastRecordConfirmTicks > 10000000L;
            _lastRecordConfirmTicks = now;
            if (shouldLog)
            {
                Log("ConfirmSeen blockMs=" + ConfirmSubmitBlockMs);
            }
        }

        /// <summary>
        /// Attaches on a new root ID by clearing the signature and refresh timer so the new page is
        /// read at once. After that, content is checked at most every 300 ms.
        /// </summary>
        private bool TickPage(Component controller)
        {
            GameObject root = controller.gameObject;
            int id = root.GetInstanceID();
            if (id != _pageRootId)
            {
                _pageController = controller;
                _pageRoot = root;
                _pageRootId = id;
                _lastPageSignature = string.Empty;
                _nextPageRefreshTicks = 0;
                Log("AttachPage root=" + ObjectName(root) + " controller=" + controller.GetType().FullName + " ready=" + IsPageReady(controller));
            }

            long now = DateTime.UtcNow.Ticks;
            // Returning true while throttled still reports the page as handled.
            if (now < _nextPageRefreshTicks)
            {
                return true;
            }

            // The next refresh is scheduled before the readiness checks, so a page that is not
            // ready is polled again only after another 300 ms.
            _nextPageRefreshTicks = now + RefreshIntervalMs * TimeSpan.TicksPerMillisecond;
            if (!IsPageReady(controller))
            {
                LogThrottled("WaitPage root=" + ObjectName(root) +
                    " canvas=" + DescribeCanvasGroup(GetFieldValue(controller, "_canvasGroup") as CanvasGroup) +
                    " titleButtonCanvas=" + DescribeCanvasGroup(GetFieldValue(controller, "_titleButtonCanvas") as CanvasGroup));
                return true;
            }

            // Text is empty when both title and description clean to nothing. In that case it
            // keeps waiting and leaves the signature unchanged.
            PageContent content = BuildPageContent(controller);
            if (content.Text.Length == 0)
            {
                LogThrottled("WaitPageText root=" + ObjectName(root) + " title=" + Preview(content.Title) + " desc=" + Preview(content.Description));
                return true;
            }

            if (content.Signature != _lastPageSignature)
            {
                _lastPageSignature = content.Signature;
                Log("AnnouncePage root=" + ObjectName(root) + " title=" + Preview(content.Title) + " text=" + Preview(content.Text));
                // The key ends with the current ticks, so each announcement of a changed page
                // carries a distinct key.
                AccessibilityRuntime.AnnounceReadOnly("normal-ending-page:" + id + ":" + DateTime.UtcNow.Ticks, content.Text);
            }
            return true;
        }

        /// <summary>
        /// Attaches when the candidate root ID differs from the stored one. Content refreshes on
        /// attach or every 300 ms, then arrow and submit keys are handled. Always returns true so
        /// record mode claims the frame.
        /// </summary>
        private bool TickRecord(RecordCandidate candidate)
        {
            int id = candidate.Root.GetInstanceID();
            bool attached = id != _recordRootId;
            long now = DateTime.UtcNow.Ticks;
            if (attached || now >= _nextRecordRefreshTicks)
            {
                // Refresh runs before the new owner and root are stored, because it reads from the
                // candidate directly. The item list must be filled before the attach step syncs
                // and selects.
                RefreshRecord(candidate.Owner, candidate.Root);
                _nextRecordRefreshTicks = now + RefreshIntervalMs * TimeSpan.TicksPerMillisecond;
            }

            if (attached)
            {
                _recordOwner = candidate.Owner;
                _recordRoot = candidate.Root;
                _recordRootId = id;
                // Prefers whatever the game already has selected. Only when nothing matches does
                // the cursor fall back to the first item, or stay at -1 for an empty list.
                SyncRecordFromCurrentSelection();
                if (_recordIndex < 0)
                {
                    _recordIndex = _recordItems.Count > 0 ? 0 : -1;
                }
                SelectCurrentRecord();
                Log("AttachRecord root=" + ObjectName(candidate.Root) + " owner=" + ObjectName(candidate.Owner) + " prompt=" + Preview(_recordPrompt) +
                    " items=" + DescribeRecordItems() + " index=" + _recordIndex);
                // The attach announcement includes the prompt and slot position. Later moves speak
                // only the item label.
                AnnounceCurrentRecord(true);
            }

            LogThrottled("TickRecord root=" + ObjectName(candidate.Root) + " prompt=" + Preview(_recordPrompt) +
                " items=" + DescribeRecordItems() + " index=" + _recordIndex + " selected=" + CurrentSelectedObjectName());

            // Left and Up both move back; Right and Down both move forward. Each arrow press
            // returns at once, so a submit key in the same frame is ignored.
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                MoveRecord(-1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                MoveRecord(1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SubmitCurrentRecord();
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the prompt and item list from the owner's fields. Slots that are null or not
        /// visible are skipped, so item indices need not match the game's slot array indices.
        /// </summary>
        private void RefreshRecord(Component owner, GameObject root)
        {
            _recordPrompt = ReadPrompt(root);
            if (_recordPrompt.Length == 0)
            {
                // The fixed fallback is used only when no visible loose text is found under the
                // root.
                _recordPrompt = "记载活侠传故事";
            }

            _recordItems.Clear();
            // Read by name via reflection. Anything that is not an Array leaves the slot part of
            // the list empty.
            Array slots = GetFieldValue(owner, "_saveSlots") as Array;
            if (slots != null)
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    Component slot = slots.GetValue(i) as Component;
                    if (slot == null || slot.gameObject == null || !IsVisible(slot.gameObject))
                    {
                        continue;
                    }
                    Button button = GetFieldValue(slot, "_button") as Button;
                    string slotNumber = ReadSlotNumber(slot);
                    bool hasData = SlotHasData(slot);
                    string endingTitle = string.Empty;
                    string updateTime = string.Empty;
                    if (hasData)
                    {
                        // Only slots reporting data read the ending key and time. Empty slots pass
                        // empty strings to NormalEndingText.RecordSlot.
                        object data = GetFieldValue(slot, "_currentData");
                        string endKey = AccessibleText.Clean(GetFieldValue(data, "EndKey") as string);
                        endingTitle = ResolveEndingTitle(endKey);
                        updateTime = FormatLegendTime(GetFieldValue(data, "TimeTick"));
                    }
                    string label = NormalEndingText.RecordSlot(slotNumber, hasData, endingTitle, updateTime);
                    _recordItems.Add(new RecordItem(slot, button, label, false));
                }
            }

            // Added last with no slot panel and IsClose set. This keeps it out of the slot
            // numbering done by CurrentRecordPageIndex and RecordSlotCount.
            Button closeButton = GetCloseSaveLegendButton(owner);
            if (closeButton != null && closeButton.gameObject != null && IsVisible(closeButton.gameObject))
            {
                string closeLabel = ReadButtonLabel(closeButton, "关闭");
                _recordItems.Add(new RecordItem(null, closeButton, closeLabel, true));
            }
            // Keeps a cursor carried over from earlier refreshes inside the new list. Example: the
            // cursor is at 4, the list shrinks to 3 items, and the cursor becomes 2.
            if (_recordIndex >= _recordItems.Count)
            {
                _recordIndex = _recordItems.Count - 1;
            }
        }

        /// <summary>
        /// With an empty list the press only re-announces the prompt. Otherwise
        /// ConfirmDialogCursor.Move picks the new index, the game selection is updated, and just
        /// the label is spoken.
        /// </summary>
        private void MoveRecord(int direction)
        {
            if (_recordItems.Count == 0)
            {
                AnnounceCurrentRecord(true);
                return;
            }
            _recordIndex = ConfirmDialogCursor.Move(_recordIndex, direction, _recordItems.Count);
            SelectCurrentRecord();
            Log("MoveRecord direction=" + direction + " index=" + _recordIndex + " item=" + CurrentRecordLabel());
            AnnounceCurrentRecord(false);
        }

        /// <summary>
        /// The order is: the confirm cooldown check, then the index range check, then activation.
        /// Zeroing _nextRecordRefreshTicks afterwards forces the next tick to rebuild the list, so
        /// a saved slot's new label shows up.
        /// </summary>
        private void SubmitCurrentRecord()
        {
            long now = DateTime.UtcNow.Ticks;
            if (NormalEndingText.ShouldBlockRecordSubmitAfterConfirm(now, _lastRecordConfirmTicks, ConfirmSubmitBlockMs))
            {
                // The remaining time is the block end (last confirm + 400 ms in ticks) minus now,
                // divided back into milliseconds for the log.
                Log("SubmitRecord blocked by confirm cooldown remainMs=" + ((_lastRecordConfirmTicks + ConfirmSubmitBlockMs * TimeSpan.TicksPerMillisecond - now) / TimeSpan.TicksPerMillisecond) + " index=" + _recordIndex + " label=" + Preview(CurrentRecordLabel()));
                return;
            }
            if (_recordIndex < 0 || _recordIndex >= _recordItems.Count)
            {
                AnnounceCurrentRecord(true);
                return;
            }

            RecordItem item = _recordItems[_recordIndex];
            Log("SubmitRecord index=" + _recordIndex + " label=" + Preview(item.Label) + " close=" + item.IsClose + " slot=" + ObjectName(item.SlotPanel) + " button=" + ObjectName(item.Button));
            if (!item.IsClose && item.SlotPanel != null)
            {
                // Slots try the reflected OnPanelClick first. Only when no such parameterless
                // method exists, or it throws, is a pointer click sent to the button or, if there
                // is none, the panel.
                if (!TryInvokeMethod(item.SlotPanel, "OnPanelClick"))
                {
                    InvokePointerClick(item.Button != null ? item.Button.gameObject : item.SlotPanel.gameObject);
                }
            }
            else
            {
                // A close item with no button gets a null target, and InvokePointerClick then does
                // nothing.
                InvokePointerClick(item.Button != null ? item.Button.gameObject : null);
            }
            _nextRecordRefreshTicks = 0;
        }

        /// <summary>
        /// Copies the cursor into the game. Slots call their SelectButton and then the owner's
        /// OnHoverHandler with the slot's _slot field (cursor + 1 if unreadable). The close item
        /// selects its button and sends hover 0.
        /// </summary>
        private void SelectCurrentRecord()
        {
            if (_recordIndex < 0 || _recordIndex >= _recordItems.Count)
            {
                return;
            }
            RecordItem item = _recordItems[_recordIndex];
            if (!item.IsClose && item.SlotPanel != null)
            {
                InvokeMethod(item.SlotPanel, "SelectButton");
                int slot = ReadIntField(item.SlotPanel, "_slot", _recordIndex + 1);
                if (_recordOwner != null)
                {
                    InvokeMethod(_recordOwner, "OnHoverHandler", slot);
                }
                return;
            }

            if (item.Button != null)
            {
                item.Button.Select();
            }
            if (_recordOwner != null)
            {
                InvokeMethod(_recordOwner, "OnHoverHandler", 0);
            }
        }

        /// <summary>
        /// Matches the EventSystem's selected object against each item's button, then its slot
        /// panel. Either may be an ancestor or descendant of the other, and the first match wins.
        /// The cursor is left unchanged when nothing matches.
        /// </summary>
        private void SyncRecordFromCurrentSelection()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null)
            {
                return;
            }
            for (int i = 0; i < _recordItems.Count; i++)
            {
                RecordItem item = _recordItems[i];
                if (item.Button != null && item.Button.gameObject != null && AreRelated(selected.transform, item.Button.transform))
                {
                    _recordIndex = i;
                    return;
                }
                if (item.SlotPanel != null && item.SlotPanel.gameObject != null && AreRelated(selected.transform, item.SlotPanel.transform))
                {
                    _recordIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Out of range, it speaks only the prompt and only when asked. In range with the prompt,
        /// the text comes from NormalEndingText.RecordPage with a 1-based slot position and slot
        /// count. Example: items [slot, slot, slot, close] with cursor 1 pass position 2 of 3.
        /// </summary>
        private void AnnounceCurrentRecord(bool includePrompt)
        {
            if (_recordIndex < 0 || _recordIndex >= _recordItems.Count)
            {
                if (includePrompt && _recordPrompt.Length > 0)
                {
                    AccessibilityRuntime.AnnounceReadOnly("normal-ending-record:" + _recordRootId + ":prompt:" + DateTime.UtcNow.Ticks, _recordPrompt);
                }
                return;
            }

            string text = includePrompt ? NormalEndingText.RecordPage(_recordPrompt, _recordItems[_recordIndex].Label, CurrentRecordPageIndex(), RecordSlotCount()) : _recordItems[_recordIndex].Label;
            if (text.Length == 0)
            {
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly("normal-ending-record:" + _recordRootId + ":" + _recordIndex + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// A cached owner is re-checked every tick without throttling, so the save panel is
        /// followed closely once found. A fresh scene search runs at most every 300 ms and looks at
        /// the first active end-game panel.
        /// </summary>
        private RecordCandidate FindRecordCandidate()
        {
            if (_recordOwner != null && _recordOwner.gameObject != null)
            {
                GameObject currentSaveRoot = GetSaveLegendRoot(_recordOwner);
                // A visible confirm panel disqualifies the record screen, so the cursor and keys
                // stop acting while the game asks for confirmation.
                if (currentSaveRoot != null && IsVisible(currentSaveRoot) && !IsConfirmSavePanelVisible(_recordOwner))
                {
                    return new RecordCandidate(_recordOwner, currentSaveRoot);
                }
                if (IsConfirmSavePanelVisible(_recordOwner))
                {
                    MarkRecordConfirmSeen();
                }
            }
            // These are cleared before the probe, so a failed probe leaves no cached owner.
            // _recordRootId is not cleared here, so TickRecord still sees the same root as already
            // attached when it returns.
            _recordOwner = null;
            _recordRoot = null;

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextRecordProbeTicks)
            {
                return new RecordCandidate();
            }
            _nextRecordProbeTicks = now + ProbeIntervalMs * TimeSpan.TicksPerMillisecond;

            Component owner = StoryHudReader.FindFirstActiveComponent("Mortal.Core.EndGamePanel");
            GameObject saveRoot = GetSaveLegendRoot(owner);
            if (saveRoot == null || !IsVisible(saveRoot))
            {
                return new RecordCandidate();
            }
            if (IsConfirmSavePanelVisible(owner))
            {
                MarkRecordConfirmSeen();
                return new RecordCandidate();
            }
            _recordOwner = owner;
            _recordRoot = saveRoot;
            return new RecordCandidate(owner, saveRoot);
        }

        /// <summary>
        /// Reuses the cached controller while it still qualifies. Otherwise it probes at most every
        /// 300 ms, trying the end-game panel type before the end-game controller type.
        /// </summary>
        private Component FindPageController()
        {
            if (_pageController != null && _pageController.gameObject != null && IsPageCandidate(_pageController))
            {
                return _pageController;
            }
            _pageController = null;
            _pageRoot = null;

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextPageProbeTicks)
            {
                return null;
            }
            _nextPageProbeTicks = now + ProbeIntervalMs * TimeSpan.TicksPerMillisecond;

            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.EndGamePanel");
            if (IsPageCandidate(panel))
            {
                _pageController = panel;
                _pageRoot = panel.gameObject;
                return _pageController;
            }

            Component controller = StoryHudReader.FindFirstActiveComponent("Mortal.Core.EndGameController");
            if (IsPageCandidate(controller))
            {
                _pageController = controller;
                _pageRoot = controller.gameObject;
                return _pageController;
            }
            return null;
        }

        /// <summary>
        /// A panel qualifies only when both its save-legend and confirm panels are hidden and its
        /// canvas group alpha is above 0.1. This keeps page mode off the record screen. A
        /// controller qualifies whenever its object is visible.
        /// </summary>
        private static bool IsPageCandidate(Component controller)
        {
            if (controller == null || controller.gameObject == null || !IsVisible(controller.gameObject))
            {
                return false;
            }
            string typeName = controller.GetType().FullName;
            if (typeName == "Mortal.Core.EndGamePanel")
            {
                if (IsVisible(GetSaveLegendRoot(controller)) || IsConfirmSavePanelVisible(controller))
                {
                    return false;
                }
                CanvasGroup group = GetFieldValue(controller, "_canvasGroup") as CanvasGroup;
                return group != null && group.gameObject != null && group.gameObject.activeInHierarchy && group.alpha > 0.1f;
            }
            if (typeName == "Mortal.Core.EndGameController")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Readiness is stricter than candidacy. A panel needs alpha above 0.8, an interactable
        /// group, and both text fields faded in. A controller is ready when it has no
        /// _titleButtonCanvas value, or when that group is active, above 0.8 alpha and
        /// interactable.
        /// </summary>
        private static bool IsPageReady(Component controller)
        {
            string typeName = controller != null ? controller.GetType().FullName : string.Empty;
            if (typeName == "Mortal.Core.EndGamePanel")
            {
                CanvasGroup group = GetFieldValue(controller, "_canvasGroup") as CanvasGroup;
                bool visible = group != null && group.gameObject != null && group.gameObject.activeInHierarchy && group.alpha > 0.8f && group.interactable;
                if (!visible)
                {
                    return false;
                }
                return IsTextReady(GetFieldValue(controller, "_titleText")) && IsTextReady(GetFieldValue(controller, "_descText"));
            }

            CanvasGroup titleGroup = GetFieldValue(controller, "_titleButtonCanvas") as CanvasGroup;
            if (titleGroup == null)
            {
                return true;
            }
            return titleGroup.gameObject != null && titleGroup.gameObject.activeInHierarchy && titleGroup.alpha > 0.8f && titleGroup.interactable;
        }

        /// <summary>
        /// The signature uses the cleaned title and description even when
        /// NormalEndingText.EndingSummary would produce the same text, so any change in either
        /// field triggers a new announcement.
        /// </summary>
        private static PageContent BuildPageContent(Component controller)
        {
            string title = ReadTextObject(GetFieldValue(controller, "_titleText"));
            string description = ReadTextObject(GetFieldValue(controller, "_descText"));
            string text = NormalEndingText.EndingSummary(title, description);
            if (AccessibleText.Clean(title).Length == 0 && AccessibleText.Clean(description).Length == 0)
            {
                text = string.Empty;
            }
            return new PageContent(text, AccessibleText.Clean(title) + "|" + AccessibleText.Clean(description), title, description);
        }

        private static GameObject GetSaveLegendRoot(Component owner)
        {
            return ResolveGameObject(GetFieldValue(owner, "_saveLegendPanel"));
        }

        private static bool IsConfirmSavePanelVisible(Component owner)
        {
            GameObject confirmRoot = ResolveGameObject(GetFieldValue(owner, "_confirmSavePanel"));
            return confirmRoot != null && IsVisible(confirmRoot);
        }

        /// <summary>
        /// The field holds a wrapper component. Its _button field is preferred, with a Button on
        /// the wrapper's own object as the fallback.
        /// </summary>
        private static Button GetCloseSaveLegendButton(Component owner)
        {
            Component wrapper = GetFieldValue(owner, "_closeSaveLegendButton") as Component;
            Button result = GetFieldValue(wrapper, "_button") as Button;
            if (result != null)
            {
                return result;
            }
            return wrapper != null ? wrapper.GetComponent<Button>() : null;
        }

        /// <summary>
        /// Prefers a positive _slot field. Otherwise it takes the first child Text, including
        /// inactive ones, whose cleaned text parses as an integer, re-formatted so "03" becomes
        /// "3". Returns an empty string when neither is found.
        /// </summary>
        private static string ReadSlotNumber(Component slot)
        {
            int slotNumber = ReadIntField(slot, "_slot", 0);
            if (slotNumber > 0)
            {
                return slotNumber.ToString();
            }

            Text[] textComponents = slot != null ? slot.GetComponentsInChildren<Text>(true) : null;
            if (textComponents != null)
            {
                for (int i = 0; i < textComponents.Length; i++)
                {
                    string text = AccessibleText.Clean(textComponents[i].text);
                    int parsed;
                    if (int.TryParse(text, out parsed))
                    {
                        return parsed.ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A bool HasSaveData property decides when present. Otherwise any non-null _currentData
        /// counts as saved data.
        /// </summary>
        private static bool SlotHasData(Component slot)
        {
            object property = GetPropertyValue(slot, "HasSaveData");
            if (property is bool)
            {
                return (bool)property;
            }
            return GetFieldValue(slot, "_currentData") != null;
        }

        /// <summary>
        /// Follows library instance to EndGame manager to Get(endKey) by reflection. The result is
        /// the localized title if non-empty, else the data's Title property, else the raw key. A
        /// null anywhere in the chain before Get also ends up returning the key.
        /// </summary>
        private static string ResolveEndingTitle(string endKey)
        {
            if (AccessibleText.Clean(endKey).Length == 0)
            {
                return string.Empty;
            }

            Type librarySystem = FindType("Mortal.Core.LibrarySystem");
            object library = GetPropertyValue(librarySystem, "Instance");
            object manager = GetPropertyValue(library, "EndGame");
            object data = InvokeMethod(manager, "Get", endKey);
            if (data == null)
            {
                return endKey;
            }

            string titleKey = InvokeMethod(data, "GetTitleKey") as string;
            string localizedTitle = ResolveLocale(titleKey);
            if (AccessibleText.Clean(localizedTitle).Length > 0)
            {
                return localizedTitle;
            }

            object rawTitle = GetPropertyValue(data, "Title");
            return rawTitle != null ? AccessibleText.Clean(rawTitle.ToString()) : endKey;
        }

        /// <summary>
        /// Reflects the localization manager's LocaleResolver.GetString. Any missing link returns
        /// empty, which lets ResolveEndingTitle move to its next fallback.
        /// </summary>
        private static string ResolveLocale(string key)
        {
            string cleanKey = AccessibleText.Clean(key);
            if (cleanKey.Length == 0)
            {
                return string.Empty;
            }
            Type localization = FindType("Mortal.Core.LocalizationManager");
            object manager = GetPropertyValue(localization, "Instance");
            object resolver = GetPropertyValue(manager, "LocaleResolver");
            object value = InvokeMethod(resolver, "GetString", cleanKey);
            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        /// <summary>
        /// Treats the value as DateTime ticks. Zero or negative gives an empty string. A value that
        /// fails Convert.ToInt64 or is beyond DateTime's range throws and is caught, also giving an
        /// empty string.
        /// </summary>
        private static string FormatLegendTime(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                long ticks = Convert.ToInt64(value);
                if (ticks <= 0)
                {
                    return string.Empty;
                }
                DateTime time = new DateTime(ticks);
                // In a .NET custom format the "/" is the culture's date separator, so the exact
                // separator depends on the current culture.
                return time.ToString("yyyy/MM/dd HH:mm");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Collects visible uGUI and TextMeshPro texts under the root, skipping any inside a Button
        /// or a save slot panel so slot and button labels stay out of the prompt. It then orders
        /// them top-to-bottom and left-to-right and joins them with a full-width comma.
        /// </summary>
        private static string ReadPrompt(GameObject root)
        {
            List<TextBlock> blocks = new List<TextBlock>();
            Text[] uiTexts = root != null ? root.GetComponentsInChildren<Text>(true) : null;
            if (uiTexts != null)
            {
                for (int i = 0; i < uiTexts.Length; i++)
                {
                    Text text = uiTexts[i];
                    if (text == null || !IsVisible(text.gameObject) || IsUnderButton(text.gameObject) ||
                        IsUnderComponentType(text.gameObject, "Mortal.Core.SaveLegendSlotPanel"))
                    {
                        continue;
                    }
                    AddTextBlock(blocks, text.transform as RectTransform, text.text);
                }
            }

            TMPro.TMP_Text[] tmpTexts = root != null ? root.GetComponentsInChildren<TMPro.TMP_Text>(true) : null;
            if (tmpTexts != null)
            {
                for (int i = 0; i < tmpTexts.Length; i++)
                {
                    TMPro.TMP_Text text = tmpTexts[i];
                    if (text == null || !IsVisible(text.gameObject) || IsUnderButton(text.gameObject) ||
                        IsUnderComponentType(text.gameObject, "Mortal.Core.SaveLegendSlotPanel"))
                    {
                        continue;
                    }
                    AddTextBlock(blocks, text.transform as RectTransform, text.text);
                }
            }

            blocks.Sort(CompareTextBlock);
            List<string> lines = new List<string>();
            for (int i = 0; i < blocks.Count; i++)
            {
                string text = blocks[i].Text;
                // Skips close-glyph texts and exact duplicates, so the same caption under both
                // text systems is spoken once.
                if (text.Length == 0 || text == "X" || text == "×" || lines.Contains(text))
                {
                    continue;
                }
                lines.Add(text);
            }
            return string.Join("，", lines.ToArray());
        }

        /// <summary>
        /// Text is cleaned before its position is recorded, and blank results are dropped, so
        /// sorting only handles real content.
        /// </summary>
        private static void AddTextBlock(List<TextBlock> blocks, RectTransform rect, string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return;
            }
            Vector2 center = GetCenter(rect);
            blocks.Add(new TextBlock(clean, center.x, center.y));
        }

        /// <summary>
        /// A label equal to the object's own name counts as no label. Lookup then retries including
        /// inactive children. A close glyph "X" or "×", or an empty result, gives the fallback.
        /// </summary>
        private static string ReadButtonLabel(Button button, string fallback)
        {
            if (button == null || button.gameObject == null)
            {
                return fallback;
            }
            string label = UiTextReader.GetLabel(button != null ? button.gameObject : null);
            if (label == button.gameObject.name)
            {
                label = string.Empty;
            }
            if (label.Length == 0)
            {
                label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                if (label == button.gameObject.name)
                {
                    label = string.Empty;
                }
            }
            if (label == "X" || label == "×")
            {
                return fallback;
            }
            return label.Length > 0 ? label : fallback;
        }

        /// <summary>
        /// Empty text counts as ready, so a blank description does not hold up the page. Non-empty
        /// text must have colour alpha above 0.8. A value that is neither text type, including
        /// null, is ready.
        /// </summary>
        private static bool IsTextReady(object value)
        {
            Text uiText = value as Text;
            if (uiText != null)
            {
                return AccessibleText.Clean(uiText.text).Length == 0 || uiText.color.a > 0.8f;
            }
            TMPro.TMP_Text tmpText = value as TMPro.TMP_Text;
            return tmpText == null || AccessibleText.Clean(tmpText.text).Length == 0 || tmpText.color.a > 0.8f;
        }

        private static string ReadTextObject(object value)
        {
            Text uiText = value as Text;
            if (uiText != null)
            {
                return AccessibleText.Clean(uiText.text);
            }
            TMPro.TMP_Text tmpText = value as TMPro.TMP_Text;
            return tmpText != null ? AccessibleText.Clean(tmpText.text) : string.Empty;
        }

        /// <summary>
        /// Walks base types because a private field declared on a base class is not returned by
        /// GetField on the derived type. A null instance, a missing field, or a throwing read all
        /// give null.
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
        /// Passing a Type reads a static property with a null target. Passing an object reads from
        /// that object. Failures and missing properties give null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type;
            object target = null;
            if (type == null)
            {
                type = instance != null ? instance.GetType() : null;
                target = instance;
            }

            while (type != null)
            {
                // Static is included so a Type argument can reach singleton Instance properties.
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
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
        /// Matches by name and parameter count only, and invokes the first match found, starting at
        /// the most derived type. A null return means a void method, a null result, no match, or an
        /// exception, so callers cannot tell these apart.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] arguments)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method.Name != methodName || method.GetParameters().Length != arguments.Length)
                    {
                        continue;
                    }
                    try
                    {
                        return method.Invoke(instance, arguments);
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
        /// Same matching as InvokeMethod, but reports success. True means a matching method ran
        /// without throwing, whatever it returned.
        /// </summary>
        private static bool TryInvokeMethod(object instance, string methodName, params object[] arguments)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method.Name != methodName || method.GetParameters().Length != arguments.Length)
                    {
                        continue;
                    }
                    try
                    {
                        method.Invoke(instance, arguments);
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
        /// Returns the first loaded assembly that defines the full type name, or null. GetType is
        /// called with throwOnError false.
        /// </summary>
        private static Type FindType(string fullTypeName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                Type type = assemblies[i].GetType(fullTypeName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Convert.ToInt32 accepts boxed numbers and enums. A null value, a value it cannot
        /// convert, or an overflow falls back to the given default.
        /// </summary>
        private static int ReadIntField(object instance, string fieldName, int fallback)
        {
            object value = GetFieldValue(instance, fieldName);
            if (value == null)
            {
                return fallback;
            }
            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// With an EventSystem it sends a pointer-click event to the object's click handler. Only
        /// when no EventSystem exists does it invoke a Button's onClick directly.
        /// </summary>
        private static void InvokePointerClick(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                PointerEventData pointer = new PointerEventData(eventSystem);
                ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerClickHandler);
                return;
            }
            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }

        private static GameObject ResolveGameObject(object value)
        {
            GameObject gameObject = value as GameObject;
            if (gameObject != null)
            {
                return gameObject;
            }
            Component component = value as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// Requires activeInHierarchy. Any active CanvasGroup on the object or its ancestors with
        /// alpha at or below 0.01 makes it invisible, even if other groups are opaque.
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

        private static bool IsUnderButton(GameObject gameObject)
        {
            return gameObject != null && gameObject.GetComponentInParent<Button>() != null;
        }

        /// <summary>
        /// Checks the object itself and all its ancestors, including inactive components, comparing
        /// full type names as strings.
        /// </summary>
        private static bool IsUnderComponentType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return false;
            }
            Component[] components = gameObject.GetComponentsInParent<Component>(true);
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when either transform is the other or an ancestor of it.
        /// </summary>
        private static bool AreRelated(Transform left, Transform right)
        {
            return left != null && right != null && (IsChildOf(left, right) || IsChildOf(right, left));
        }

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
        /// Rows are ordered by descending world Y, so higher text comes first. Centres within 0.01
        /// in Y count as one row and are ordered by ascending X. Example: (100, 300) and (50,
        /// 300.005) share a row, so the one at X 50 comes first.
        /// </summary>
        private static int CompareTextBlock(TextBlock left, TextBlock right)
        {
            int row = right.CenterY.CompareTo(left.CenterY);
            if (Math.Abs(left.CenterY - right.CenterY) > 0.01f && row != 0)
            {
                return row;
            }
            return left.CenterX.CompareTo(right.CenterX);
        }

        /// <summary>
        /// Unity gives world corners bottom-left first and top-right third, so the midpoint of
        /// corners 0 and 2 is the rectangle's centre. A null transform sorts as the origin.
        /// </summary>
        private static Vector2 GetCenter(RectTransform transform)
        {
            if (transform == null)
            {
                return Vector2.zero;
            }
            Vector3[] corners = new Vector3[4];
            transform.GetWorldCorners(corners);
            return (corners[0] + corners[2]) * 0.5f;
        }

        private string CurrentRecordLabel()
        {
            if (_recordIndex < 0 || _recordIndex >= _recordItems.Count)
            {
                return string.Empty;
            }
            return _recordItems[_recordIndex].Label;
        }

        /// <summary>
        /// Returns the 1-based position among slot items, counting only non-close entries up to the
        /// cursor. The close item and out-of-range cursors give 0.
        /// </summary>
        private int CurrentRecordPageIndex()
        {
            if (_recordIndex < 0 || _recordIndex >= _recordItems.Count || _recordItems[_recordIndex].IsClose)
            {
                return 0;
            }

            int page = 0;
            for (int i = 0; i <= _recordIndex && i < _recordItems.Count; i++)
            {
                if (!_recordItems[i].IsClose)
                {
                    page++;
                }
            }
            return page;
        }

        private int RecordSlotCount()
        {
            int count = 0;
            for (int i = 0; i < _recordItems.Count; i++)
            {
                if (!_recordItems[i].IsClose)
                {
                    count++;
                }
            }
            return count;
        }

        private string DescribeRecordItems()
        {
            List<string> result = new List<string>();
            for (int i = 0; i < _recordItems.Count; i++)
            {
                RecordItem item = _recordItems[i];
                result.Add(i + ":" + Preview(item.Label) + " close=" + item.IsClose + " slot=" + ObjectName(item.SlotPanel) + " button=" + ObjectName(item.Button));
            }
            return string.Join(" | ", result.ToArray());
        }

        /// <summary>
        /// Logs only when a page root was attached (non-zero ID). It leaves the probe timer alone,
        /// so the next search still respects the 300 ms throttle.
        /// </summary>
        private void ResetPage()
        {
            if (_pageRootId != 0)
            {
                Log("ResetPage root=" + ObjectName(_pageRoot));
            }
            _pageController = null;
            _pageRoot = null;
            _pageRootId = 0;
            _lastPageSignature = string.Empty;
            _nextPageRefreshTicks = 0;
        }

        /// <summary>
        /// Clears the item list and sets the cursor back to -1. The probe timer and confirm
        /// timestamp survive, so a recent confirm still blocks submit after a reset here.
        /// </summary>
        private void ResetRecord()
        {
            if (_recordRootId != 0)
            {
                Log("ResetRecord root=" + ObjectName(_recordRoot));
            }
            _recordOwner = null;
            _recordRoot = null;
            _recordRootId = 0;
            _recordIndex = -1;
            _recordPrompt = string.Empty;
            _recordItems.Clear();
            _nextRecordRefreshTicks = 0;
        }

        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            // The message is dropped whenever RuntimeScanPolicy.TryMarkProbe declines for the
            // shared timestamp and the 2000 interval.
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastDiagnosticTicks, 2000))
            {
                return;
            }
            Log(message);
        }

        private static string DescribeCanvasGroup(CanvasGroup group)
        {
            if (group == null)
            {
                return "null";
            }
            return ObjectName(group.gameObject) + ":alpha=" + group.alpha.ToString("0.00") + ":interactable=" + group.interactable;
        }

        private static string CurrentSelectedObjectName()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            return ObjectName(selected);
        }

        /// <summary>
        /// A live Unity object gives "name#instanceID". A null gives "&lt;null&gt;". Otherwise,
        /// including destroyed Unity objects that compare equal to null under Unity's overloaded
        /// ==, the result is just the type name.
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

        /// <summary>
        /// Cleans the text and cuts it to its first 80 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean.Length > 80 ? clean.Substring(0, 80) : clean;
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("NormalEndingNavigator " + message);
        }

        /// <summary>
        /// Text is what gets spoken. Signature drives change detection. Title and Description are
        /// kept only for the log lines.
        /// </summary>
        private struct PageContent
        {
            public readonly string Text;
            public readonly string Signature;
            public readonly string Title;
            public readonly string Description;

            public PageContent(string text, string signature, string title, string description)
            {
                Text = text;
                Signature = signature;
                Title = title;
                Description = description;
            }
        }

        /// <summary>
        /// Default-constructed instances have null members and so count as invalid;
        /// FindRecordCandidate uses this to mean no record screen.
        /// </summary>
        private struct RecordCandidate
        {
            public readonly Component Owner;
            public readonly GameObject Root;

            public bool IsValid
            {
                get { return Owner != null && Root != null; }
            }

            public RecordCandidate(Component owner, GameObject root)
            {
                Owner = owner;
                Root = root;
            }
        }

        /// <summary>
        /// SlotPanel is null for the close entry. Button may be null for a slot whose _button field
        /// is missing. The label is cleaned on construction.
        /// </summary>
        private struct RecordItem
        {
            public readonly Component SlotPanel;
            public readonly Button Button;
            public readonly string Label;
            public readonly bool IsClose;

            public RecordItem(Component slotPanel, Button button, string label, bool isClose)
            {
                SlotPanel = slotPanel;
                Button = button;
                Label = AccessibleText.Clean(label);
                IsClose = isClose;
            }
        }

        private struct TextBlock
        {
            public readonly string Text;
            public readonly float CenterX;
            public readonly float CenterY;

            public TextBlock(string text, float centerX, float centerY)
            {
                Text = AccessibleText.Clean(text);
                CenterX = centerX;
                CenterY = centerY;
            }
        }
    }
}
