/*
 * Runs the game-over screen. Awake hides the canvas group and blocks its input. Start waits for
 * the loading scene to unload, records a death entry for the current scene in the library, and
 * then fades the group in. The group becomes interactive only once it is fully opaque.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Core
{
    public class GameOverManager : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;
        
        [SerializeField]
        private float _fadeSpeed = 0.5f;
        
        private void Awake()
        {
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }

        private IEnumerator Start()
        {
            // The fade starts only after loading is gone, so the loading screen can't cover it.
            yield return SceneController.Instance.UnloadLoading();

            string sceneKey = PlayerStatManagerData.Instance.CurrentSceneKey;
            // Get can return null when the scene has no death entry, and then nothing is recorded.
            LibraryItemData item = LibrarySystem.Instance.Dead.Get(sceneKey);
            if (item != null)
            {
                item.Add();
            }

            // Alpha rises by frame time times speed, so a speed of 0.5 takes about two seconds to
            // reach 1.
            while (_canvasGroup.alpha < 1f)
            {
                _canvasGroup.alpha += Time.deltaTime * _fadeSpeed;
                yield return null;
            }

            // Input is enabled only after the fade ends, so a partly visible screen takes no
            // clicks.
            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }
    }
}
