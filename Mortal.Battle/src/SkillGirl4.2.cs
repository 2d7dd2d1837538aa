/*
 * Runs a cast skill that faces the side given by the direction passed to Init. Init mirrors the
 * body, stores a unit direction and places the cast effect _castDitance out on local x, sized to
 * _castRadius. Intro starts that effect and Action1 stops it. SetCastTransform turns the stored
 * direction into a world-space centre, which is used only for the editor gizmo.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle;

public class SkillGirl4 : BattleSkillController
{
	[Header("角色特效")]
	[SerializeField]
	[NaughtyAttributes.Label("進場特效")]
	private DropEffectVFX _castVFX;

	[SerializeField]
	[NaughtyAttributes.Label("煙塵1")]
	private ParticleSystem _dustVFX_1;

	[SerializeField]
	[NaughtyAttributes.Label("煙塵2")]
	private ParticleSystem _dustVFX_2;

	[Header("攻擊特效")]
	[SerializeField]
	[NaughtyAttributes.Label("打擊特效1")]
	private GameObject _hitVFX_1;

	[Header("音效")]
	[SerializeField]
	[NaughtyAttributes.Label("打擊")]
	private SoundData _hitSoundVFX_1;

	/// <summary>
	/// Written only by SetCastTransform and read only by the gizmo.
	/// </summary>
	private Vector3 _castCenter;

	[Header("物件參考")]
	[Header("技能設定")]
	[SerializeField]
	[NaughtyAttributes.Label("傷害")]
	[NaughtyAttributes.MinValue(0)]
	private int _damage = 5;

	[SerializeField]
	[NaughtyAttributes.Label("爆擊率")]
	private float _criticalRate = 0.5f;

	[Header("施放範圍")]
	[SerializeField]
	[NaughtyAttributes.Label("攻擊半徑")]
	[NaughtyAttributes.MinValue(0)]
	private float _castRadius = 5f;

	[SerializeField]
	[NaughtyAttributes.Label("攻擊方向")]
	private Vector3 _direction = Vector3.zero;

	[SerializeField]
	[NaughtyAttributes.Label("攻擊距離")]
	private float _castDitance = 1f;

	private void OnDrawGizmosSelected()
	{
		SetCastTransform();
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(_castCenter, _castRadius);
	}

	public override IEnumerator Init(Vector3 direction)
	{
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		IEnumerator baseInit = base.Init(direction);
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
		// The base Init runs to completion before facing and effect placement are applied.
		yield return baseInit;
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		Vector3 localScale = _body.localScale;
		float num = 1f;
		// Zero counts as facing right; a direction of (-0.3,0,1) gives -1 and mirrors the body.
		num = (((double)direction.x >= 0.0) ? 1f : (-1f));
		// Scale x becomes exactly ±1 rather than being multiplied, so any earlier x magnitude is
		// replaced.
		localScale.x = num;
		_body.localScale = localScale;
		_direction = new Vector3(num, 0f, 0f);
		Vector3 localPosition = ((Component)_castVFX).transform.localPosition;
		// The offset stays positive in the parent's local space whichever way the skill faces.
		localPosition.x = _castDitance;
		((Component)_castVFX).transform.localPosition = localPosition;
		_castVFX.Setup(_castRadius);
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
	}

	public override IEnumerator Intro()
	{
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		_castVFX.PlayEffect();
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
		yield return null;
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
	}

	public override IEnumerator Action1()
	{
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		_castVFX.StopEffect();
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
		yield return null;
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
		LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
	}

	private void SetCastTransform()
	{
		Vector3 castCenter = ((Component)this).transform.position;
		// For example, a transform at (0,0,0) with direction (-1,0,0) and distance 1 puts the
		// centre at (-1,0,0).
		castCenter += _direction * _castDitance;
		_castCenter = castCenter;
	}
}
