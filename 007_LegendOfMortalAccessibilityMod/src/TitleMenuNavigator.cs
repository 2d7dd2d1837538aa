/*
 * Moves keyboard focus through the title screen's buttons with Up and Down. Initialize reads the
 * button array from the title manager's _buttons field by reflection and takes the current index
 * from the EventSystem selection. Tick retries that read on every call while the array is missing
 * or empty, then handles one arrow key. Each move first resyncs from the current selection, so
 * focus changed by other input is respected.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    public sealed class TitleMenuNavigator : MonoBehaviour
    {
        private object _titleManager;
        private Button[] _buttons;
        private int _index;

        public void Initialize(object titleManager)
        {
            _titleManager = titleManager;
            object value = GetFieldValue(titleManager, "_buttons");
            _buttons = value as Button[];
            SyncFromCurrentSelection();
        }

        public void Tick()
        {
            if (_buttons == null || _buttons.Length == 0)
            {
                Initialize(_titleManager);
                if (_buttons == null || _buttons.Length == 0)
                {
                    return;
                }
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Move(-1);
                return;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Move(1);
            }
        }

        private void Move(int direction)
        {
            SyncFromCurrentSelection();
            int next = _index + direction;
            if (next < 0 || next >= _buttons.Length)
            {
                return;
            }

            Button button = _buttons[next];
            // Movement stops at either end, and also at an inactive or non-interactable neighbour
            // instead of skipping past it.
            if (button == null || !button.gameObject.activeInHierarchy || !button.IsActive() || !button.IsInteractable())
            {
                return;
            }

            _index = next;
            button.Select();
        }

        /// <summary>
        /// Leaves _index unchanged when nothing is selected or the selection is not one of the
        /// buttons.
        /// </summary>
        private void SyncFromCurrentSelection()
        {
            GameObject current = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (current == null || _buttons == null)
            {
                return;
            }

            for (int i = 0; i < _buttons.Length; i++)
            {
                if (_buttons[i] != null && _buttons[i].gameObject == current)
                {
                    _index = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Reads instance fields only, walking up through base types. Exceptions from reading the
        /// field are not caught here.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return field.GetValue(instance);
                }

                type = type.BaseType;
            }

            return null;
        }
    }
}
