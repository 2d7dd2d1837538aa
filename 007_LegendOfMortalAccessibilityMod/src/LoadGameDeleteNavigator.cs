/*
 * When Delete is pressed while the load-game panel is visible and its own delete dialog is not
 * open, this finds the save slot that owns the current UI selection. LoadGameDeletePolicy decides
 * whether that slot can be deleted. If it can, the slot id is read and the panel's delete dialog
 * is opened for it. Game types are matched by full type name and reached by reflection that walks
 * base types, so each helper returns null instead of throwing when a member is missing or fails.
 * Tick returns true only when the dialog was requested.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LegendOfMortalAccessibilityMod
{
    // Keyboard Delete, like the visible delete button, must act on the slot under selection.
    internal sealed class LoadGameDeleteNavigator
    {
        public bool Tick()
        {
            // GetKeyDown is true only on the frame the key goes down, so holding Delete does not
            // repeat the request every frame.
            if (!Input.GetKeyDown(KeyCode.Delete)) { return false; }
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.LoadGamePanel");
            if (panel == null || panel.gameObject == null || !IsVisible(panel.gameObject)) { return false; }
            // The field may hold a GameObject or a Component; ResolveGameObject accepts either and
            // yields null for anything else.
            GameObject deletePanel = ResolveGameObject(GetFieldValue(panel, "_deletePanel"));
            // If the delete dialog is already showing, the key is left alone so a second request
            // is not sent over it.
            if (deletePanel != null && IsVisible(deletePanel)) { return false; }
            // With no EventSystem or no selection, selected is null, FindParentComponent returns
            // null, and the policy then rejects the empty type name.
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            // The search covers the selection and its ancestors, so focus on a child object inside
            // a slot still resolves to that slot.
            Component slot = FindParentComponent(selected, "Mortal.Core.LoadSlotPanel");
            string slotType = slot != null ? slot.GetType().FullName : string.Empty;
            // IsSlotEmpty(null) yields false, but a null slot is still rejected by the type check
            // in the policy.
            bool isEmpty = IsSlotEmpty(slot);
            if (!LoadGameDeletePolicy.ShouldDeleteSelectedSlot(slotType, isEmpty))
            {
                Log("Delete ignored selected=" + ObjectName(selected) + " slot=" + ObjectName(slot) +
                    " type=" + slotType + " isEmpty=" + isEmpty);
                return false;
            }
            // A missing or non-string "_slot" value reaches Clean as null; an id that ends up
            // empty stops the request, since OpenDeletePanel is given this id.
            string slotId = AccessibleText.Clean(GetFieldValue(slot, "_slot") as string);
            if (slotId.Length == 0)
            {
                Log("Delete ignored missing slot id selected=" + ObjectName(selected) + " slot=" + ObjectName(slot));
                return false;
            }
            Log("Delete open panel slot=" + slotId + " selected=" + ObjectName(selected) + " slotObject=" + ObjectName(slot));
            // Any exception inside OpenDeletePanel is swallowed by InvokeMethod, so the text below
            // is still passed on even if the call failed.
            InvokeMethod(panel, "OpenDeletePanel", slotId);
            // Adding the UTC tick count makes each press produce a different key, even when the
            // same slot is deleted twice.
            AccessibilityRuntime.AnnounceReadOnly("load-delete:" + slotId + ":" + DateTime.UtcNow.Ticks,
                "删除手动存档 " + slotId);
            return true;
        }

        /// <summary>
        /// HasSaveData is checked first, and the slot counts as empty when it is false; IsEmpty is
        /// read only if HasSaveData is missing or not a bool. If neither gives a bool, the slot
        /// counts as occupied.
        /// </summary>
        private static bool IsSlotEmpty(Component slot)
        {
            object value = GetPropertyValue(slot, "HasSaveData");
            if (value is bool) { return !(bool)value; }
            value = GetPropertyValue(slot, "IsEmpty");
            return value is bool && (bool)value;
        }

        /// <summary>
        /// Components come from the object itself upward, including inactive ones. The first
        /// component whose exact full type name matches is returned, so subclasses of that type do
        /// not match.
        /// </summary>
        private static Component FindParentComponent(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null) { return null; }
            Component[] components = gameObject.GetComponentsInParent<Component>(true);
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type != null && type.FullName == fullTypeName) { return components[i]; }
            }
            return null;
        }

        /// <summary>
        /// Starting from the runtime type and using DeclaredOnly on each base type finds private
        /// fields declared in base classes; the nearest declaration wins. A read that throws gives
        /// null, the same as a missing field.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            for (Type t = instance != null ? instance.GetType() : null; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    try { return field.GetValue(instance); } catch { return null; }
                }
            }
            return null;
        }

        private static object GetPropertyValue(object instance, string propertyName)
        {
            for (Type t = instance != null ? instance.GetType() : null; t != null; t = t.BaseType)
            {
                PropertyInfo prop = t.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (prop != null)
                {
                    try { return prop.GetValue(instance, null); } catch { return null; }
                }
            }
            return null;
        }

        /// <summary>
        /// Overloads are matched by name and argument count only, not by parameter types. If the
        /// first match throws or cannot take the arguments, null is returned and no later overload
        /// is tried.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            for (Type t = instance != null ? instance.GetType() : null; t != null; t = t.BaseType)
            {
                MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.Instance | BindingFlags.DeclaredOnly);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method.Name != methodName) { continue; }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != args.Length) { continue; }
                    try { return method.Invoke(instance, args); } catch { return null; }
                }
            }
            return null;
        }

        private static GameObject ResolveGameObject(object value)
        {
            GameObject gameObject = value as GameObject;
            if (gameObject != null) { return gameObject; }
            Component component = value as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// An object counts as hidden when it is inactive in the hierarchy, or when any active
        /// CanvasGroup on it or above it has alpha at or below 0.01. For example, an active panel
        /// faded to alpha 0 is hidden.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy) { return false; }
            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int i = 0; i < groups.Length; i++)
            {
                CanvasGroup group = groups[i];
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Builds log labels: Unity objects, including components, become name#instanceId; other
        /// values become their type name; null becomes "&lt;null&gt;".
        /// </summary>
        private static string ObjectName(object value)
        {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null) { return unityObject.name + "#" + unityObject.GetInstanceID(); }
            Component component = value as Component;
            if (component != null && component.gameObject != null)
            {
                return component.GetType().FullName + ":" + component.gameObject.name + "#" +
                    component.gameObject.GetInstanceID();
            }
            return value != null ? value.GetType().FullName : "<null>";
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("LoadGameDeleteNavigator " + message);
        }
    }
}
