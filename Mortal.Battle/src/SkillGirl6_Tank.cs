/*
 * Runs a summon that moves between random points inside the scene edges for _lifeTime seconds,
 * then plays a disappear effect and destroys itself. Action and Update share _elapsedTime. Update
 * advances it each frame and also damages living Characters inside _hitRadius on LayerMask, and
 * Action stops moving once the lifetime runs out. _nextHitTimes gives each character its own hit
 * cooldown, so a summon that stays over a target hits it at intervals, not on every frame.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Mortal.Core;
using LegendOfMortalAccessibilityMod;
using UnityEngine;

namespace Mortal.Battle
{
	public class SkillGirl6_Tank : BattleSkillSummon
	{
		[Header("物件參考")]
		[SerializeField, Label("場景邊緣")] private GameEdge _gameEdge;

		[Header("移動設定")]
		[SerializeField, Label("存在時間(秒)"), MinValue(0)] private float _lifeTime = 8f;
		[SerializeField, Label("移動速度"), MinValue(0.1f)] private float _moveSpeed = 6f;
		[SerializeField, Label("左右邊緣內縮距離"), MinValue(0)] private float _innerOffsetX = 2f;
		[SerializeField, Label("上下邊緣內縮距離"), MinValue(0)] private float _innerOffsetZ = 1f;

		[Header("攻擊設定")]
		[SerializeField, Label("撞擊半徑"), MinValue(0)] private float _hitRadius = 1.5f;
		[SerializeField, Label("傷害"), MinValue(0)] private int _damage = 5;
		[SerializeField, Label("爆擊率"), MinValue(0f), MaxValue(1f)] private float _criticalRate;
		[SerializeField, Label("同一敵人受擊冷卻(秒)"), MinValue(0)] private float _hitCooldown = 0.5f;
		[SerializeField, Label("擊退力量"), MinValue(0)] private float _attackForce = 30f;

		[Header("特效")]
		[SerializeField, Label("打擊特效")] private GameObject _hitVFX;
		[SerializeField, Label("消失特效")] private GameObject _disappearVFX;

		[Header("音效")]
		[SerializeField, Label("打擊")] private SoundData _hitSound;

		private float _elapsedTime;
		/// <summary>
		/// Holds the earliest Time.time at which each character can be hit again; entries are never
		/// removed while the summon exists.
		/// </summary>
		private readonly Dictionary<Character, float> _nextHitTimes = new Dictionary<Character, float>();

		/// <summary>
		/// Cleared by Disappear so Update stops counting time and hitting.
		/// </summary>
		private bool _isAlive = true;
		private bool IsExpired => _elapsedTime >= _lifeTime;

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, _hitRadius);
		}

		private void Update()
		{
			if (!_isAlive) return;
			_elapsedTime += Time.deltaTime;
			HitCheck();
		}

		protected override IEnumerator Action()
		{
			// The outer loop picks a new point whenever the last one is reached, and the inner
			// loop also checks expiry so the lifetime can end partway through a move.
			while (!IsExpired)
			{
				Vector3 targetPosition = GetRandomPosition();
				// The signed X offset to the target is passed to SetDirection.
				SetDirection(targetPosition.x - transform.position.x);

				// MoveTowards never overshoots, so the distance reaches the 0.01 tolerance and the
				// loop ends.
				while (!IsExpired && Vector3.Distance(transform.position, targetPosition) > 0.01f)
				{
					transform.position = Vector3.MoveTowards(transform.position, targetPosition, _moveSpeed * Time.deltaTime);
					yield return null;
				}
			}

			Disappear();
		}

		private void HitCheck()
		{
			Collider[] hitColliders = Physics.OverlapSphere(transform.position, _hitRadius, (int)LayerMask);
			foreach (Collider hitCollider in hitColliders)
			{
				Character character = hitCollider.GetComponent<Character>();
				if (character == null || character.IsDead) continue;
				// A character with no entry is hit at once; with a 0.5 s cooldown, a hit at t=2.0
				// blocks further hits until t=2.5.
				if (_nextHitTimes.TryGetValue(character, out float nextHitTime) && Time.time < nextHitTime) continue;
				_nextHitTimes[character] = Time.time + _hitCooldown;
				Hit(character);
			}
		}

		private void Hit(Character character)
		{
			PlayVFX(_hitVFX, character.EffectPoint.position);
			if (_hitSound != null)
			{
				SoundManager.Instance?.PlaySound(_hitSound.Key);
			}

			// Damage and the critical roll are worked out again on every hit.
			WeaponDamageResult damageResult = WeaponUtils.GetDamage(_damage, _criticalRate, 0f);
			// Only the TakeDamage call sits between the Begin and End calls.
			AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
			character.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit, false, null);
			AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
			character.StateEffect.AddStiffEffect(0.15f);
			// The knockback direction ignores the up axis.
			Vector3 direction = (character.transform.position).DirectionIgnoreUpAxis(transform.position);
			character.AddImpact(direction, _attackForce);
		}

		private void Disappear()
		{
			_isAlive = false;
			PlayVFX(_disappearVFX, transform.position);
			Destroy(gameObject);
		}

		private Vector3 GetRandomPosition()
		{
			// Max keeps the X range from inverting: with EdgeX 10 and an inset of 2, X falls in -8
			// to 8, and an inset larger than EdgeX shrinks the range to x=0.
			float minX = Mathf.Max(0f, _gameEdge.EdgeX - _innerOffsetX);
			float minZ = _gameEdge.BottomEdgeZ + _innerOffsetZ;
			float maxZ = _gameEdge.TopEdgeZ - _innerOffsetZ;

			// Y keeps its current value, so the summon moves only across the ground plane.
			Vector3 position = transform.position;
			position.x = Random.Range(-minX, minX);
			position.z = Random.Range(minZ, maxZ);
			return position;
		}

		private void PlayVFX(GameObject prefab, Vector3 position)
		{
			if (prefab == null) return;
			GameObject vfx = EffectManager.Instance.CreateVFX(prefab, position);
			vfx.SetActive(true);
			// Particles are played only if the effect object has a ParticleSystem; other prefabs
			// are just activated.
			ParticleSystem particle = vfx.GetComponent<ParticleSystem>();
			if (particle != null)
			{
				particle.Play();
			}
		}
	}
}
