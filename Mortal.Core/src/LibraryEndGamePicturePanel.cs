/*
 * Shows the shared common panel, waits two seconds, then hides it. The Show coroutine finishes
 * only after the hide, so a caller yielding on it resumes once the panel is gone. Hide closes the
 * panel at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LibraryEndGamePicturePanel : MonoBehaviour
    {
        [SerializeField]
        private CommonPanel _commonPanel = null!;

        public void Hide()
        {
            _commonPanel.Show(false);
        }

        public IEnumerator Show(LibraryItemData data)
        {
            Debug.Log("Panel open.");
            _commonPanel.Show(true);
            yield return WaitClose();
        }

        private IEnumerator WaitClose()
        {
            yield return new WaitForSeconds(2);
            _commonPanel.Show(false);
        }
    }
}
