/*
 * Base for library entries. Each entry holds one LibraryItemData and shows either its visible
 * object or its unknown object, depending on whether the data's count is above zero. Subclasses
 * fill their own texts in the UpdateContent and UpdateUnKnownContent hooks. UpdateData calls the
 * matching hook before switching the two objects. LibraryPanel calls UpdateData again on every
 * open to refresh existing entries.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public abstract class LibraryItemPanel : MonoBehaviour
    {
        [SerializeField]
        protected GameObject _visibleObject = null!;

        [SerializeField]
        protected GameObject _unknownObject = null!;

        [SerializeField]
        protected LibraryItemData _data = null!;

        public virtual void Setup(LibraryItemData data, int index)
        {
            _data = data;
        }

        protected virtual void UpdateContent() { }

        protected virtual void UpdateUnKnownContent() { }

        public void UpdateData()
        {
            // A count of zero or below is treated as not yet reached.
            if (_data.Count > 0)
            {
                UpdateContent();

                _visibleObject.SetActive(true);
                _unknownObject.SetActive(false);
            }
            else
            {
                UpdateUnKnownContent();

                _visibleObject.SetActive(false);
                _unknownObject.SetActive(true);
            }
        }

        /// <summary>
        /// Null components are skipped, so subclasses can leave some text fields unassigned in the
        /// prefab.
        /// </summary>
        protected void SetText(Text component, string data)
        {
            if (component == null)
            {
                return;
            }

            component.text = data;
        }
    }
}
