/*
 * Finds a visible dice-roll dialog in the UI and makes it usable from the keyboard with spoken
 * output. Each frame, Tick finds the dialog root and re-reads its texts and buttons on a timer. It
 * builds a summary and a list of items, each pairing spoken text with an optional control. A
 * changed signature re-attaches and announces the summary. Up and Down then move through the
 * items, and Space or Enter activates the current action by a synthetic pointer click, dialog
 * methods found by reflection, or the button's onClick. Root lookup is cached and throttled, and
 * ShouldBlockStoryInput shares that cache with Tick.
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
    /// Holds per-dialog navigation state, so one instance should serve one input loop; Reset
    /// returns it to the detached state.
    /// </summary>
    internal sealed class DiceChoiceNavigator
    {
        /// <summary>
        /// Items spoken in order: title, dice info, outcome rows, then actions; or, after a roll,
        /// the roll result followed by actions.
        /// </summary>
        private readonly List<DiceChoiceItem> _items = new List<DiceChoiceItem>();
        /// <summary>
        /// Current item position, or -1 when there are no items; attach sets it to 0 without
        /// focusing that item.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// Instance ID of the root last read, with 0 meaning detached; a different ID forces an
        /// immediate content read.
        /// </summary>
        private int _lastRootId;
        /// <summary>
        /// Empty while the dialog shows no summary; in that state Tick between refreshes returns
        /// early and ignores navigation keys.
        /// </summary>
        private string _lastSummary = string.Empty;
        private string _lastItemsSignature = string.Empty;
        private long _lastDiagnosticTicks;
        /// <summary>
        /// Last found root, reused while it stays visible so the scene is not scanned every frame.
        /// </summary>
        private GameObject _cachedRoot;
        /// <summary>
        /// Earliest tick at which a failed root search may scan the scene again; 0 after a success
        /// or Reset, so the next miss scans at once.
        /// </summary>
        private long _nextRootProbeTicks;
        /// <summary>
        /// Decides whether the root, summary and items signature differ enough from the last attach
        /// to re-announce.
        /// </summary>
        private readonly RuntimeContentSignature _contentSignature = new RuntimeContentSignature();
        private const int RootProbeIntervalMs = 300;
        private const int ContentRefreshIntervalMs = 250;
        private const int VerboseDiagnosticIntervalMs = 1000;
        private long _nextContentRefreshTicks;
        /// <summary>
        /// Static, so the one-second verbose throttle is shared by all instances and by the static
        /// helpers that log.
        /// </summary>
        private static long _lastVerboseDiagnosticTicks;

        /// <summary>
        /// Returns true while a dice dialog is found, even when no key was handled. Content is
        /// re-read at most every 250 ms, or at once when the root changes. An attach announces the
        /// summary and returns before reading keys, so a key pressed in that frame is not handled.
        /// </summary>
        public bool Tick()
        {
            GameObject diceRoot = FindActiveDiceRoot();
            if (diceRoot == null)
            {
                Reset();
                return false;
            }

            int rootId = diceRoot.GetInstanceID();
            long now = DateTime.UtcNow.Ticks;
            // With refresh due at T, a frame at T-1 skips the read and goes to key handling, and a
            // frame at T reads again and sets the next refresh to T+250 ms.
            if (rootId != _lastRootId || now >= _nextContentRefreshTicks)
            {
                DiceChoiceContent content = ReadContent(diceRoot);
                _nextContentRefreshTicks = now + ContentRefreshIntervalMs * TimeSpan.TicksPerMillisecond;
                // A visible dialog whose summary cleans to empty is still treated as active, so
                // story input stays blocked, but its items are not replaced and keys do nothing
                // until a summary appears.
                if (content.Summary.Length == 0)
                {
                    _lastRootId = rootId;
                    _lastSummary = string.Empty;
                    _lastItemsSignature = string.Empty;
                    LogThrottled("Tick active root=" + diceRoot.name + " empty summary");
                    return true;
                }

                // The root ID goes in as a string, so a dialog object swapped for another with the
                // same text still counts as new.
                if (_contentSignature.Update(rootId.ToString(), content.Summary, content.ItemsSignature))
                {
                    _lastRootId = rootId;
                    _lastSummary = content.Summary;
                    _lastItemsSignature = content.ItemsSignature;
                    _items.Clear();
                    _items.AddRange(content.Items);
                    // The list restarts at its first item after every re-attach, even if the user
                    // had moved further down.
                    _index = _items.Count > 0 ? 0 : -1;
                    Log("Attach root=" + diceRoot.name + " items=" + _items.Count + " summaryLength=" + content.Summary.Length);
                    // The current ticks make each announcement key unique, so the same summary can
                    // be spoken again after a later re-attach.
                    AccessibilityRuntime.AnnounceReadOnly("dice-choice-summary:" + rootId + ":" + DateTime.UtcNow.Ticks, content.Summary);
                    return true;
                }

                // When the signature check reports no change, the stored summary and signature
                // follow the live values but the item list and index stay as they are.
                _lastSummary = content.Summary;
                _lastItemsSignature = content.ItemsSignature;
            }
            else if (_lastSummary.Length == 0)
            {
                return true;
            }

            LogThrottled("Tick active root=" + diceRoot.name + " items=" + _items.Count);

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Move(-1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Move(1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SubmitCurrent();
                return true;
            }

            return true;
        }

        /// <summary>
        /// Uses the same cached and throttled lookup as Tick, so within 300 ms of a failed probe
        /// this returns false without scanning.
        /// </summary>
        public bool ShouldBlockStoryInput()
        {
            return FindActiveDiceRoot() != null;
        }

        /// <summary>
        /// Logs only when something was attached, then clears every cached value, including the
        /// probe and refresh timers, so the next Tick scans and reads at once.
        /// </summary>
        public void Reset()
        {
            if (_lastRootId != 0 || _lastSummary.Length > 0)
            {
                Log("Reset");
            }

            _items.Clear();
            _index = -1;
            _lastRootId = 0;
            _lastSummary = string.Empty;
            _lastItemsSignature = string.Empty;
            _cachedRoot = null;
            _nextRootProbeTicks = 0L;
            _nextContentRefreshTicks = 0L;
            _contentSignature.Reset();
        }

        /// <summary>
        /// Clamps instead of wrapping: with 3 items at index 2, Down gives 3, which is clamped back
        /// to 2 and re-announces the last item. Each move focuses the item's control before the
        /// text is spoken.
        /// </summary>
        private void Move(int direction)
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

            DiceChoiceItem item = _items[_index];
            FocusItem(item);
            AccessibilityRuntime.AnnounceReadOnly("dice-choice-item:" + _lastRootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, item.Text);
        }

        /// <summary>
        /// Moves UI selection to the item's target only when it is visible and, if it has a
        /// Selectable, active and interactable; text-only items are spoken but nothing is focused.
        /// </summary>
        private static void FocusItem(DiceChoiceItem item)
        {
            Selectable selectable = item.Selectable;
            GameObject target = GetTargetObject(item);
            bool canSelectTarget = target != null && IsVisible(target) && (selectable == null || (selectable.IsActive() && selectable.IsInteractable()));
            if (!canSelectTarget)
            {
                // Only action items log a skip, so the log does not fill with skipped plain text
                // rows.
                if (DiceChoiceText.IsAction(item.Text))
                {
                    Log("Focus skipped label=" + item.Text + " target=" + DescribeActionTarget(selectable, target));
                }

                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                // Without an EventSystem only Selectable.Select is available; an item with just a
                // target object gets no focus here.
                if (selectable != null)
                {
                    selectable.Select();
                }

                Log("Focus selected without EventSystem label=" + item.Text + " target=" + DescribeActionTarget(selectable, target));
                return;
            }

            GameObject before = eventSystem.currentSelectedGameObject;
            BaseEventData eventData = new BaseEventData(eventSystem);
            // Setting the selection to the object that is already selected does not raise a select
            // event again, so the handler is called directly to refresh the highlight.
            if (before == target)
            {
                ExecuteEvents.Execute(target, eventData, ExecuteEvents.selectHandler);
            }
            else
            {
                eventSystem.SetSelectedGameObject(target, eventData);
                // If the EventSystem refused the change, selection is forced through the
                // Selectable, or by sending the select event straight to the object.
                if (eventSystem.currentSelectedGameObject != target)
                {
                    if (selectable != null)
                    {
                        selectable.Select();
                    }
                    else
                    {
                        ExecuteEvents.Execute(target, eventData, ExecuteEvents.selectHandler);
                    }
                }
            }

            Log("Focus label=" + item.Text +
                " before=" + DescribeGameObject(before) +
                " after=" + DescribeGameObject(eventSystem.currentSelectedGameObject) +
                " target=" + DescribeActionTarget(selectable, target));
            // The hover sound plays only for actions, matching the feedback of moving onto a real
            // button.
            if (DiceChoiceText.IsAction(item.Text))
            {
                PlayHoverSound(target);
            }
        }

        /// <summary>
        /// Activation runs through several checks: a valid index, a text gate, a resolved and
        /// usable target, and a final allow check. Then a synthetic pointer click is tried. Only
        /// when no click handler took it are the press sound, the dialog's own methods and finally
        /// the button's onClick used, so a target that takes the click is not also pressed again.
        /// </summary>
        private void SubmitCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                Log("Submit ignored index=" + _index + " items=" + _items.Count);
                return;
            }

            DiceChoiceItem item = _items[_index];
            // Continues only when ShouldBlockDiceSubmit returns true for this text; for other
            // items, including outcome rows, the key is swallowed and only logged.
            if (!DiceChoiceText.ShouldBlockDiceSubmit(item.Text))
            {
                Log("Submit ignored non-action label=" + item.Text);
                return;
            }

            // The Button may come from the Selectable, its object or an ancestor; when there is no
            // Selectable, the target object itself is checked for one.
            Button button = FindButtonTarget(item.Selectable);
            GameObject targetObject = GetTargetObject(item);
            if (button == null && targetObject != null)
            {
                button = targetObject.GetComponent<Button>();
            }

            // A missing Button does not fail this check, but a present one must be active and
            // interactable as well as the Selectable.
            bool hasActionTarget = targetObject != null &&
                IsVisible(targetObject) &&
                (item.Selectable == null || (item.Selectable.IsActive() && item.Selectable.IsInteractable())) &&
                (button == null || (button.IsActive() && button.IsInteractable()));
            // ShouldInvokeActionTarget gets the final say and may still allow an item with no
            // usable target, which then reaches the fallbacks below.
            if (!DiceChoiceText.ShouldInvokeActionTarget(item.Text, hasActionTarget))
            {
                Log("Submit blocked without target label=" + item.Text + " target=" + DescribeActionTarget(item.Selectable, targetObject));
                return;
            }

            FocusItem(item);
            bool pointerClicked = InvokePointerClick(targetObject);
            if (!pointerClicked)
            {
                PlayPressSound(targetObject);
                if (!InvokeDiceMenuActionFallback(targetObject, item.Text) && button != null)
                {
                    button.onClick.Invoke();
                }
            }

            Log("Submit invoked label=" + item.Text +
                " target=" + DescribeActionTarget(item.Selectable, targetObject) +
                " pointerClick=" + pointerClicked);
        }

        /// <summary>
        /// Returns the Selectable when it is itself a Button, else a Button on the same object,
        /// else the nearest Button on an ancestor. The ancestor loop starts at the Selectable's own
        /// transform, so that object is checked twice.
        /// </summary>
        private static Button FindButtonTarget(Selectable selectable)
        {
            if (selectable == null || selectable.gameObject == null)
            {
                return null;
            }

            Button direct = selectable as Button;
            if (direct != null)
            {
                return direct;
            }

            direct = selectable.GetComponent<Button>();
            if (direct != null)
            {
                return direct;
            }

            Transform current = selectable.transform;
            while (current != null)
            {
                Button parentButton = current.GetComponent<Button>();
                if (parentButton != null)
                {
                    return parentButton;
                }

                current = current.parent;
            }

            return null;
        }

        /// <summary>
        /// Sends a left-button click through the event system; ExecuteEvents.Execute returns true
        /// only when a pointer-click handler on this object ran. Without an EventSystem nothing is
        /// sent and false is returned.
        /// </summary>
        private static bool InvokePointerClick(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return false;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return false;
            }

            PointerEventData pointerData = new PointerEventData(eventSystem);
            pointerData.button = PointerEventData.InputButton.Left;
            return ExecuteEvents.Execute(gameObject, pointerData, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// Maps the label to one of the dialog's button field names and calls the matching Press
        /// method by name. Success means the method was found and did not throw.
        /// </summary>
        private static bool InvokeDiceMenuActionFallback(GameObject gameObject, string label)
        {
            Component diceMenu = FindDiceMenuDialog(gameObject);
            if (diceMenu == null)
            {
                return false;
            }

            // The _restartButton field is read into startButton, and its visibility decides how
            // the label is mapped to a field name.
            object startButton = GetFieldValue(diceMenu, "_restartButton");
            string fieldName = DiceChoiceText.GetDiceMenuButtonFieldName(label, IsVisibleComponentObject(startButton));
            if (fieldName == "_startButton")
            {
                return InvokeMethod(diceMenu, "PressStartButton") != Missing.Value;
            }

            if (fieldName == "_continueButton")
            {
                return InvokeMethod(diceMenu, "PressContinueButton") != Missing.Value;
            }

            if (fieldName == "_restartButton")
            {
                // UseFatePoint is called before the restart press and its result is ignored; only
                // the restart method decides the return value.
                InvokeMethod(diceMenu, "UseFatePoint");
                return InvokeMethod(diceMenu, "PressRestartButton") != Missing.Value;
            }

            return false;
        }

        /// <summary>
        /// Tries each sound source in turn and stops at the first that works: the hover method on a
        /// sound-controller component, by full then short type name, then playing the toggle
        /// button's hover sound data directly.
        /// </summary>
        private static void PlayHoverSound(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            if (!InvokeComponentMethod(gameObject, "Mortal.Core.ButtonSoundController", "PlayHoverSound") &&
                !InvokeComponentMethod(gameObject, "ButtonSoundController", "PlayHoverSound") &&
                !PlaySoundData(gameObject, "Mortal.Core.MenuToggleButton", "_hoverSoundData"))
            {
                PlaySoundData(gameObject, "MenuToggleButton", "_hoverSoundData");
            }
        }

        /// <summary>
        /// The same fallback order as the hover sound, but the toggle button's own press method is
        /// tried before the sound controller's.
        /// </summary>
        private static void PlayPressSound(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            if (!InvokeComponentMethod(gameObject, "Mortal.Core.MenuToggleButton", "PlayPressSound") &&
                !InvokeComponentMethod(gameObject, "MenuToggleButton", "PlayPressSound") &&
                !InvokeComponentMethod(gameObject, "Mortal.Core.ButtonSoundController", "PlayPressSound") &&
                !InvokeComponentMethod(gameObject, "ButtonSoundController", "PlayPressSound") &&
                !PlaySoundData(gameObject, "Mortal.Core.MenuToggleButton", "_pressSoundData"))
            {
                PlaySoundData(gameObject, "MenuToggleButton", "_pressSoundData");
            }
        }

        /// <summary>
        /// Reads the named sound-data field from the nearest matching component, then its Key
        /// property. The cleaned key is passed to PlaySound on the static Instance of the sound
        /// manager type. Any missing link yields null, so an empty key returns false before the
        /// sound manager is looked up.
        /// </summary>
        private static bool PlaySoundData(GameObject gameObject, string componentName, string fieldName)
        {
            Component component = FindComponentInParents(gameObject, componentName);
            object soundData = GetFieldValue(component, fieldName);
            object keyValue = GetPropertyValue(soundData, "Key");
            string key = keyValue != null ? AccessibleText.Clean(keyValue.ToString()) : string.Empty;
            if (key.Length == 0)
            {
                return false;
            }

            Type soundManagerType = FindType("Mortal.Core.SoundManager");
            // Passing the Type object makes GetPropertyValue read a static property with no
            // instance.
            object instance = GetPropertyValue(soundManagerType, "Instance");
            return InvokeMethod(instance, "PlaySound", key) != Missing.Value;
        }

        private static bool InvokeComponentMethod(GameObject gameObject, string componentName, string methodName)
        {
            return InvokeComponentMethod(gameObject, componentName, methodName, null);
        }

        /// <summary>
        /// A null argument selects the zero-parameter overload, so a call that needs to pass null
        /// as its argument cannot be made through this helper.
        /// </summary>
        private static bool InvokeComponentMethod(GameObject gameObject, string componentName, string methodName, object argument)
        {
            Component component = FindComponentInParents(gameObject, componentName);
            if (component == null)
            {
                return false;
            }

            object result = argument == null ? InvokeMethod(component, methodName) : InvokeMethod(component, methodName, argument);
            return result != Missing.Value;
        }

        /// <summary>
        /// Looks up the component by type name on the object and then each ancestor, returning the
        /// closest match, or null for a null object.
        /// </summary>
        private static Component FindComponentInParents(GameObject gameObject, string componentName)
        {
            Transform current = gameObject != null ? gameObject.transform : null;
            while (current != null)
            {
                Component component = current.GetComponent(componentName);
                if (component != null)
                {
                    return component;
                }

                current = current.parent;
            }

            return null;
        }

        /// <summary>
        /// Searches the object and its ancestors first, then all descendants including inactive
        /// ones, matching by full type name. The dialog is found whether the root sits above or
        /// below it.
        /// </summary>
        private static Component FindDiceMenuDialog(GameObject root)
        {
            Transform current = root != null ? root.transform : null;
            while (current != null)
            {
                Component direct = current.gameObject.GetComponent("Mortal.Story.DiceMenuDialog");
                if (direct != null)
                {
                    return direct;
                }

                current = current.parent;
            }

            Component[] components = root != null ? root.GetComponentsInChildren<Component>(true) : null;
            if (components == null)
            {
                return null;
            }

            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type type = component != null ? component.GetType() : null;
                if (type != null && type.FullName == "Mortal.Story.DiceMenuDialog")
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Two scans run in order. The first takes every visible custom menu dialog that passes the
        /// dice content test. The second takes visible objects whose names contain any listed
        /// fragment and climbs to their best qualifying ancestor. A miss blocks rescans for 300 ms;
        /// a hit clears that block and is cached.
        /// </summary>
        private GameObject FindActiveDiceRoot()
        {
            long now = DateTime.UtcNow.Ticks;
            // A cached root is kept only while it stays visible, and it is never re-checked
            // against the dice content test.
            if (_cachedRoot != null && IsVisible(_cachedRoot))
            {
                return _cachedRoot;
            }

            _cachedRoot = null;
            if (now < _nextRootProbeTicks)
            {
                return null;
            }

            // FindObjectsOfType returns only objects in active hierarchies, so inactive dialogs
            // are never candidates.
            Component[] components = UnityEngine.Object.FindObjectsOfType<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.CustomMenuDialog")
                {
                    continue;
                }

                GameObject obj = component.gameObject;
                if (!IsVisible(obj) || !LooksLikeDiceRoot(obj))
                {
                    continue;
                }

                _cachedRoot = obj;
                _nextRootProbeTicks = 0L;
                return obj;
            }

            Transform[] roots = UnityEngine.Object.FindObjectsOfType<Transform>();
            for (int i = 0; i < roots.Length; i++)
            {
                Transform root = roots[i];
                if (root == null || root.gameObject == null || !IsVisible(root.gameObject))
                {
                    continue;
                }

                if (!ButtonObjectNameMatcher.ContainsAny(root.gameObject.name, "DiceInfo", "Dice", "骰"))
                {
                    continue;
                }

                GameObject diceRoot = FindBestDiceAncestor(root);
                if (diceRoot != null)
                {
                    _cachedRoot = diceRoot;
                    _nextRootProbeTicks = 0L;
                    return diceRoot;
                }
            }

            _nextRootProbeTicks = now + RootProbeIntervalMs * TimeSpan.TicksPerMillisecond;
            return null;
        }

        /// <summary>
        /// Walks up from the seed and keeps the outermost object that is visible and passes the
        /// dice test. Once a candidate exists, the walk stops at the first object holding a Canvas.
        /// For example, seed under panel (passes), dialog (passes), canvas (fails) gives the
        /// dialog. With no Canvas above, the topmost passing ancestor wins.
        /// </summary>
        private static GameObject FindBestDiceAncestor(Transform seed)
        {
            GameObject candidate = null;
            Transform current = seed;
            while (current != null)
            {
                GameObject obj = current.gameObject;
                if (IsVisible(obj) && LooksLikeDiceRoot(obj))
                {
                    candidate = obj;
                }

                if (candidate != null && current.GetComponent<Canvas>() != null)
                {
                    break;
                }

                current = current.parent;
            }

            return candidate;
        }

        /// <summary>
        /// A root must show dice info text plus either an action label or at least two outcome
        /// markers; for example, dice info with two outcome markers and no action text still
        /// passes.
        /// </summary>
        private static bool LooksLikeDiceRoot(GameObject root)
        {
            List<TextItem> texts = CollectTextItems(root);
            bool hasDiceInfo = false;
            bool hasAction = false;
            int outcomeMarkers = 0;
            for (int i = 0; i < texts.Count; i++)
            {
                string text = texts[i].Text;
                if (DiceChoiceText.IsDiceInfo(text))
                {
                    hasDiceInfo = true;
                }

                if (DiceChoiceText.IsAction(text))
                {
                    hasAction = true;
                }

                if (DiceChoiceText.LooksLikeOutcomeMarker(text))
                {
                    outcomeMarkers++;
                }
            }

            return hasDiceInfo && (hasAction || outcomeMarkers >= 2);
        }

        /// <summary>
        /// Builds one of two layouts. If a large roll number is on screen, the items are the roll
        /// result and then the actions, and the summary uses the roll result alone. Otherwise the
        /// title, dice info, outcome rows and actions are listed, with plain labels used only when
        /// everything else is empty.
        /// </summary>
        private static DiceChoiceContent ReadContent(GameObject root)
        {
            List<TextItem> texts = CollectTextItems(root);
            // Sorting by on-screen position makes the first dice info and the first usable title
            // follow reading order, not hierarchy order.
            texts.Sort(CompareTextItem);

            List<DiceChoiceItem> actionItems = CollectActionItems(root);
            string rollResult = FindRollResult(texts);
            if (rollResult.Length > 0)
            {
                List<DiceChoiceItem> actionResultItems = new List<DiceChoiceItem>();
                AddDistinct(actionResultItems, rollResult, null);
                for (int i = 0; i < actionItems.Count; i++)
                {
                    AddDistinct(actionResultItems, actionItems[i]);
                }

                return new DiceChoiceContent(DiceChoiceAnnouncement.BuildInitialSummary(rollResult, string.Empty), actionResultItems);
            }

            string diceInfo = string.Empty;
            List<string> labels = new List<string>();
            for (int i = 0; i < texts.Count; i++)
            {
                string text = texts[i].Text;
                // Source-flagged texts never become labels, but their thresholds can still feed
                // the outcome rows.
                if (!texts[i].IsSource)
                {
                    AddDistinct(labels, text);
                }

                if (diceInfo.Length == 0 && DiceChoiceText.IsDiceInfo(text))
                {
                    diceInfo = text;
                }
            }

            List<string> outcomes = BuildOutcomeRows(root, texts);
            string title = FindTitle(labels, diceInfo, outcomes);
            string summary = DiceChoiceAnnouncement.BuildInitialSummary(title, diceInfo);

            List<DiceChoiceItem> items = new List<DiceChoiceItem>();
            AddDistinct(items, title, null);
            AddDistinct(items, diceInfo, null);
            for (int i = 0; i < outcomes.Count; i++)
            {
                AddDistinct(items, outcomes[i], null);
            }

            for (int i = 0; i < actionItems.Count; i++)
            {
                AddDistinct(items, actionItems[i]);
            }

            if (items.Count == 0)
            {
                for (int i = 0; i < labels.Count; i++)
                {
                    AddDistinct(items, labels[i], null);
                }
            }

            // If no title or dice info gives a summary, the first visible label is used, so a
            // dialog with any text still gets announced.
            if (summary.Length == 0 && labels.Count > 0)
            {
                summary = labels[0];
            }

            return new DiceChoiceContent(summary, items);
        }

        /// <summary>
        /// Among roll-number texts it keeps the largest font, breaking ties within 0.1 by the
        /// higher world Y. For example, sizes 30 at Y 100 and 30.05 at Y 200 give the second. A
        /// winner under 24 points is treated as no roll.
        /// </summary>
        private static string FindRollResult(List<TextItem> texts)
        {
            TextItem best = new TextItem(0f, 0f, string.Empty);
            bool has = false;
            for (int i = 0; i < texts.Count; i++)
            {
                if (!DiceChoiceText.IsRollNumber(texts[i].Text))
                {
                    continue;
                }

                if (!has || texts[i].FontSize > best.FontSize || Math.Abs(texts[i].FontSize - best.FontSize) < 0.1f && texts[i].Y > best.Y)
                {
                    best = texts[i];
                    has = true;
                }
            }

            if (!has || best.FontSize < 24f)
            {
                return string.Empty;
            }

            return DiceChoiceText.BuildRollResult(best.Text);
        }

        /// <summary>
        /// Per-button rows are used only when at least two are found; otherwise rows are rebuilt
        /// from the loose texts.
        /// </summary>
        private static List<string> BuildOutcomeRows(GameObject root, List<TextItem> texts)
        {
            List<string> buttonOutcomes = BuildButtonOutcomeRows(root);
            if (buttonOutcomes.Count >= 2)
            {
                return buttonOutcomes;
            }

            return BuildFallbackOutcomeRows(texts);
        }

        /// <summary>
        /// Each visible button gives one row: its first threshold plus its other descriptive texts,
        /// joined by spaces in position order. A button lacking either part gives no row, and rows
        /// are sorted by SortOutcomeRows before return.
        /// </summary>
        private static List<string> BuildButtonOutcomeRows(GameObject root)
        {
            List<string> rows = new List<string>();
            if (root == null)
            {
                return rows;
            }

            Button[] buttons = root.GetComponentsInChildren<Button>(false);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                if (button == null || button.gameObject == null || !IsVisible(button.gameObject))
                {
                    continue;
                }

                List<TextItem> buttonTexts = CollectTextItems(button.gameObject);
                buttonTexts.Sort(CompareTextItem);
                string threshold = string.Empty;
                List<string> description = new List<string>();
                for (int j = 0; j < buttonTexts.Count; j++)
                {
                    TextItem textItem = buttonTexts[j];
                    string text = textItem.Text;
                    string bareThreshold = DiceChoiceText.ExtractThreshold(text);
                    if (bareThreshold.Length > 0)
                    {
                        if (threshold.Length == 0)
                        {
                            threshold = bareThreshold;
                        }
                    }
                    else if (!textItem.IsSource &&
                             !DiceChoiceText.IsDiceInfo(text) &&
                             !DiceChoiceText.IsAction(text) &&
                             !DiceChoiceText.IsRollNumber(text) &&
                             !LooksLikeTitleOrNoise(text))
                    {
                        AddDistinct(description, text);
                    }
                }

                if (threshold.Length > 0 && description.Count > 0)
                {
                    AddDistinct(rows, threshold + " " + string.Join(" ", description.ToArray()));
                }
            }

            DiceChoiceText.SortOutcomeRows(rows);

            return rows;
        }

        /// <summary>
        /// Collects distinct thresholds and descriptive texts separately and then pairs them. Extra
        /// leading texts are dropped until there are no more rows than thresholds, as earlier texts
        /// are often headings. For example, 3 thresholds and 5 rows drop the first 2 rows. With no
        /// thresholds, all rows are kept.
        /// </summary>
        private static List<string> BuildFallbackOutcomeRows(List<TextItem> texts)
        {
            List<string> thresholds = new List<string>();
            List<string> rows = new List<string>();
            for (int i = 0; i < texts.Count; i++)
            {
                TextItem item = texts[i];
                string text = item.Text;
                string threshold = DiceChoiceText.ExtractThreshold(text);
                if (threshold.Length > 0)
                {
                    AddDistinct(thresholds, threshold);
                }
                else if (!item.IsSource &&
                         !DiceChoiceText.IsDiceInfo(text) &&
                         !DiceChoiceText.IsAction(text) &&
                         !DiceChoiceText.IsRollNumber(text) &&
                         !LooksLikeTitleOrNoise(text))
                {
                    AddDistinct(rows, text);
                }
            }

            while (thresholds.Count > 0 && rows.Count > thresholds.Count)
            {
                rows.RemoveAt(0);
            }

            return DiceChoiceText.BuildOutcomeRows(thresholds, rows);
        }

        /// <summary>
        /// Picks the first label in reading order that is not the dice info, an action, an outcome
        /// marker, a roll number, or text contained in any outcome row; returns empty when every
        /// label is excluded.
        /// </summary>
        private static string FindTitle(List<string> labels, string diceInfo, List<string> outcomes)
        {
            for (int i = 0; i < labels.Count; i++)
            {
                string label = labels[i];
                if (label == diceInfo || DiceChoiceText.IsAction(label) ||
                    DiceChoiceText.LooksLikeOutcomeMarker(label) || DiceChoiceText.IsRollNumber(label) ||
                    (LooksLikeTitleOrNoise(label) && IsOutcomePart(label, outcomes)) || IsOutcomePart(label, outcomes))
                {
                    continue;
                }

                return label;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses an ordinal substring test, so a short label contained inside a longer outcome row
        /// is also treated as part of it.
        /// </summary>
        private static bool IsOutcomePart(string label, List<string> outcomes)
        {
            for (int i = 0; i < outcomes.Count; i++)
            {
                if (outcomes[i].IndexOf(label, StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flags text that is empty after cleaning, contains a pipe, starts with either listed
        /// prefix, ends with either trailing ellipsis form, or contains either listed fragment.
        /// </summary>
        private static bool LooksLikeTitleOrNoise(string text)
        {
            text = AccessibleText.Clean(text);
            return text.Length == 0 || text.IndexOf("|", StringComparison.Ordinal) >= 0 ||
                   text.StartsWith("O_", StringComparison.Ordinal) || text.StartsWith("S_", StringComparison.Ordinal) ||
                   text.EndsWith("......", StringComparison.Ordinal) || text.EndsWith("……", StringComparison.Ordinal) ||
                   text.IndexOf("结果", StringComparison.Ordinal) >= 0 || text.IndexOf("結果", StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Returns uGUI Text items first and TextMeshPro items after, taking only active, visible
        /// components; callers sort by position when order matters.
        /// </summary>
        private static List<TextItem> CollectTextItems(GameObject root)
        {
            List<TextItem> items = new List<TextItem>();
            if (root == null)
            {
                return items;
            }

            Text[] labels = root.GetComponentsInChildren<Text>(false);
            for (int i = 0; i < labels.Length; i++)
            {
                Text label = labels[i];
                if (label == null || label.gameObject == null || !IsVisible(label.gameObject))
                {
                    continue;
                }

                AddTextItem(items, label.transform as RectTransform, label.text, label.fontSize, label.gameObject);
            }

            TMPro.TMP_Text[] tmpLabels = root.GetComponentsInChildren<TMPro.TMP_Text>(false);
            for (int i = 0; i < tmpLabels.Length; i++)
            {
                TMPro.TMP_Text label = tmpLabels[i];
                if (label == null || label.gameObject == null || !IsVisible(label.gameObject))
                {
                    continue;
                }

                AddTextItem(items, label.transform as RectTransform, label.text, label.fontSize, label.gameObject);
            }

            return items;
        }

        /// <summary>
        /// Text that holds a threshold is stored as the threshold alone. Empty text and the two
        /// lone marks listed are dropped. Text is flagged as source when its object name matches a
        /// source fragment or it contains a pipe, and such text is kept only if it holds a
        /// threshold. The position stored is the world-space center of the text's rect.
        /// </summary>
        private static void AddTextItem(List<TextItem> items, RectTransform rectTransform, string text, float fontSize, GameObject sourceObject)
        {
            string threshold = DiceChoiceText.ExtractThreshold(text);
            string objectName = sourceObject != null ? sourceObject.name : string.Empty;
            bool source = ButtonObjectNameMatcher.ContainsAny(objectName, "Source", "_source") ||
                          text.IndexOf('|') >= 0;
            string normalized = threshold.Length > 0 ? threshold : DiceChoiceText.NormalizeVisibleText(text);
            if (normalized.Length == 0 || normalized == "X" || normalized == "×")
            {
                return;
            }

            if (source && DiceChoiceText.ExtractThreshold(normalized).Length == 0)
            {
                return;
            }

            Vector2 center = GetCenter(rectTransform);
            items.Add(new TextItem(center.x, center.y, normalized, fontSize, source, sourceObject));
        }

        /// <summary>
        /// Gathers action items from four sources in priority order: the dialog's cached buttons,
        /// every button, other Selectables, and then action texts bound to a control. Duplicates by
        /// text merge in AddDistinct, which may swap in a better binding while keeping the first
        /// position.
        /// </summary>
        private static List<DiceChoiceItem> CollectActionItems(GameObject root)
        {
            List<DiceChoiceItem> items = new List<DiceChoiceItem>();
            if (root == null)
            {
                return items;
            }

            AddActionButtons(items, GetCachedButtons(root), "cached");

            // Inactive buttons are fetched here but dropped by the visibility check in
            // AddActionButtons.
            Button[] buttons = root.GetComponentsInChildren<Button>(true);
            AddActionButtons(items, buttons, "button");

            Selectable[] selectables = root.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                if (selectable == null || selectable is Button || selectable.gameObject == null || !IsVisible(selectable.gameObject))
                {
                    continue;
                }

                string label = FindActionLabel(selectable.gameObject);
                if (label.Length > 0)
                {
                    AddDistinct(items, label, selectable);
                }
            }

            List<TextItem> texts = CollectTextItems(root);
            texts.Sort(CompareTextItem);
            List<ButtonCandidate> buttonCandidates = CollectButtonCandidates(root);
            for (int i = 0; i < texts.Count; i++)
            {
                string text = texts[i].Text;
                if (!DiceChoiceText.IsAction(text))
                {
                    continue;
                }

                // Binding order for a loose action text: the dialog's own button field, then a
                // visible Selectable above the text, then the nearest usable button by position.
                // The item is added even when all three fail, leaving it without a target.
                GameObject actionObject = FindDiceMenuActionObject(root, text);
                Selectable selectable = actionObject != null ? actionObject.GetComponent<Selectable>() : null;
                if (actionObject == null)
                {
                    selectable = FindSelectableInParents(texts[i].SourceObject);
                    actionObject = selectable != null ? selectable.gameObject : null;
                }

                if (actionObject == null)
                {
                    selectable = FindNearestActionButton(texts[i], buttonCandidates);
                    actionObject = selectable != null ? selectable.gameObject : null;
                }

                AddDistinct(items, new DiceChoiceItem(text, selectable, actionObject));
                LogVerbose("Action text label=" + text +
                    " source=" + DescribeGameObject(texts[i].SourceObject) +
                    " target=" + DescribeActionTarget(selectable, actionObject));
            }

            return items;
        }

        /// <summary>
        /// Records the world-space center of each visible button so loose action texts can be
        /// matched by distance.
        /// </summary>
        private static List<ButtonCandidate> CollectButtonCandidates(GameObject root)
        {
            List<ButtonCandidate> candidates = new List<ButtonCandidate>();
            Button[] buttons = root != null ? root.GetComponentsInChildren<Button>(true) : null;
            if (buttons == null)
            {
                return candidates;
            }

            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                if (button == null || button.gameObject == null || !IsVisible(button.gameObject))
                {
                    continue;
                }

                RectTransform rectTransform = button.transform as RectTransform;
                if (rectTransform == null)
                {
                    continue;
                }

                Vector2 center = GetCenter(rectTransform);
                candidates.Add(new ButtonCandidate(button, center.x, center.y));
            }

            LogVerbose("Button candidates=" + candidates.Count + " root=" + (root != null ? root.name : "<null>"));

            return candidates;
        }

        /// <summary>
        /// Resolves the label to a button field on the dialog and returns that button's object if
        /// visible. For that one specific label, when it maps to _startButton and that button is
        /// not visible, a visible restart button is used instead.
        /// </summary>
        private static GameObject FindDiceMenuActionObject(GameObject root, string label)
        {
            Component diceMenu = FindDiceMenuDialog(root);
            if (diceMenu == null)
            {
                return null;
            }

            object startButton = GetFieldValue(diceMenu, "_restartButton");
            bool startButtonVisible = IsVisibleComponentObject(startButton);
            string fieldName = DiceChoiceText.GetDiceMenuButtonFieldName(label, startButtonVisible);

            GameObject target = GetGameObjectFromComponent(GetFieldValue(diceMenu, fieldName));
            if (target == null && AccessibleText.Clean(label) == "天命" && fieldName == "_startButton")
            {
                GameObject restartTarget = GetGameObjectFromComponent(startButton);
                if (restartTarget != null)
                {
                    target = restartTarget;
                    fieldName = "_restartButton";
                }
            }

            if (target != null)
            {
                LogVerbose("Dice menu action target label=" + label + " field=" + fieldName + " target=" + DescribeGameObject(target));
                return target;
            }

            LogVerbose("Dice menu action target missing label=" + label + " field=" + fieldName + " dialog=" + DescribeGameObject(diceMenu.gameObject));
            return null;
        }

        private static GameObject GetGameObjectFromComponent(object value)
        {
            Component component = value as Component;
            if (component == null || component.gameObject == null || !IsVisible(component.gameObject))
            {
                return null;
            }

            return component.gameObject;
        }

        private static bool IsVisibleComponentObject(object value)
        {
            Component component = value as Component;
            return component != null && component.gameObject != null && IsVisible(component.gameObject);
        }

        /// <summary>
        /// Scores each active, interactable candidate that passes the nearby check as three times
        /// the vertical gap plus the horizontal gap. For example, dx 40 and dy 10 score 70, which
        /// beats dx 10 and dy 30 at 100, so buttons on the same row win. On equal scores the
        /// earlier candidate stays.
        /// </summary>
        private static Button FindNearestActionButton(TextItem text, List<ButtonCandidate> candidates)
        {
            Button nearest = null;
            float nearestScore = float.MaxValue;
            for (int i = 0; i < candidates.Count; i++)
            {
                ButtonCandidate candidate = candidates[i];
                if (candidate.Button == null || candidate.Button.gameObject == null || !candidate.Button.IsActive() || !candidate.Button.IsInteractable())
                {
                    continue;
                }

                float dx = Math.Abs(candidate.X - text.X);
                float dy = Math.Abs(candidate.Y - text.Y);
                if (!DiceChoiceText.ShouldUseNearbyActionTarget(dx, dy))
                {
                    continue;
                }

                float score = dy * 3f + dx;
                if (score < nearestScore)
                {
                    nearestScore = score;
                    nearest = candidate.Button;
                }
            }

            if (nearest != null)
            {
                Log("Nearest action button label=" + text.Text + " target=" + DescribeSelectable(nearest) + " score=" + nearestScore);
            }

            return nearest;
        }

        /// <summary>
        /// Adds each visible button whose text reads as an action, binding the item to that button.
        /// </summary>
        private static void AddActionButtons(List<DiceChoiceItem> labels, Button[] buttons, string source)
        {
            if (buttons == null)
            {
                return;
            }

            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                if (button == null || button.gameObject == null || !IsVisible(button.gameObject))
                {
                    continue;
                }

                string label = FindActionLabel(button.gameObject);

                if (label.Length > 0)
                {
                    AddDistinct(labels, label, button);
                    LogVerbose("Action target source=" + source + " label=" + label + " target=" + DescribeSelectable(button));
                }
            }
        }

        /// <summary>
        /// Reads the cachedButtons field from the custom menu dialog on the root itself; returns
        /// null when the component or field is absent or the value is not a Button array.
        /// </summary>
        private static Button[] GetCachedButtons(GameObject root)
        {
            Component menu = root != null ? root.GetComponent("Mortal.Core.CustomMenuDialog") : null;
            object value = GetFieldValue(menu, "cachedButtons");
            return value as Button[];
        }

        /// <summary>
        /// Tries the first action text among visible children in reading order, then the label from
        /// UiTextReader, then that label with inactive children included. Returns empty if none
        /// reads as an action.
        /// </summary>
        private static string FindActionLabel(GameObject gameObject)
        {
            List<TextItem> texts = CollectTextItems(gameObject);
            texts.Sort(CompareTextItem);
            for (int i = 0; i < texts.Count; i++)
            {
                if (DiceChoiceText.IsAction(texts[i].Text))
                {
                    return texts[i].Text;
                }
            }

            string immediate = UiTextReader.GetLabel(gameObject);
            if (DiceChoiceText.IsAction(immediate))
            {
                return immediate;
            }

            string inactive = UiTextReader.GetLabelIncludingInactive(gameObject);
            return DiceChoiceText.IsAction(inactive) ? inactive : string.Empty;
        }

        /// <summary>
        /// Prefers a visible Button anywhere above the object over a nearer non-button Selectable.
        /// For example, a Toggle on the parent and a Button on the grandparent give the Button.
        /// Only without any Button is the nearest visible Selectable returned.
        /// </summary>
        private static Selectable FindSelectableInParents(GameObject gameObject)
        {
            Transform current = gameObject != null ? gameObject.transform : null;
            while (current != null)
            {
                Button button = current.GetComponent<Button>();
                if (button != null && button.gameObject != null && IsVisible(button.gameObject))
                {
                    return button;
                }

                current = current.parent;
            }

            current = gameObject != null ? gameObject.transform : null;
            while (current != null)
            {
                Selectable selectable = current.GetComponent<Selectable>();
                if (selectable != null && selectable.gameObject != null && IsVisible(selectable.gameObject))
                {
                    return selectable;
                }

                current = current.parent;
            }

            return null;
        }

        /// <summary>
        /// Stores the cleaned text and skips empty or already present values, using exact ordinal
        /// string equality.
        /// </summary>
        private static void AddDistinct(List<string> items, string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0 || items.Contains(cleaned))
            {
                return;
            }

            items.Add(cleaned);
        }

        private static void AddDistinct(List<DiceChoiceItem> items, string text, Selectable selectable)
        {
            AddDistinct(items, new DiceChoiceItem(text, selectable));
        }

        /// <summary>
        /// Item text is already cleaned by the DiceChoiceItem constructor, so comparing with the
        /// cleaned text matches items built from raw and cleaned strings alike. On a duplicate,
        /// ShouldReplaceActionBinding decides whether the new binding replaces the old one in
        /// place, so list order never changes.
        /// </summary>
        private static void AddDistinct(List<DiceChoiceItem> items, DiceChoiceItem item)
        {
            string cleaned = AccessibleText.Clean(item.Text);
            if (cleaned.Length == 0)
            {
                return;
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Text == cleaned)
                {
                    bool existingHasTarget = HasTarget(items[i]);
                    bool existingButton = IsButtonTarget(items[i]);
                    bool nextHasTarget = HasTarget(item);
                    bool nextButton = IsButtonTarget(item);
                    if (DiceChoiceText.ShouldReplaceActionBinding(existingHasTarget, existingButton, nextHasTarget, nextButton))
                    {
                        items[i] = new DiceChoiceItem(cleaned, item.Selectable, item.TargetObject);
                    }

                    return;
                }
            }

            items.Add(new DiceChoiceItem(cleaned, item.Selectable, item.TargetObject));
        }

        private static bool HasTarget(DiceChoiceItem item)
        {
            return item.Selectable != null || item.TargetObject != null;
        }

        private static bool IsButtonTarget(DiceChoiceItem item)
        {
            if (item.Selectable is Button)
            {
                return true;
            }

            return item.TargetObject != null && item.TargetObject.GetComponent<Button>() != null;
        }

        private static int CompareTextItem(TextItem left, TextItem right)
        {
            return MenuOrdering.CompareByPosition(left.X, left.Y, left.Text, right.X, right.Y, right.Text);
        }

        private static int GetSelectableId(Selectable selectable)
        {
            return selectable != null ? selectable.GetInstanceID() : 0;
        }

        /// <summary>
        /// Prefers the explicit target object and falls back to the Selectable's object, since
        /// items bound through the dialog fields may carry both.
        /// </summary>
        private static GameObject GetTargetObject(DiceChoiceItem item)
        {
            if (item.TargetObject != null)
            {
                return item.TargetObject;
            }

            if (item.Selectable != null)
            {
                return item.Selectable.gameObject;
            }

            return null;
        }

        private static string DescribeSelectable(Selectable selectable)
        {
            if (selectable == null || selectable.gameObject == null)
            {
                return "<null>";
            }

            return selectable.GetType().Name + ":" + DescribeGameObject(selectable.gameObject) +
                   " active=" + selectable.IsActive() +
                   " interactable=" + selectable.IsInteractable();
        }

        /// <summary>
        /// Adds the target object only when it differs from the Selectable's object, keeping log
        /// lines short in the common case.
        /// </summary>
        private static string DescribeActionTarget(Selectable selectable, GameObject targetObject)
        {
            string selectableText = DescribeSelectable(selectable);
            if (targetObject == null || (selectable != null && selectable.gameObject == targetObject))
            {
                return selectableText;
            }

            return selectableText + " object=" + DescribeGameObject(targetObject) +
                   " visible=" + IsVisible(targetObject);
        }

        private static string DescribeGameObject(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return "<null>";
            }

            return gameObject.name + "#" + gameObject.GetInstanceID();
        }

        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so averaging
        /// corners 0 and 2 gives the center in world space; a null rect gives the origin.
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
        /// An object counts as visible when it is active in the hierarchy and no active CanvasGroup
        /// on it or an ancestor has alpha at or below 0.01, so faded-out panels are skipped even
        /// while active.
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
        /// Walks base types because GetField on a derived type does not return private fields
        /// declared in a base class. A missing field or a throwing read gives null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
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
        /// A Type argument reads a static property with a null target; any other value reads from
        /// that instance. Missing properties and read errors give null.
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
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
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

        private static object InvokeMethod(object instance, string methodName)
        {
            return InvokeMethod(instance, methodName, null, false);
        }

        private static object InvokeMethod(object instance, string methodName, object argument)
        {
            return InvokeMethod(instance, methodName, argument, true);
        }

        /// <summary>
        /// Returns null on success and Missing.Value when no matching method exists or the call
        /// throws, so callers test for Missing.Value rather than null. The first method with the
        /// right name and parameter count wins. A null argument matches any single parameter type,
        /// while hasArgument keeps a null argument apart from no argument.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, object argument, bool hasArgument)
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
                MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method == null || method.Name != methodName)
                    {
                        continue;
                    }

                    ParameterInfo[] parameters = method.GetParameters();
                    if (!hasArgument && parameters.Length == 0)
                    {
                        try
                        {
                            method.Invoke(target, null);
                            return null;
                        }
                        catch
                        {
                            return Missing.Value;
                        }
                    }

                    if (hasArgument && parameters.Length == 1 && (argument == null || parameters[0].ParameterType.IsInstanceOfType(argument)))
                    {
                        try
                        {
                            method.Invoke(target, new object[] { argument });
                            return null;
                        }
                        catch
                        {
                            return Missing.Value;
                        }
                    }
                }

                type = type.BaseType;
            }

            return Missing.Value;
        }

        /// <summary>
        /// Returns the first match in the current domain's assembly load order, or null if no
        /// loaded assembly defines the name.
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
        /// Per-instance limit of one message per second; extra messages are dropped, not queued.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < TimeSpan.TicksPerMillisecond * 1000L)
            {
                return;
            }

            _lastDiagnosticTicks = now;
            Log(message);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("DiceChoiceNavigator " + message);
        }

        private static void LogVerbose(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastVerboseDiagnosticTicks < TimeSpan.TicksPerMillisecond * VerboseDiagnosticIntervalMs)
            {
                return;
            }

            _lastVerboseDiagnosticTicks = now;
            Log(message);
        }

        /// <summary>
        /// Snapshot of one content read: the cleaned summary, the items, and a signature that
        /// changes when any item's text or bound control changes.
        /// </summary>
        private struct DiceChoiceContent
        {
            public readonly string Summary;
            public readonly List<DiceChoiceItem> Items;
            public readonly string ItemsSignature;

            public DiceChoiceContent(string summary, List<DiceChoiceItem> items)
            {
                Summary = AccessibleText.Clean(summary);
                Items = items ?? new List<DiceChoiceItem>();
                ItemsSignature = BuildItemsSignature(Items);
            }

            /// <summary>
            /// Joins text and target ID per item with pipes. For example, an action bound to object
            /// 123 and an unbound row give "Roll#123|Row#0", so rebinding the same text to another
            /// control still changes the signature.
            /// </summary>
            private static string BuildItemsSignature(List<DiceChoiceItem> items)
            {
                List<string> parts = new List<string>();
                for (int i = 0; i < items.Count; i++)
                {
                    parts.Add(items[i].Text + "#" + GetTargetId(items[i]));
                }

                return string.Join("|", parts.ToArray());
            }

            /// <summary>
            /// The Selectable's ID takes priority over the target object's; an unbound item yields
            /// 0.
            /// </summary>
            private static int GetTargetId(DiceChoiceItem item)
            {
                if (item.Selectable != null)
                {
                    return item.Selectable.GetInstanceID();
                }

                return item.TargetObject != null ? item.TargetObject.GetInstanceID() : 0;
            }
        }

        private struct DiceChoiceItem
        {
            public readonly string Text;
            public readonly Selectable Selectable;
            public readonly GameObject TargetObject;

            /// <summary>
            /// Binds the target object to the Selectable's own object, or to null when there is no
            /// Selectable.
            /// </summary>
            public DiceChoiceItem(string text, Selectable selectable)
                : this(text, selectable, selectable != null ? selectable.gameObject : null)
            {
            }

            /// <summary>
            /// Text is cleaned on construction, so stored item text is always in cleaned form.
            /// </summary>
            public DiceChoiceItem(string text, Selectable selectable, GameObject targetObject)
            {
                Text = AccessibleText.Clean(text);
                Selectable = selectable;
                TargetObject = targetObject;
            }
        }

        /// <summary>
        /// A button with its world-space center, used only for nearest-match scoring.
        /// </summary>
        private struct ButtonCandidate
        {
            public readonly Button Button;
            public readonly float X;
            public readonly float Y;

            public ButtonCandidate(Button button, float x, float y)
            {
                Button = button;
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// A positioned text: X and Y are world-space centers, Text holds the normalized form from
        /// AddTextItem, and IsSource marks text kept only for its threshold.
        /// </summary>
        private struct TextItem
        {
            public readonly float X;
            public readonly float Y;
            public readonly string Text;
            public readonly float FontSize;
            public readonly bool IsSource;
            public readonly GameObject SourceObject;

            /// <summary>
            /// The short constructors default to font size 0, not flagged as source, and no source
            /// object.
            /// </summary>
            public TextItem(float x, float y, string text)
                : this(x, y, text, 0f, false, null)
            {
            }

            public TextItem(float x, float y, string text, float fontSize)
                : this(x, y, text, fontSize, false, null)
            {
            }

            public TextItem(float x, float y, string text, float fontSize, bool isSource, GameObject sourceObject)
            {
                X = x;
                Y = y;
                Text = text;
                FontSize = fontSize;
                IsSource = isSource;
                SourceObject = sourceObject;
            }
        }
    }
}
