/*
 * Runs a three-stage battle skill: Intro, Action1 and Action2. Action1 gathers every active Money
 * object in the scene. Each coin gets its own coroutine that pulls it to this transform, adds its
 * Count to _count, returns it to its pool and plays a sound, while the whole character shakes.
 * Action2 scatters health drops and fires the weapon launcher at one random Character within
 * _attackRadius. Each coroutine calls Begin before each synchronous stretch of work and End after
 * it, and ends every stretch before it yields.
 */
using System;
using System.Collections;
using DG.Tweening;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle;

public class SkillBrother4 : BattleSkillController
{
	[Header("技能設定")]
	[SerializeField]
	[NaughtyAttributes.Label("攻擊半徑")]
	private float _attackRadius = 10f;

	[SerializeField]
	private int _dropHealthCount = 5;

	[SerializeField]
	[NaughtyAttributes.Label("震動時間")]
	private float _shakeDuration = 1.5f;

	[SerializeField]
	private float _shakeStr = 3f;

	[SerializeField]
	private int _shakeVibrato = 1;

	[Header("物件參考")]
	[SerializeField]
	private GameObject _render;

	[SerializeField]
	private WeaponLauncher _weaponLauncher;

	[Header("角色特效")]
	[SerializeField]
	[NaughtyAttributes.Label("煙塵1")]
	private ParticleSystem _dustVFX_1;

	[SerializeField]
	[NaughtyAttributes.Label("吸收特效")]
	private ParticleSystem _collectVFX_1;

	[SerializeField]
	[NaughtyAttributes.Label("丟特效")]
	private ParticleSystem _throwVFX_1;

	[Header("音效")]
	[SerializeField]
	private SoundData _throwSound;

	[SerializeField]
	private SoundData _moneySound;

	/// <summary>
	/// Reset to 0 at the start of each Action1 and raised by each CollectMoney as its coin arrives.
	/// Those coroutines can still be adding after Action1 has returned.
	/// </summary>
	private int _count;

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(base.transform.position, _attackRadius);
	}

	public override IEnumerator Intro()
	{
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		_dustVFX_1.Play();
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
		yield return null;
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
	}

	public override IEnumerator Action1()
	{
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		_collectVFX_1.Play();
		_count = 0;
		// If no Money is found, no collection coroutines start and only the shake runs.
		Money[] array = UnityEngine.Object.FindObjectsOfType<Money>();
		Sequence sequence = DOTween.Sequence();
		foreach (Money money in array)
		{
			StartCoroutine(CollectMoney(money));
		}
		// The sequence holds only the shake, so Action1 waits about _shakeDuration no matter how
		// long the coins take to arrive.
		sequence.Join(transform.DOShakePosition(_shakeDuration, _shakeStr, _shakeVibrato));
		YieldInstruction waitForShake = sequence.WaitForCompletion();
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
		yield return waitForShake;
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		_collectVFX_1.Stop();
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
	}

	private IEnumerator CollectMoney(Money money)
	{
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		object moveTo = money.StartMoveTo(transform);
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
		// The coroutine resumes only once the move started by StartMoveTo has finished.
		yield return moveTo;
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		// Count is read before ReturnToPool hands the coin back for reuse.
		_count += money.Count;
		money.ReturnToPool();
		Mortal.Core.SoundManager.Instance.PlaySound(_moneySound.Key);
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
	}

	public override IEnumerator Action2()
	{
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		_throwVFX_1.Play();
		Vector3 position = ((Component)this).transform.position;
		// Items spawn one unit above the caster; a caster at (2,0,5) drops them from (2,1,5).
		position.y += 1f;
		Mortal.Core.SoundManager.Instance.PlaySound(_throwSound.Key);
		for (int i = 0; i < _dropHealthCount; i++)
		{
			DropItemPool.GetFromPool(DropItemType.補體力).Setup(position, Quaternion.identity, 3f, 5f);
		}
		// Only colliders on layers in _layerMask and within _attackRadius can be chosen.
		Collider[] array = Physics.OverlapSphere(((Component)this).transform.position, _attackRadius, (int)_layerMask);
		if (array.Length != 0)
		{
			// The integer overload excludes its upper bound, so with 3 hits the index is 0, 1 or
			// 2.
			int num = UnityEngine.Random.Range(0, array.Length);
			Character component = ((Component)array[num]).GetComponent<Character>();
			// If the chosen collider has no Character, nothing is launched and no other hit is
			// tried.
			if ((UnityEngine.Object)(object)component != (UnityEngine.Object)null)
			{
				_weaponLauncher.Launch(((Component)component).transform.position, 1f);
			}
		}
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
		yield return null;
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
	}
}
