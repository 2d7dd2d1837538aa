/*
 * Controls how a drop item looks. Restart makes every sprite fully opaque and replays the normal
 * animator state from the start. StartDisappear joins a fade to transparent for all sprites into
 * one DOTween sequence and yields until it completes. Disabling the component kills that sequence.
 */
using UnityEngine;
using DG.Tweening;
using NaughtyAttributes;
using System.Collections;

namespace Mortal.Battle
{
    /// <summary>
    /// 掉落動畫
    /// </summary>
    public class DropItemAnimation : MonoBehaviour
    {
	    private readonly int _normalState = Animator.StringToHash("DropItem_Normal");

	    [SerializeField]
	    private Animator _animator;

	    [SerializeField]
	    [Label("Sprites")]
	    private SpriteRenderer[] _spriteRenderers;

	    private Sequence _sequence;

	    /// <summary>
	    /// 重啟掉落動畫
	    /// </summary>
	    public void Restart()
	    {
		    foreach (SpriteRenderer spriteRenderer in _spriteRenderers)
		    {
			    spriteRenderer.color = new Color(1, 1, 1, 1);
		    }

		    // Layer -1 with normalized time 0 restarts the state from its first frame.
		    _animator.Play(_normalState, -1, 0);
	    }

	    /// <summary>
	    /// 開始消失流程
	    /// </summary>
	    public IEnumerator StartDisappear(float duration, int loops)
	    {
		    _sequence = DOTween.Sequence();
		    foreach (SpriteRenderer spriteRenderer in _spriteRenderers)
		    {
			    _sequence.Join(spriteRenderer.DOFade(0, duration));
		    }

		    yield return _sequence.WaitForCompletion();
	    }

	    //~Unity event~

	    /// <summary>
	    /// 失能事件
	    /// </summary>
	    private void OnDisable()
	    {
		    _sequence.Kill();
	    }
    }
}
