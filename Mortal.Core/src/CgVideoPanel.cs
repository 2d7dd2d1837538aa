/*
 * Plays a cutscene video loaded through Addressables at the address "video_" plus the key, fading
 * the canvas in before and out after. The VideoPlayer's loopPointReached event sets _videoEnd,
 * which Open waits on. If the load fails, it logs a warning and fades back out without playing.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Mortal.Core
{
	public class CgVideoPanel : MonoBehaviour
	{
		[SerializeField]
		private float _canvasDuration = 1;

		[SerializeField]
		private float _waitDuration = 2f;

		[SerializeField]
		private CanvasGroup _canvasGroup;

		[SerializeField]
		private VideoPlayer _videoPlayer;


		private bool _videoEnd;
		private AsyncOperationHandle<VideoClip> _operationHandle;

		private void Awake()
		{
			_canvasGroup.blocksRaycasts = false;
			_canvasGroup.interactable = false;
			_videoPlayer.loopPointReached += VideoEnd;
		}

		private void OnDestroy()
		{
			// Detaches the clip so the player no longer refers to the loaded asset.
			_videoPlayer.clip = null;
		}

		private void VideoEnd(VideoPlayer source)
		{
			_videoEnd = true;
		}

		public IEnumerator Open(string key, float fadeDuration)
		{
			// A duration of zero or less sets the alpha directly instead of tweening.
			if (fadeDuration > 0)
				yield return _canvasGroup.DOFade(1, fadeDuration).WaitForCompletion();
			else
				_canvasGroup.alpha = 1;

			_operationHandle = Addressables.LoadAssetAsync<VideoClip>("video_" + key);
			// A handle that has already completed is used at once, without yielding a frame.
			if (!_operationHandle.IsDone)
			{
				yield return _operationHandle;
			}
			if (_operationHandle.Status == AsyncOperationStatus.Succeeded)
			{
				_videoPlayer.clip = _operationHandle.Result;
			}
			else
			{
				Debug.LogWarning($"影片資源 {key} 未定義");
				Addressables.Release(_operationHandle);
				if (fadeDuration > 0)
					yield return _canvasGroup.DOFade(0, fadeDuration).WaitForCompletion();
				else
					_canvasGroup.alpha = 0;
				yield break;
			}
			// Reset before Play so an end flag left by an earlier video does not skip this one.
			_videoEnd = false;
			_videoPlayer.gameObject.SetActive(true);

			_videoPlayer.frame = 0;
			_videoPlayer.Play();
			yield return new WaitUntil(() => _videoEnd);
			_videoPlayer.Stop();
			_videoPlayer.gameObject.SetActive(false);
			// The handle is released after Stop; a failed load released it above.
			Addressables.Release(_operationHandle);
			if (fadeDuration > 0)
				yield return _canvasGroup.DOFade(0, fadeDuration).WaitForCompletion();
			else
				_canvasGroup.alpha = 0;
		}
	}
}
