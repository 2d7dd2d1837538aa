/*
 * Turns the selected Unity UI object into spoken text and attaches keyboard navigators to specific
 * game panels, reading the game's own components only through reflection. DescribeObject resolves
 * a GameObject, then tries a fixed chain of specialised describers: save slots, free position
 * controllers, position option buttons and panels, normal and break option buttons, and menu
 * toggle buttons. The first non-empty text wins, with a fallback to the object's label plus any
 * toggle, slider or dropdown value. Describers find game components by full type name among the
 * object, its parents or its children, and read private fields, properties and methods through the
 * reflection helpers at the end, which catch failures and return null. Localised strings come from
 * the game's localisation manager, and a result equal to its key counts as unresolved.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Reflection;
using TMPro;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds no fields and every member is static, so each result depends only on the arguments,
    /// the scene hierarchy and EventSystem.current at call time.
    /// </summary>
    internal static class UnitySelectionDescriber
    {
        /// <summary>
        /// Adds or reuses an AccessibilityPanelNavigator on the component's game object, but only
        /// when the runtime type's full name is exactly one of the two panel names below, so
        /// subclasses are rejected too. Returns null for non-components, destroyed components and
        /// any other type.
        /// </summary>
        public static AccessibilityPanelNavigator AttachPanelNavigator(object instance)
        {
            Component component = instance as Component;
            // The cast fails for non-components, and the == null test uses Unity's overloaded
            // equality, so a destroyed component also stops here.
            if (component == null || component.gameObject == null)
            {
                return null;
            }

            Type type = instance.GetType();
            string fullName = type != null ? type.FullName : string.Empty;
            if (fullName != "Mortal.Core.SystemSettingPanel" && fullName != "Mortal.Core.LibraryPanel")
            {
                return null;
            }

            // Reusing an existing navigator keeps repeated calls from stacking several on one
            // object; Initialize still runs each time, so the navigator is rebound to the instance
            // passed now.
            AccessibilityPanelNavigator navigator = component.gameObject.GetComponent<AccessibilityPanelNavigator>();
            if (navigator == null)
            {
                navigator = component.gameObject.AddComponent<AccessibilityPanelNavigator>();
            }

            navigator.Initialize(instance);
            return navigator;
        }

        /// <summary>
        /// Same pattern as AttachPanelNavigator, limited to the one title manager type and
        /// returning null for anything else.
        /// </summary>
        public static TitleMenuNavigator AttachTitleMenuNavigator(object instance)
        {
            Component component = instance as Component;
            if (component == null || component.gameObject == null)
            {
                return null;
            }

            Type type = instance.GetType();
            string fullName = type != null ? type.FullName : string.Empty;
            if (fullName != "Mortal.Core.TitleManager")
            {
                return null;
            }

            TitleMenuNavigator navigator = component.gameObject.GetComponent<TitleMenuNavigator>();
            if (navigator == null)
            {
                navigator = component.gameObject.AddComponent<TitleMenuNavigator>();
            }

            navigator.Initialize(instance);
            return navigator;
        }

        /// <summary>
        /// Overload with no fallback label that includes the control value.
        /// </summary>
        public static SelectionDescription DescribeObject(object instance)
        {
            return DescribeObject(instance, string.Empty, true);
        }

        /// <summary>
        /// Builds the key and spoken text for a selected object. An exact library panel instance,
        /// or anything that is not a GameObject or Component, gives an empty key and text.
        /// Otherwise the key is the object's instance ID and the text comes from the first
        /// describer in the chain that returns something.
        /// </summary>
        public static SelectionDescription DescribeObject(object instance, string fallbackLabel, bool includeControlValue)
        {
            Type type = instance != null ? instance.GetType() : null;
            string fullName = type != null ? type.FullName : string.Empty;
            // This check runs before any hierarchy search, so a library panel is never described
            // by the chain or by its label.
            if (fullName == "Mortal.Core.LibraryPanel")
            {
                return new SelectionDescription(string.Empty, string.Empty);
            }

            GameObject gameObject = ResolveGameObject(instance);
            if (gameObject == null)
            {
                return new SelectionDescription(string.Empty, string.Empty);
            }

            // The describers run in this fixed order and the first non-empty text wins. Several of
            // them search parents and children, so one selection can match more than one
            // describer. For example, an object inside a save slot panel is read as a save slot
            // even if a position component is also in its hierarchy. Reordering these calls
            // changes the description that shared hierarchies get.
            string slot = DescribeSaveSlot(gameObject);
            if (slot.Length == 0)
            {
                slot = DescribeFreePositionController(gameObject);
            }
            if (slot.Length == 0)
            {
                slot = DescribePositionOptionButton(gameObject);
            }
            if (slot.Length == 0)
            {
                slot = DescribePositionOptionPanel(gameObject);
            }
            if (slot.Length == 0)
            {
                slot = DescribeNormalOptionButton(gameObject);
            }
            if (slot.Length == 0)
            {
                slot = DescribeBreakOptionButton(gameObject);
            }
            if (slot.Length == 0)
            {
                slot = DescribeMenuToggleButton(gameObject);
            }

            // Generic path. A cleaned caller-supplied label wins over the label read from the UI,
            // and the control value is added only when includeControlValue is true.
            // AnnouncementText.WithValue then combines the two parts.
            if (slot.Length == 0)
            {
                string label = AccessibleText.Clean(fallbackLabel);
                if (label.Length == 0)
                {
                    label = UiTextReader.GetLabel(gameObject);
                }

                string value = includeControlValue ? DescribeControlValue(gameObject) : string.Empty;
                slot = AnnouncementText.WithValue(label, value);
            }
            // The same live object yields the same key on every call, and different objects yield
            // different keys.
            return new SelectionDescription(BuildKey(gameObject), slot);
        }

        /// <summary>
        /// Adapts the component overload to the string chain. With no related controller, the
        /// overload returns an empty description, and its empty text lets DescribeObject move on to
        /// the next describer.
        /// </summary>
        private static string DescribeFreePositionController(GameObject gameObject)
        {
            Component component = FindRelatedComponentByType(gameObject, "Mortal.Free.PositionController");
            SelectionDescription result = DescribeFreePositionController(component);
            return result == null ? string.Empty : result.Text;
        }

        /// <summary>
        /// Composes the title, action cost and localised dialog of a free position controller.
        /// Unlike the story-text path, the description part here is the resolved dialog.
        /// </summary>
        internal static SelectionDescription DescribeFreePositionController(Component positionController)
        {
            if (positionController == null)
            {
                return new SelectionDescription(string.Empty, string.Empty);
            }

            string title = ResolveFreePositionTitle(positionController);
            string action = ResolveFreePositionActionCost(positionController);
            string dialog = ResolveFreePositionDialog(positionController);
            string slot = FreePositionText.Build(title, action, dialog);
            // The diagnostic logs the dialog only as a 64-character preview and logs the
            // announcement only by its length.
            AccessibilityRuntime.WriteDiagnostic(
                "DescribeFreePositionController object=" + ObjectName(positionController) +
                " title=" + title +
                " cost=" + action +
                " desc=" + Preview(dialog) +
                " announced=" + slot.Length +
                " currentSelected=" + CurrentSelectedObjectName());
            return new SelectionDescription(BuildKey(positionController.gameObject), slot);
        }

        /// <summary>
        /// Describes the selected position choice only when its description matches the given story
        /// text. RuntimeScanPolicy decides from the cleaned text, and from whether a related free
        /// position controller or position option button exists, whether matching is tried at all.
        /// The free controller is tried first, then the option button. When neither matches, an
        /// empty description is returned.
        /// </summary>
        public static SelectionDescription DescribePositionForStoryText(string storyText)
        {
            string cleanedStoryText = AccessibleText.Clean(storyText);
            // This path uses EventSystem.current's selection rather than an object argument. With
            // no event system or no selection, neither component is found.
            GameObject selectedGameObject = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            Component freePosition = selectedGameObject != null ? FindRelatedComponentByType(selectedGameObject, "Mortal.Free.PositionController") : null;
            Component positionOption = selectedGameObject != null ? FindRelatedComponentByType(selectedGameObject, "Mortal.Core.PositionOptionButton") : null;
            bool interactionContextExists = freePosition != null || positionOption != null;
            if (!RuntimeScanPolicy.ShouldTryPositionStoryMatch(cleanedStoryText, interactionContextExists))
            {
                return new SelectionDescription(string.Empty, string.Empty);
            }

            // A match on the free controller takes priority; the option button is consulted only
            // when that description is empty.
            SelectionDescription freePositionDescription = DescribeFreePositionForStoryText(cleanedStoryText, freePosition);
            if (freePositionDescription != null && !freePositionDescription.IsEmpty)
            {
                return freePositionDescription;
            }

            SelectionDescription positionOptionDescription = TryDescribePositionOptionButtonForStoryText(positionOption, cleanedStoryText);
            if (positionOptionDescription != null && !positionOptionDescription.IsEmpty)
            {
                return positionOptionDescription;
            }

            return new SelectionDescription(string.Empty, string.Empty);
        }

        /// <summary>
        /// Wraps the controller match so that a null controller gives an empty description rather
        /// than a reflection lookup on null.
        /// </summary>
        private static SelectionDescription DescribeFreePositionForStoryText(string storyText, Component selected)
        {
            if (selected != null)
            {
                SelectionDescription selectedDescription = TryDescribeFreePositionController(selected, storyText, true);
                if (selectedDescription != null && !selectedDescription.IsEmpty)
                {
                    return selectedDescription;
                }
            }

            return new SelectionDescription(string.Empty, string.Empty);
        }

        /// <summary>
        /// Reads the option's first non-empty title, type and description texts. It builds the
        /// announcement only when PositionOptionText.MatchesDescription accepts the description
        /// against the story text.
        /// </summary>
        private static SelectionDescription TryDescribePositionOptionButtonForStoryText(Component component, string storyText)
        {
            if (component == null)
            {
                return new SelectionDescription(string.Empty, string.Empty);
            }

            string title = ReadFirstTextArray(component, "_titleText");
            string type = ReadFirstTextArray(component, "_typeText");
            string desc = ReadFirstTextArray(component, "_descText");
            if (!PositionOptionText.MatchesDescription(desc, storyText))
            {
                return new SelectionDescription(string.Empty, string.Empty);
            }

            string slot = PositionOptionText.Build(title, type, desc);
            AccessibilityRuntime.WriteDiagnostic(
                "DescribePositionForStoryText matched selected option=" + ObjectName(component) +
                " title=" + title +
                " type=" + type +
                " desc=" + Preview(desc) +
                " announced=" + slot.Length +
                " selected=" + CurrentSelectedObjectName());
            return new SelectionDescription(BuildKey(component.gameObject), slot);
        }

        /// <summary>
        /// Matches on the controller's localised dialog but builds the announcement from storyText
        /// itself. The spoken description is therefore the text passed in, not the dialog string
        /// that matched it.
        /// </summary>
        private static SelectionDescription TryDescribeFreePositionController(Component positionController, string storyText, bool selected)
        {
            string dialog = ResolveFreePositionDialog(positionController);
            if (!PositionOptionText.MatchesDescription(dialog, storyText))
            {
                return new SelectionDescription(string.Empty, string.Empty);
            }

            string title = ResolveFreePositionTitle(positionController);
            string action = ResolveFreePositionActionCost(positionController);
            string slot = FreePositionText.Build(title, action, storyText);
            AccessibilityRuntime.WriteDiagnostic(
                "DescribeFreePositionForStoryText matched selected=" + selected +
                " object=" + ObjectName(positionController) +
                " title=" + title +
                " cost=" + action +
                " dialog=" + Preview(dialog) +
                " announced=" + slot.Length +
                " currentSelected=" + CurrentSelectedObjectName());
            return new SelectionDescription(BuildKey(positionController.gameObject), slot);
        }

        /// <summary>
        /// Tries four sources in order: the localised title for the enum's StringValue key, the
        /// enum's ToString, the tooltip's label, and the controller's object name. For example, if
        /// _position carries the string "Gate", the key is "Position/title/Gate". If the resolver
        /// returns that key unchanged or nothing, the enum's name is used instead.
        /// </summary>
        private static string ResolveFreePositionTitle(Component positionController)
        {
            object position = GetFieldValue(positionController, "_position");
            string positionKey = ResolveEnumStringValue(position);
            if (positionKey.Length > 0)
            {
                string resolved = ResolveLocalizedText("Position/title/" + positionKey);
                if (IsResolvedLocalizedText(resolved, "Position/title/" + positionKey))
                {
                    return resolved;
                }
            }

            // For an enum value, ToString gives the member name, or the number when no member is
            // defined for it. This step is skipped only when _position is missing or cleans to
            // empty.
            string enumName = position != null ? AccessibleText.Clean(position.ToString()) : string.Empty;
            if (enumName.Length > 0)
            {
                return enumName;
            }

            GameObject tooltip = GetFieldValue(positionController, "_tooltip") as GameObject;
            if (tooltip != null)
            {
                // Inactive text is included so that a hidden tooltip still yields a label; a label
                // equal to the tooltip's own name is treated as no label.
                string tooltipLabel = UiTextReader.GetLabelIncludingInactive(tooltip);
                if (tooltipLabel.Length > 0 && tooltipLabel != tooltip.name)
                {
                    return tooltipLabel;
                }
            }

            return positionController != null && positionController.gameObject != null
                ? AccessibleText.Clean(positionController.gameObject.name)
                : string.Empty;
        }

        /// <summary>
        /// Prefers the displayed cost text. Otherwise an int _costAction is formatted after a fixed
        /// prefix and a space, so 2 ends in " 2". Any other field type, or a missing field, gives
        /// empty text.
        /// </summary>
        private static string ResolveFreePositionActionCost(Component positionController)
        {
            string actionText = ReadTextField(positionController, "_costActionText");
            if (actionText.Length > 0)
            {
                return actionText;
            }

            object action = GetFieldValue(positionController, "_costAction");
            if (action is int)
            {
                return "行动消耗 " + ((int)action).ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Follows _positionData, its GetDialog() result and that result's Dialog member; each
        /// helper returns null for a null instance, so any missing link ends in empty text. The key
        /// is localised under "Position/Dialog/", and the raw key is returned when localisation
        /// fails. For example, key "d01" with no translation returns "d01".
        /// </summary>
        private static string ResolveFreePositionDialog(Component positionController)
        {
            object positionData = GetFieldValue(positionController, "_positionData");
            object dialogObject = InvokeMethod(positionData, "GetDialog");
            string dialogKey = ReadStringMember(dialogObject, "Dialog");
            if (dialogKey.Length == 0)
            {
                return string.Empty;
            }

            string key = "Position/Dialog/" + dialogKey;
            string resolved = ResolveLocalizedText(key);
            return IsResolvedLocalizedText(resolved, key) ? resolved : dialogKey;
        }

        /// <summary>
        /// Reads the same three fields as the story-text path but skips the match, so any related
        /// option button is described.
        /// </summary>
        private static string DescribePositionOptionButton(GameObject gameObject)
        {
            Component component = FindRelatedComponentByType(gameObject, "Mortal.Core.PositionOptionButton");
            if (component == null)
            {
                return string.Empty;
            }

            string title = ReadFirstTextArray(component, "_titleText");
            string type = ReadFirstTextArray(component, "_typeText");
            string desc = ReadFirstTextArray(component, "_descText");
            string slot = PositionOptionText.Build(title, type, desc);
            WriteMenuDialogDiagnostic("DescribePositionOptionButton", gameObject, component, slot);
            return slot;
        }

        /// <summary>
        /// The panel exposes two single text fields, and its announcement has no description part.
        /// </summary>
        private static string DescribePositionOptionPanel(GameObject gameObject)
        {
            Component component = FindRelatedComponentByType(gameObject, "Mortal.Core.PositionOptionPanel");
            if (component == null)
            {
                return string.Empty;
            }

            string title = ReadTextField(component, "_text1");
            string type = ReadTextField(component, "_text2");
            string slot = PositionOptionText.Build(title, type, string.Empty);
            AccessibilityRuntime.WriteDiagnostic(
                "DescribePositionOptionPanel object=" + (gameObject != null ? gameObject.name : "<null>") +
                " panel=" + (component != null ? component.gameObject.name : "<null>") +
                " title=" + title +
                " type=" + type +
                " announced=" + slot.Length);
            return slot;
        }

        /// <summary>
        /// Announces the first non-empty entry of the option's _text array unchanged. If every
        /// entry is empty, the result is empty and the chain continues.
        /// </summary>
        private static string DescribeNormalOptionButton(GameObject gameObject)
        {
            Component component = FindRelatedComponentByType(gameObject, "Mortal.Core.NormalOptionButton");
            if (component == null)
            {
                return string.Empty;
            }

            string option = ReadFirstTextArray(component, "_text");
            WriteMenuDialogDiagnostic("DescribeNormalOptionButton", gameObject, component, option);
            return option;
        }

        /// <summary>
        /// _typeText is read as a single text field, while the other three are arrays whose first
        /// non-empty entry is used; BreakOptionText.Build joins all four.
        /// </summary>
        private static string DescribeBreakOptionButton(GameObject gameObject)
        {
            Component component = FindRelatedComponentByType(gameObject, "Mortal.Core.BreakOptionButton");
            if (component == null)
            {
                return string.Empty;
            }

            string type = ReadTextField(component, "_typeText");
            string title = ReadFirstTextArray(component, "_titleText");
            string action = ReadFirstTextArray(component, "_actionText");
            string contribute = ReadFirstTextArray(component, "_contributeText");
            string option = BreakOptionText.Build(type, title, action, contribute);
            WriteMenuDialogDiagnostic("DescribeBreakOptionButton", gameObject, component, option);
            return option;
        }

        /// <summary>
        /// Diagnostic only, with no effect on the announcement. It finds the nearest menu dialog
        /// above the option (or above the object when there is no option), counts its cached
        /// buttons and the active, enabled ones, and records which cached button is related to the
        /// selected object.
        /// </summary>
        private static void WriteMenuDialogDiagnostic(string prefix, GameObject gameObject, Component option, string announcement)
        {
            Component dialog = FindParentComponent(option != null ? option.gameObject : gameObject, "Mortal.Core.CustomMenuDialog");
            Button[] buttons = dialog != null ? GetFieldValue(dialog, "cachedButtons") as Button[] : null;
            int count = buttons != null ? buttons.Length : 0;
            int active = 0;
            int index = -1;
            string matchedName = string.Empty;
            if (buttons != null)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    Button button = buttons[i];
                    if (button == null)
                    {
                        continue;
                    }

                    if (button.isActiveAndEnabled)
                    {
                        active++;
                    }

                    // The loop does not break, so when several buttons relate to the object the
                    // last one is recorded. For example, if buttons 1 and 3 both match, the index
                    // is 3. An index of -1 means none matched.
                    if (gameObject != null && button.gameObject != null && AreRelated(gameObject.transform, button.transform))
                    {
                        index = i;
                        matchedName = button.gameObject.name;
                    }
                }
            }

            AccessibilityRuntime.WriteDiagnostic(
                prefix +
                " object=" + (gameObject != null ? gameObject.name : "<null>") +
                " option=" + (option != null ? option.gameObject.name : "<null>") +
                " dialog=" + (dialog != null ? dialog.gameObject.name : "<null>") +
                " cachedButtons=" + count +
                " activeButtons=" + active +
                " index=" + index +
                " button=" + matchedName +
                " announced=" + announcement.Length);
        }
        /// <summary>
        /// Recognises a menu toggle button either around the selected object or through the
        /// MenuPanel button field related to it. The label is read from the panel button when one
        /// is found, otherwise from the toggle, and MenuButtonAnnouncement.Build adds the locked
        /// state. gameObject is not null here because DescribeObject checks it first.
        /// </summary>
        private static string DescribeMenuToggleButton(GameObject gameObject)
        {
            Component toggle = FindRelatedComponentByType(gameObject, "Mortal.Core.MenuToggleButton");
            Component menuPanel = FindParentComponent(gameObject, "Mortal.Core.MenuPanel");
            Button panelButton = FindMenuPanelButton(menuPanel, gameObject);
            // The selection may sit on the panel's button rather than near the toggle, so the
            // toggle is searched again around that button.
            if (toggle == null && panelButton != null)
            {
                toggle = FindRelatedComponentByType(panelButton.gameObject, "Mortal.Core.MenuToggleButton");
            }
            if (toggle == null)
            {
                return string.Empty;
            }

            GameObject labelObject = panelButton != null ? panelButton.gameObject : toggle.gameObject;
            string label = UiTextReader.GetLabel(labelObject);
            // A label identical to the object's name is discarded as not being real text. The
            // search that includes inactive objects then gives hidden labels a chance.
            if (label == labelObject.name)
            {
                label = string.Empty;
            }
            if (label.Length == 0)
            {
                label = UiTextReader.GetLabelIncludingInactive(labelObject);
                if (label == labelObject.name)
                {
                    label = string.Empty;
                }
            }
            // As a last resort, a fixed save label is chosen from field identity or object names;
            // otherwise the label stays empty.
            if (label.Length == 0)
            {
                label = GetMenuButtonFallbackLabel(gameObject, menuPanel, panelButton);
            }

            // The locked check uses the panel button's object when one was found, otherwise the
            // selected object.
            bool locked = IsMenuToggleLocked(toggle, panelButton != null ? panelButton.gameObject : gameObject);
            string slot = MenuButtonAnnouncement.Build(label, locked);
            AccessibilityRuntime.WriteDiagnostic(
                "DescribeMenuToggleButton object=" + gameObject.name +
                " toggle=" + (toggle != null ? toggle.gameObject.name : "<null>") +
                " panelButton=" + (panelButton != null ? panelButton.gameObject.name : "<null>") +
                " label=" + label +
                " locked=" + locked +
                " announced=" + slot.Length);
            return slot;
        }

        /// <summary>
        /// Counts as locked when the toggle's Active property is false, its _active field is false,
        /// or the object's Selectable is inactive or not interactable. A true or missing flag does
        /// not end the checks, so Active true with _active false still counts as locked. Without a
        /// Selectable, the result rests on the two flags alone.
        /// </summary>
        private static bool IsMenuToggleLocked(Component menuToggle, GameObject gameObject)
        {
            object active = GetPropertyValue(menuToggle, "Active");
            if (active is bool && !(bool)active)
            {
                return true;
            }

            active = GetFieldValue(menuToggle, "_active");
            if (active is bool && !(bool)active)
            {
                return true;
            }

            Selectable selectable = gameObject.GetComponent<Selectable>();
            return selectable != null && (!selectable.IsActive() || !selectable.IsInteractable());
        }

        /// <summary>
        /// Returns the fixed save label when the button is the panel's save button or lies in its
        /// save toggle, or when the object or any ancestor name matches a save-related name per
        /// ButtonObjectNameMatcher. Without a MenuPanel nothing is returned, even if names would
        /// match.
        /// </summary>
        private static string GetMenuButtonFallbackLabel(GameObject gameObject, Component menuPanel, Button menuPanelButton)
        {
            if (menuPanel == null)
            {
                return string.Empty;
            }

            if (IsMenuPanelButton(menuPanel, menuPanelButton, "_saveButton", "_saveMenuToggleButton"))
            {
                return "存档";
            }

            Transform current = gameObject != null ? gameObject.transform : null;
            while (current != null)
            {
                string name = current.gameObject.name;
                if (ButtonObjectNameMatcher.ContainsAny(
                    name,
                    "SaveButton",
                    "SaveMenu",
                    "MenuButton_Save"))
                {
                    return "存档";
                }
                current = current.parent;
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks the panel's button fields in this fixed order and returns the first one related
        /// to the selected object, meaning the same object, an ancestor or a descendant. The order
        /// decides the result when buttons are nested.
        /// </summary>
        private static Button FindMenuPanelButton(Component menuPanel, GameObject gameObject)
        {
            if (menuPanel == null || gameObject == null)
            {
                return null;
            }

            string[] fields = new string[]
            {
                "_continueButton",
                "_saveButton",
                "_loadButton",
                "_systemSettingButton",
                "_titleButton",
                "_giveupButton",
                "_confirmSaveButton",
                "_cancelSaveButton"
            };
            for (int i = 0; i < fields.Length; i++)
            {
                Button button = GetFieldValue(menuPanel, fields[i]) as Button;
                if (button != null && button.gameObject != null && AreRelated(gameObject.transform, button.transform))
                {
                    return button;
                }
            }

            // A selection related to the save toggle maps to the _saveButton field, which may
            // itself be null.
            object saveToggle = GetFieldValue(menuPanel, "_saveMenuToggleButton");
            Component saveToggleComponent = saveToggle as Component;
            if (saveToggleComponent != null && saveToggleComponent.gameObject != null && AreRelated(gameObject.transform, saveToggleComponent.transform))
            {
                return GetFieldValue(menuPanel, "_saveButton") as Button;
            }

            return null;
        }

        /// <summary>
        /// True when the button is the panel's field button itself, or is related in either
        /// direction to the panel's toggle component.
        /// </summary>
        private static bool IsMenuPanelButton(Component menuPanel, Button button, string buttonField, string toggleField)
        {
            if (menuPanel == null || button == null)
            {
                return false;
            }

            Button directButton = GetFieldValue(menuPanel, buttonField) as Button;
            if (directButton != null && directButton == button)
            {
                return true;
            }

            object toggleValue = GetFieldValue(menuPanel, toggleField);
            Component toggle = toggleValue as Component;
            return toggle != null && button.gameObject != null && AreRelated(button.transform, toggle.transform);
        }

        /// <summary>
        /// Searches by full type name in three widening steps: the object's own components, then
        /// the nearest match up the parent chain, then the first match among descendants. The last
        /// two steps include inactive objects. Comparing names finds the game's types without
        /// referencing them and never matches subclasses.
        /// </summary>
        private static Component FindRelatedComponentByType(GameObject gameObject, string fullTypeName)
        {
            Component component = GetComponentByType(gameObject, fullTypeName);
            if (component != null)
            {
                return component;
            }

            component = FindParentComponent(gameObject, fullTypeName);
            if (component != null)
            {
                return component;
            }

            if (gameObject == null)
            {
                return null;
            }

            // A deep inactive child can be returned here when neither the object nor any ancestor
            // matches.
            Component[] components = gameObject.GetComponentsInChildren<Component>(true);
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
        /// True when either transform is an ancestor of the other, and also when both are the same
        /// transform, because IsChildOf tests the starting transform first.
        /// </summary>
        private static bool AreRelated(Transform left, Transform right)
        {
            return left != null && right != null && (IsChildOf(left, right) || IsChildOf(right, left));
        }

        /// <summary>
        /// Walks up the parent chain from child, testing each transform, until it reaches the root.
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
        /// Reads an array field and an int index field by name and describes the indexed element.
        /// The cast to object[] succeeds for any reference-type array through array covariance, but
        /// not for lists or value-type arrays. For example, three items with index 3, or a missing
        /// index field (read as -1), logs a failure and returns an empty description.
        /// </summary>
        public static SelectionDescription DescribeIndexedNavigation(object instance, string itemsFieldName, string indexFieldName)
        {
            object[] items = GetFieldValue(instance, itemsFieldName) as object[];
            object indexValue = GetFieldValue(instance, indexFieldName);
            int index = indexValue is int ? (int)indexValue : -1;
            if (items == null || index < 0 || index >= items.Length)
            {
                AccessibilityRuntime.WriteDiagnostic(
                    "DescribeIndexedNavigation failed instance=" + ObjectName(instance) +
                    " field=" + itemsFieldName +
                    " count=" + (items != null ? items.Length : 0) +
                    " index=" + index);
                return new SelectionDescription(string.Empty, string.Empty);
            }

            // The element goes through the full DescribeObject chain with no fallback label and
            // with the control value included.
            SelectionDescription description = DescribeObject(items[index]);
            AccessibilityRuntime.WriteDiagnostic(
                "DescribeIndexedNavigation instance=" + ObjectName(instance) +
                " field=" + itemsFieldName +
                " count=" + items.Length +
                " index=" + index +
                " item=" + ObjectName(items[index]) +
                " announced=" + (description != null ? description.Text.Length : 0));
            return description;
        }

        /// <summary>
        /// The three panel types are searched one after another across the whole parent chain, so a
        /// LoadSlotPanel anywhere above wins over a nearer auto or recent slot panel. Emptiness
        /// comes from an IsEmpty property, otherwise from the inverse of HasSaveData, otherwise the
        /// slot is taken as not empty.
        /// </summary>
        private static string DescribeSaveSlot(GameObject gameObject)
        {
            Component slotPanel = FindParentComponent(gameObject, "Mortal.Core.LoadSlotPanel") ??
                FindParentComponent(gameObject, "Mortal.Core.AutoSaveSlotPanel") ??
                FindParentComponent(gameObject, "Mortal.Core.RecentSaveSlotPanel");
            if (slotPanel == null)
            {
                return string.Empty;
            }

            // slot comes from the single _slotText field, while time and timer take the first
            // non-empty entries of _titleText and _timeText; a missing field gives empty text.
            string slot = ReadTextField(slotPanel, "_slotText");
            string time = ReadFirstTextArray(slotPanel, "_titleText");
            string timer = ReadFirstTextArray(slotPanel, "_timeText");
            string group = DescribeSaveSlotGroup(slotPanel);
            bool empty = false;
            object emptyValue = GetPropertyValue(slotPanel, "IsEmpty");
            if (emptyValue is bool)
            {
                empty = (bool)emptyValue;
            }
            else
            {
                object hasSaveData = GetPropertyValue(slotPanel, "HasSaveData");
                if (hasSaveData is bool)
                {
                    empty = !(bool)hasSaveData;
                }
            }

            return AnnouncementText.SaveSlot(group, slot, time, timer, empty);
        }

        /// <summary>
        /// Maps the exact panel type to a fixed group label. For auto-save panels, the panel's own
        /// label picks a sub-group by substring, checked in this order, so a label containing two
        /// keywords takes the first one checked. Unknown types give empty text.
        /// </summary>
        private static string DescribeSaveSlotGroup(Component slotPanel)
        {
            if (slotPanel == null)
            {
                return string.Empty;
            }

            Type type = slotPanel.GetType();
            string fullName = type != null ? type.FullName : string.Empty;
            if (fullName == "Mortal.Core.RecentSaveSlotPanel")
            {
                return "最近存档";
            }

            if (fullName == "Mortal.Core.LoadSlotPanel")
            {
                return "手动存档";
            }

            if (fullName == "Mortal.Core.AutoSaveSlotPanel")
            {
                string label = UiTextReader.GetLabel(slotPanel.gameObject);
                if (label.IndexOf("剧情", StringComparison.Ordinal) >= 0)
                {
                    return "自动存档 剧情";
                }

                if (label.IndexOf("养成", StringComparison.Ordinal) >= 0)
                {
                    return "自动存档 养成";
                }

                if (label.IndexOf("战斗", StringComparison.Ordinal) >= 0)
                {
                    return "自动存档 战斗";
                }

                return "自动存档";
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks Toggle, Slider, legacy Dropdown and TMP_Dropdown in that order on the object and
        /// then its parents, and returns the value of the first one found. A Slider nested under a
        /// Toggle is therefore read as the toggle's state.
        /// </summary>
        private static string DescribeControlValue(GameObject gameObject)
        {
            Toggle toggle = gameObject.GetComponent<Toggle>() ?? gameObject.GetComponentInParent<Toggle>();
            if (toggle != null)
            {
                return toggle.isOn ? "已开启" : "已关闭";
            }

            Slider slider = gameObject.GetComponent<Slider>() ?? gameObject.GetComponentInParent<Slider>();
            if (slider != null)
            {
                // The format "0.##" drops trailing zeros and keeps at most two decimals: 1 gives
                // "1", 0.5 gives "0.5" and 0.333 gives "0.33". The decimal separator follows the
                // current culture.
                return slider.value.ToString("0.##");
            }

            Dropdown dropdown = gameObject.GetComponent<Dropdown>() ?? gameObject.GetComponentInParent<Dropdown>();
            // A negative or out-of-range selection index gives no value here and falls through to
            // the next control type instead of throwing.
            if (dropdown != null && dropdown.options != null && dropdown.value >= 0 && dropdown.value < dropdown.options.Count)
            {
                return dropdown.options[dropdown.value] == null ? string.Empty : AccessibleText.Clean(dropdown.options[dropdown.value].text);
            }

            TMP_Dropdown tmpDropdown = gameObject.GetComponent<TMP_Dropdown>() ?? gameObject.GetComponentInParent<TMP_Dropdown>();
            if (tmpDropdown != null && tmpDropdown.options != null && tmpDropdown.value >= 0 && tmpDropdown.value < tmpDropdown.options.Count)
            {
                return tmpDropdown.options[tmpDropdown.value] == null ? string.Empty : AccessibleText.Clean(tmpDropdown.options[tmpDropdown.value].text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Accepts a GameObject or any Component; other values, including plain C# objects and
        /// null, give null.
        /// </summary>
        private static GameObject ResolveGameObject(object instance)
        {
            GameObject gameObject = instance as GameObject;
            if (gameObject != null)
            {
                return gameObject;
            }

            Component component = instance as Component;
            if (component != null)
            {
                return component.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Instance IDs differ between live objects, so a recreated object gets a new key.
        /// </summary>
        private static string BuildKey(GameObject gameObject)
        {
            return gameObject != null ? gameObject.GetInstanceID().ToString() : string.Empty;
        }

        /// <summary>
        /// Appends a 64-character preview of value to target, with " | " between entries; a value
        /// that cleans to empty adds nothing.
        /// </summary>
        private static void AppendPreview(ref string target, string value)
        {
            string cleaned = AccessibleText.Clean(value);
            if (cleaned.Length == 0)
            {
                return;
            }

            if (target.Length > 0)
            {
                target += " | ";
            }

            target += Preview(cleaned);
        }

        /// <summary>
        /// Cleans the text, then cuts it to 64 characters for diagnostics; a 100-character dialog
        /// logs only its first 64.
        /// </summary>
        private static string Preview(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            return cleaned.Length > 64 ? cleaned.Substring(0, 64) : cleaned;
        }

        /// <summary>
        /// Formats the EventSystem selection as name#instanceID for diagnostics, or returns
        /// "&lt;null&gt;" when there is no event system or no selection.
        /// </summary>
        private static string CurrentSelectedObjectName()
        {
            EventSystem current = EventSystem.current;
            if (current == null || current.currentSelectedGameObject == null)
            {
                return "<null>";
            }

            GameObject selected = current.currentSelectedGameObject;
            return selected.name + "#" + selected.GetInstanceID();
        }

        /// <summary>
        /// Runs the related-component search from the current EventSystem selection; returns null
        /// when nothing is selected.
        /// </summary>
        private static Component FindCurrentSelectedComponentByType(string fullTypeName)
        {
            EventSystem current = EventSystem.current;
            if (current == null || current.currentSelectedGameObject == null)
            {
                return null;
            }

            return FindRelatedComponentByType(current.currentSelectedGameObject, fullTypeName);
        }

        /// <summary>
        /// Unity objects, components included, are logged as name#instanceID. Any other value is
        /// logged by its type's full name, and null as "&lt;null&gt;".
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
        /// Reads a string attached to an enum member through any attribute whose type name contains
        /// "StringValue", ignoring case, trying its Value, StringValue and _value members in turn.
        /// The first attribute with a non-empty string wins.
        /// </summary>
        private static string ResolveEnumStringValue(object enumValue)
        {
            if (enumValue == null)
            {
                return string.Empty;
            }

            Type type = enumValue.GetType();
            // Enum.GetName returns null for a value with no named member, such as a combination of
            // flags, which gives empty text.
            string enumName = Enum.GetName(type, enumValue);
            if (string.IsNullOrEmpty(enumName))
            {
                return string.Empty;
            }

            FieldInfo field = type.GetField(enumName);
            if (field == null)
            {
                return string.Empty;
            }

            object[] attributes = field.GetCustomAttributes(false);
            for (int i = 0; i < attributes.Length; i++)
            {
                object attribute = attributes[i];
                Type attributeType = attribute != null ? attribute.GetType() : null;
                if (attributeType == null || attributeType.Name.IndexOf("StringValue", StringComparison.OrdinalIgnoreCase) < 0)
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
        /// Finds the game's localisation manager type among loaded assemblies, then calls
        /// Instance.LocaleResolver.GetString(key) through reflection. Any missing link gives empty
        /// text, including a type that is not loaded yet, because each helper returns null for a
        /// null instance.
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

            object localization = GetStaticPropertyValue(localizationType, "Instance");
            object resolver = GetPropertyValue(localization, "LocaleResolver");
            object value = InvokeMethod(resolver, "GetString", key);
            return value == null ? string.Empty : AccessibleText.Clean(value.ToString());
        }

        /// <summary>
        /// Text counts as a real translation only when it is non-empty after cleaning and differs
        /// from the cleaned key, so a resolver that echoes the key counts as missing.
        /// </summary>
        private static bool IsResolvedLocalizedText(string text, string key)
        {
            string cleanedText = AccessibleText.Clean(text);
            string cleanedKey = AccessibleText.Clean(key);
            return cleanedText.Length > 0 && cleanedText != cleanedKey;
        }

        /// <summary>
        /// GetComponentsInParent lists the object's own components first and then each ancestor's
        /// in turn, inactive ones included, so the nearest match wins.
        /// </summary>
        private static Component FindParentComponent(GameObject gameObject, string fullTypeName)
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
        /// Searches only the object's own components, returning the first exact full-name match in
        /// GetComponents order.
        /// </summary>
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
        /// Asks each loaded assembly for the type without throwing. The first assembly that has it
        /// wins, and null is returned when none does.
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
        /// Handles both a legacy UI Text and a TextMeshPro text in one field; any other type or a
        /// missing field gives empty text.
        /// </summary>
        private static string ReadTextField(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            Text legacyText = value as Text;
            if (legacyText != null)
            {
                return AccessibleText.Clean(legacyText.text);
            }

            TMP_Text tmpText = value as TMP_Text;
            if (tmpText != null)
            {
                return AccessibleText.Clean(tmpText.text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first entry that cleans to non-empty text, skipping null entries; for
        /// example, [null, "", "Sword"] yields "Sword". Both legacy Text arrays and TextMeshPro
        /// text arrays are read, and other field types give empty text.
        /// </summary>
        private static string ReadFirstTextArray(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            Text[] legacyTexts = value as Text[];
            if (legacyTexts != null)
            {
                for (int i = 0; i < legacyTexts.Length; i++)
                {
                    if (legacyTexts[i] == null)
                    {
                        continue;
                    }

                    string text = AccessibleText.Clean(legacyTexts[i].text);
                    if (text.Length > 0)
                    {
                        return text;
                    }
                }
            }

            TMP_Text[] tmpTexts = value as TMP_Text[];
            if (tmpTexts != null)
            {
                for (int i = 0; i < tmpTexts.Length; i++)
                {
                    if (tmpTexts[i] == null)
                    {
                        continue;
                    }

                    string text = AccessibleText.Clean(tmpTexts[i].text);
                    if (text.Length > 0)
                    {
                        return text;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Tries the property first, then a field of the same name, so a property that returns null
        /// falls back to the field. The value's ToString is cleaned, so numbers and enums are read
        /// as text too.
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
        /// Walks up the base types because these binding flags do not return private members
        /// declared on a base class. A getter that throws is reported as null, which callers cannot
        /// tell apart from a null value.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null)
                {
                    try
                    {
                        return property.GetValue(instance, null);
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
        /// Same base-type walk for static properties, read with a null target; a getter that throws
        /// gives null.
        /// </summary>
        private static object GetStaticPropertyValue(Type type, string propertyName)
        {
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null)
                {
                    try
                    {
                        return property.GetValue(null, null);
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
        /// Same base-type walk for fields, so private fields declared on a base class are still
        /// found; a failed read gives null.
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
        /// Invokes the first method on the instance's type or a base type that FindMethod accepts.
        /// No match or an exception from the call returns null. A call with no extra arguments
        /// passes an empty array and matches only parameterless methods.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo method = FindMethod(type, methodName, args);
                if (method != null)
                {
                    try
                    {
                        return method.Invoke(instance, args);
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
        /// Matches on name and parameter count, then requires each non-null argument to be an
        /// instance of its parameter's type; a null argument matches any parameter. The first match
        /// in GetMethods order is returned, and that order is not fixed, so overloads that accept
        /// the same arguments may resolve either way.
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
                int expected = args != null ? args.Length : 0;
                if (parameters.Length != expected)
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
    }
}
