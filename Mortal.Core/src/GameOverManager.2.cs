/*
 * Runs the game-over screen. The canvas group is hidden at Awake, and Start waits for the loading
 * scene to unload. It then counts the death entry for the current scene in the library, fades the
 * canvas in, and only then makes it interactive.
 */
using UnityEngine;
using DG.Tweening;
using Fungus;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace Mortal.Core
{
    public class GameOverManager : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private float _fadeSpeed = 0.5f;

        private void Awake()
        {
            // The screen starts invisible and non-blocking, so nothing can be clicked before the
            // fade finishes.
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }

        private IEnumerator Start()
        {
            // Start is a coroutine so the fade can wait until SceneController has removed the
            // loading scene.
            yield return SceneController.Instance.UnloadLoading();
            string name = PlayerStatManagerData.Instance.CurrentSceneKey;
            LibraryItemData item = LibrarySystem.Instance.Dead.Get(name);
            // When the library has no death entry for this scene key, the count is skipped.
            if (item != null)
            {
                item.Add();
            }
            while (_canvasGroup.alpha < 1)
            {
                // Alpha rises by _fadeSpeed per second, so the default 0.5 takes about two
                // seconds.
                _canvasGroup.alpha += Time.deltaTime * _fadeSpeed;
                yield return null;
            }
            // The final state is set explicitly before input is enabled, whatever the last frame
            // left alpha at.
            _canvasGroup.alpha = 1;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }
    }
}
