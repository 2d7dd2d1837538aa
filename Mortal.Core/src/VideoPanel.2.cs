/*
 * Plays the video for _duration seconds, then hides the mask image and stops the player. Callers
 * yield on StartPlay to wait for the whole sequence.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Mortal.Core
{
    public class VideoPanel : MonoBehaviour
    {
        [SerializeField]
        private VideoPlayer _videoPlayer;

        [SerializeField]
        private RawImage _rawImage;

        [SerializeField]
        private Image _mask;

        [SerializeField]
        private float _duration = 1.0f;

        public IEnumerator StartPlay()
        {
            _videoPlayer.Play();
            // WaitForSeconds uses scaled time, so a timeScale of zero holds the video at this
            // step.
            yield return new WaitForSeconds(_duration);
            _mask.gameObject.SetActive(false);
            _videoPlayer.Stop();
        }
    }
}
