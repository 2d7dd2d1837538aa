/*
 * Spawns a timed series of summons that enter the scene from beyond its left or right edge. Attack
 * starts a Summon coroutine that creates one summon every _summonInterval seconds until
 * _summonCount have been created. Each summon starts outside the edge at a random Z between the
 * inset top and bottom edges, and heads for a random X just inside that edge. Init mirrors _body
 * to match the attack direction, and the front and back side modes use that facing. Exit waits
 * while any Summon run is still going: it hides _body, and the last run to finish makes the real
 * exit.
 */
using System.Collections;
using NaughtyAttributes;
using LegendOfMortalAccessibilityMod;
using UnityEngine;

namespace Mortal.Battle
{
	public class SkillGirl6_2 : BattleSkillController
	{
		[Header("物件參考")]
		[SerializeField, Label("場景邊緣")] private GameEdge _gameEdge;
		[SerializeField, Label("召喚物")] private BattleSkillSummon _summonPrefab;
		[SerializeField, Label("進場方向")] private SummonSide _summonSide;

		[Header("召喚設定")]
		[SerializeField, Label("召喚數量"), MinValue(1)] private int _summonCount = 5;
		[SerializeField, Label("召喚間隔(秒)"), MinValue(0)] private float _summonInterval = 0.5f;

		[Header("生成位置")]
		[SerializeField, Label("場外距離"), MinValue(0)] private float _outsideDistance = 3f;
		[SerializeField, Label("進場最小距離"), MinValue(0)] private float _enterDistanceMin = 2f;
		[SerializeField, Label("進場最大距離"), MinValue(0)] private float _enterDistanceMax = 5f;
		[SerializeField, Label("上下邊緣保留距離"), MinValue(0)] private float _edgeOffsetZ = 1f;

		/// <summary>
		/// Sign of the facing set by Init; it stays at 1 if Init has not run.
		/// </summary>
		private float _directionX = 1f;
		/// <summary>
		/// This is a counter rather than a flag because repeated Attack calls can leave several
		/// Summon runs going at once.
		/// </summary>
		private int _summoningCount;
		private bool _exitRequested;

		public enum SummonSide
		{
			前方,
			後方,
			左側,
			右側,
			兩側輪流,
			兩側隨機
		}

		private void OnDrawGizmosSelected()
		{
			if (_gameEdge == null) return;

			float y = this.transform.position.y;
			float minZ = _gameEdge.BottomEdgeZ + _edgeOffsetZ;
			float maxZ = _gameEdge.TopEdgeZ - _edgeOffsetZ;
			// Both sides are drawn because the side can change from one summon to the next: red
			// marks the spawn X, and yellow marks the two ends of the target X band.
			foreach (var side in new[] { 1f, -1f })
			{
				Gizmos.color = Color.red;
				float spawnX = side * (_gameEdge.EdgeX + _outsideDistance);
				Gizmos.DrawLine(new Vector3(spawnX, y, minZ), new Vector3(spawnX, y, maxZ));

				Gizmos.color = Color.yellow;
				float minX = side * (_gameEdge.EdgeX - _enterDistanceMin);
				float maxX = side * (_gameEdge.EdgeX - _enterDistanceMax);
				Gizmos.DrawLine(new Vector3(minX, y, minZ), new Vector3(minX, y, maxZ));
				Gizmos.DrawLine(new Vector3(maxX, y, minZ), new Vector3(maxX, y, maxZ));
			}
		}

		public override void Exit()
		{
			// Calling base.Exit now would end the skill before its pending summons appear, so this
			// only hides _body and leaves the exit to Summon.
			if (_summoningCount > 0)
			{
				_exitRequested = true;
				_body.gameObject.SetActive(false);
				return;
			}

			base.Exit();
		}

		public override IEnumerator Init(Vector3 direction)
		{
			yield return base.Init(direction);

			// A zero x counts as facing positive.
			_directionX = direction.x >= 0 ? 1f : -1f;
			Vector3 scale = _body.localScale;
			scale.x = _directionX;
			_body.localScale = scale;
		}

		public override IEnumerator Attack()
		{
			// Summon is not awaited, so Attack ends after one frame while summons keep arriving.
			StartCoroutine(Summon());
			yield return null;
		}

		private IEnumerator Summon()
		{
			_summoningCount++;
			WaitForSeconds interval = new WaitForSeconds(_summonInterval);
			for (int i = 0; i < _summonCount; i++)
			{
				SummonOne(i);
				// There is no wait after the last summon; for example, 5 summons 0.5 s apart take
				// 2 s, not 2.5 s.
				if (i < _summonCount - 1)
				{
					yield return interval;
				}
			}
			_summoningCount--;
			if (_exitRequested && _summoningCount == 0)
			{
				base.Exit();
			}
		}

		private void SummonOne(int index)
		{
			float side = GetSide(index);
			float y = this.transform.position.y;
			float targetZ = Random.Range(_gameEdge.BottomEdgeZ + _edgeOffsetZ, _gameEdge.TopEdgeZ - _edgeOffsetZ);
			// With EdgeX 10, outside 3 and enter range 2 to 5, side 1 starts at x=13 and targets x
			// 5 to 8, while side -1 mirrors this; start and target share Z, so the path runs
			// straight along X.
			float startX = side * (_gameEdge.EdgeX + _outsideDistance);
			float targetX = side * (_gameEdge.EdgeX - Random.Range(_enterDistanceMin, _enterDistanceMax));
			Vector3 start = new Vector3(startX, y, targetZ);
			Vector3 target = new Vector3(targetX, y, targetZ);
			BattleSkillSummon summon = Object.Instantiate(_summonPrefab, start, Quaternion.identity);
			AccessibilityRuntime.MarkRealtimePlayerDamageSource(summon);
			// -side points from the spawn back toward the centre.
			summon.Setup(target, -side, _layerMask);
		}

		private float GetSide(int index)
		{
			switch (_summonSide)
			{
				case SummonSide.前方:
					return _directionX;
				case SummonSide.後方:
					return -_directionX;
				case SummonSide.左側:
					return -1f;
				case SummonSide.右側:
					return 1f;
				case SummonSide.兩側輪流:
					// Even indices use the facing side and odd indices use the opposite side.
					return index % 2 == 0 ? _directionX : -_directionX;
				default:
					// Any other mode flips a coin that ignores the facing.
					return Random.value < 0.5f ? 1f : -1f;
			}
		}
	}
}
