/*
 * Plays a video, hides the mask after a fixed delay, then stops playback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Mortal.Core
{
    public class VideoPanel : MonoBehaviour 
    {
        [SerializeField] private VideoPlayer _videoPlayer;
        [SerializeField] private float _duration = 1f;
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private Image _mask;

        /// <summary>
        /// The caller yields on this. Playback stops after _duration seconds no matter how long the
        /// video is.
        /// </summary>
        public IEnumerator StartPlay()
        {
            _videoPlayer.Play();
            yield return new WaitForSeconds(_duration);
            _mask.gameObject.SetActive(false);
            _videoPlayer.Stop();
        }
        
    }
}
