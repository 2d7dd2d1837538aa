/*
 * Adds Up/Down arrow navigation to the title menu. Initialize reads a Button array out of the
 * title manager's "_buttons" field by reflection. Each Tick then moves the EventSystem selection
 * one button up or down. Before each move, the current position is re-read from whatever object is
 * selected, so a selection changed by the mouse or by the game itself is respected. If the buttons
 * are not available yet, Tick keeps calling Initialize until they are.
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
        /// <summary>
        /// Kept so that Tick can repeat the reflection lookup when the buttons were not ready at
        /// initialization.
        /// </summary>
        private object _titleManager;
        private Button[] _buttons;
        /// <summary>
        /// Position in _buttons of the last known selection; it stays 0 until a selected button is
        /// found.
        /// </summary>
        private int _index;

        public void Initialize(object titleManager)
        {
            _titleManager = titleManager;
            object value = GetFieldValue(titleManager, "_buttons");
            // If the field is missing or is not a Button[], _buttons becomes null and Tick stays
            // idle.
            _buttons = value as Button[];
            SyncFromCurrentSelection();
        }

        public void Tick()
        {
            // Retries the lookup on each call, so a menu whose buttons are filled in later still
            // becomes navigable.
            if (_buttons == null || _buttons.Length == 0)
            {
                Initialize(_titleManager);
                if (_buttons == null || _buttons.Length == 0)
                {
                    return;
                }
            }

            // GetKeyDown is true only in the frame the key goes down, so Tick has to run every
            // frame; if both keys fire in the same frame, Up wins.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Move(-1);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Move(1);
            }
        }

        private void Move(int direction)
        {
            // Re-syncing first means a move starts from the real current selection, not from a
            // stale _index.
            SyncFromCurrentSelection();
            int next = _index + direction;
            // There is no wrap-around: from index 0, Up gives -1 and the move is ignored.
            if (next < 0 || next >= _buttons.Length)
            {
                return;
            }

            Button button = _buttons[next];
            // A hidden, inactive or non-interactable neighbour stops the move here rather than
            // being skipped over.
            if (button == null || !button.gameObject.activeInHierarchy || !button.IsActive() || !button.IsInteractable())
            {
                return;
            }

            _index = next;
            button.Select();
        }

        private void SyncFromCurrentSelection()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            // When nothing is selected, or the selection is not one of the buttons, _index keeps
            // its previous value.
            if (selected == null || _buttons == null)
            {
                return;
            }

            for (int i = 0; i < _buttons.Length; i++)
            {
                if (_buttons[i] != null && _buttons[i].gameObject == selected)
                {
                    _index = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Walks up the base types because GetField does not return private fields declared on a
        /// base class.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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
