/*
 * Gathers enemies inside a rectangular XZ area, slides them into a single file along the line from
 * a launch point toward a target, then holds them there until they are hit or released. Collect
 * picks and orders the enemies and must run before Arrange. Arrange computes each enemy's slot on
 * the path, freezes it and tweens it there, then yields for the slide time. A hit or ReleaseAll
 * hands control back. BattleEnemyLineUpSettings supplies the area, spacing, slide timing and
 * optional field edge, and the shared _entries list carries each enemy's components, tween and
 * slot between these calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class BattleEnemyLineUpSettings
    {
        /// <summary>
        /// Selects whether GetCenter returns _center as an absolute world point or as an offset
        /// added to the actor position.
        /// </summary>
        [SerializeField, AllowNesting, Label("範圍類型")]
        private BattleEventRangeType _rangeType;

        [SerializeField, AllowNesting, Label("範圍中心(相對支援角色時為偏移)")]
        private Vector3 _center = Vector3.zero;

        /// <summary>
        /// X is the full width along world X and Y the full depth along world Z; Contains tests
        /// half of each, so the default 20 by 10 accepts points up to 10 units off in X and 5 in Z.
        /// </summary>
        [SerializeField, AllowNesting, Label("範圍大小(X 寬度, Y 為 Z 軸深度)")]
        private Vector2 _size = new Vector2(20f, 10f);

        [SerializeField, AllowNesting, Label("滑動秒數")]
        private float _moveDuration = 0.4f;

        [SerializeField, AllowNesting, Label("滑動曲線")]
        private Ease _ease = Ease.OutQuad;

        [SerializeField, AllowNesting, Label("敵人之間最小間距")]
        private float _spacing = 1f;

        [SerializeField, AllowNesting, Range(0f, 2f), Label("左右散開距離(保留原本所在側，2 以內保證被飛刀碰到)")]
        private float _lateralSpread;

        [SerializeField, AllowNesting, Label("與發射點的最短距離")]
        private float _startDistance = 2f;

        [SerializeField, AllowNesting, Label("最多人數(0 = 不限，優先選離支援角色近的)")]
        private int _maxCount;

        [SerializeField, AllowNesting, Label("場地邊界(可空白，設定後路徑不會超出邊界)")]
        private GameEdge _edge;

        public float MoveDuration => _moveDuration;
        public Ease Ease => _ease;
        public float Spacing => _spacing;
        public float LateralSpread => _lateralSpread;
        public float StartDistance => _startDistance;
        public int MaxCount => _maxCount;
        public GameEdge Edge => _edge;

        public Vector3 GetCenter(Vector3 actorPosition)
        {
            return _rangeType == BattleEventRangeType.RelativeToActor
                ? actorPosition + _center
                : _center;
        }

        /// <summary>
        /// Ignores height: only the X and Z distances from center are compared with the half sizes,
        /// and points exactly on the border count as inside.
        /// </summary>
        public bool Contains(Vector3 center, Vector3 position)
        {
            return Mathf.Abs(position.x - center.x) <= _size.x * 0.5f &&
                   Mathf.Abs(position.z - center.z) <= _size.y * 0.5f;
        }

        /// <summary>
        /// Outlines the same rectangle that Contains tests, half of _size.x along X and half of
        /// _size.y along Z, on the plane at center's height.
        /// </summary>
        public void DrawDebug(Vector3 center, float duration)
        {
            var halfZ = _size.x * 0.5f;
            var halfX = _size.y * 0.5f;
            var a = center + new Vector3(-halfZ, 0f, -halfX);
            var b = center + new Vector3(halfZ, 0f, -halfX);
            var c = center + new Vector3(halfZ, 0f, halfX);
            var d = center + new Vector3(-halfZ, 0f, halfX);
            Debug.DrawLine(a, b, Color.yellow, duration);
            Debug.DrawLine(b, c, Color.yellow, duration);
            Debug.DrawLine(c, d, Color.yellow, duration);
            Debug.DrawLine(d, a, Color.yellow, duration);
        }
    }

    /// <summary>
    /// 把範圍內的敵人集合到支援角色指向的一條線上
    /// </summary>
    public class BattleEnemyLineUp
    {
        private const float _debugDuration = 5f;

        /// <summary>
        /// Per-enemy record kept from Collect until release: cached components, the running slide
        /// tween, the damage callback to unsubscribe, and the slot computed by Arrange.
        /// </summary>
        private class Entry
        {
            public Character Character;
            public CharacterStateMachine StateMachine;
            public CharacterController Controller;
            public Tween Tween;
            public Action DamageHandler;

            /// <summary>
            /// 沿著支援角色往目標方向的欄位位置
            /// </summary>
            public float PathDistance;

            /// <summary>
            /// 橫向散開的偏移(保留原本落點的左右位置)
            /// </summary>
            public float LateralOffset;

            /// <summary>
            /// Set by the first Release, so a hit followed by ReleaseAll does not restore the same
            /// enemy twice.
            /// </summary>
            public bool Released;
        }

        private readonly BattleEnemyLineUpSettings _settings;
        private readonly List<Entry> _entries = new List<Entry>();

        public int Count => _entries.Count;

        public BattleEnemyLineUp(BattleEnemyLineUpSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// 收集範圍內的敵人(依照離支援角色近的優先)
        /// </summary>
        public void Collect(Vector3 actorPosition)
        {
            // Entries from a previous call are dropped here without Release being called on them.
            _entries.Clear();

            var center = _settings.GetCenter(actorPosition);
            _settings.DrawDebug(center, _debugDuration);

            var targets = new List<Character>();
            foreach (var entity in EntityManager.Instance.AllEntities)
            {
                // Skips null entities, non-enemies and entities that cannot be targeted.
                if (entity == null || entity.CurrentType != EntityType.Enemy || !entity.CanTargeted) continue;

                var character = entity.GetComponent<Character>();
                if (character == null || character.IsDead) continue;

                if (!_settings.Contains(center, character.transform.position)) continue;
                targets.Add(character);
            }

            // 離支援角色近的先排隊
            targets.Sort((a, b) =>
                SqrDistanceXZ(a.transform.position, actorPosition)
                    .CompareTo(SqrDistanceXZ(b.transform.position, actorPosition)));

            // MaxCount of 0 or less means no cap; otherwise the targets nearest by squared XZ
            // distance to the actor, not to the area center, are kept. For example, MaxCount 3
            // with 5 targets keeps the 3 closest.
            var count = _settings.MaxCount > 0 ? Mathf.Min(_settings.MaxCount, targets.Count) : targets.Count;
            for (int i = 0; i < count; i++)
            {
                var target = targets[i];
                // A missing CharacterStateMachine or CharacterController stays null and is skipped
                // when freezing and releasing.
                _entries.Add(new Entry
                {
                    Character = target,
                    StateMachine = target.GetComponent<CharacterStateMachine>(),
                    Controller = target.GetComponent<CharacterController>()
                });
            }
        }

        /// <summary>
        /// 沿著支援角色往目標點(XZ 平面)的方向排成一排
        /// </summary>
        public IEnumerator Arrange(Vector3 origin, Vector3 target, float maxLength)
        {
            // Nothing to do when Collect found no enemies; the caller resumes at once.
            if (_entries.Count == 0) yield break;

            var direction = target - origin;
            direction.y = 0f;
            // A flat direction shorter than 0.01 cannot give a usable path, so no enemy is moved.
            if (direction.sqrMagnitude < 0.0001f)
            {
                Debug.LogWarning("[BattleEnemyLineUp] 投擲目標與發射點重疊，無法決定路徑方向");
                yield break;
            }

            direction.Normalize();
            // The path length is maxLength, cut at the field edge when an edge is set.
            var length = GetPathLength(origin, direction, maxLength);

            Debug.DrawLine(origin, origin + direction * length, Color.red, _debugDuration);

            // Cross(up, direction) is the horizontal perpendicular to the path, used to measure
            // and keep each enemy's side.
            var lateral = Vector3.Cross(Vector3.up, direction);
            foreach (var entry in _entries)
            {
                var offset = entry.Character.transform.position - origin;
                offset.y = 0f;
                // Projects the enemy onto the path and clamps the result to [StartDistance,
                // length], so enemies behind the origin or too close move up to StartDistance and
                // enemies past the end stop at length. The lateral part is clamped to plus or
                // minus LateralSpread and keeps its sign.
                entry.PathDistance = Mathf.Clamp(Vector3.Dot(offset, direction), _settings.StartDistance, length);
                entry.LateralOffset = Mathf.Clamp(Vector3.Dot(offset, lateral), -_settings.LateralSpread, _settings.LateralSpread);
            }

            // Sorting by slot, then pushing each enemy at least Spacing past the previous one,
            // removes overlaps. Example with Spacing 1 and length 10: slots 2, 2.5, 9.8 become 2,
            // 3, 9.8, while slots 9.5, 9.8, 10 become 9.5, 10, 10 because the cap at length wins,
            // so enemies can share the last slot.
            _entries.Sort((a, b) => a.PathDistance.CompareTo(b.PathDistance));
            for (int i = 1; i < _entries.Count; i++)
            {
                var prev = _entries[i - 1].PathDistance + _settings.Spacing;
                _entries[i].PathDistance = Mathf.Min(Mathf.Max(_entries[i].PathDistance, prev), length);
            }

            foreach (var entry in _entries)
            {
                // The destination is clamped to the field edge after the lateral offset is added,
                // and it keeps the enemy's own height.
                var destination = origin + direction * entry.PathDistance + lateral * entry.LateralOffset;
                destination = ClampToEdge(destination);
                destination.y = entry.Character.transform.position.y;

                // Freezing first means the state machine is already off and the damage hook is in
                // place when the tween starts.
                Freeze(entry);
                MoveTo(entry, destination);
            }

            // Waits one slide duration so the caller continues once the tweens should be done; it
            // does not wait on the tweens themselves.
            yield return new WaitForSeconds(_settings.MoveDuration);
        }

        /// <summary>
        /// 還原所有被集合的敵人
        /// </summary>
        public void ReleaseAll()
        {
            // Releasing every entry and then clearing leaves the object ready for another Collect.
            foreach (var entry in _entries)
            {
                Release(entry);
            }
            _entries.Clear();
        }

        /// <summary>
        /// Disables the state machine so the enemy stays idle while lined up, and subscribes a
        /// handler that releases only this entry on its next OnTakeDamage.
        /// </summary>
        private void Freeze(Entry entry)
        {
            var character = entry.Character;

            if (entry.StateMachine != null)
            {
                entry.StateMachine.enabled = false;
            }
            character.Animation.TriggerIdle();

            // 被打中時立刻解除
            entry.DamageHandler = () => Release(entry);
            character.OnTakeDamage += entry.DamageHandler;
        }

        /// <summary>
        /// The CharacterController is switched off while DOMove writes transform.position and is
        /// turned back on when the tween completes; the state machine stays off until Release.
        /// SetLink ties the tween to the enemy's GameObject, so the tween dies with that
        /// GameObject.
        /// </summary>
        private void MoveTo(Entry entry, Vector3 destination)
        {
            if (entry.Controller != null)
            {
                entry.Controller.enabled = false;
            }

            var t = entry.Character.transform;
            entry.Tween = t.DOMove(destination, _settings.MoveDuration)
                .SetEase(_settings.Ease)
                .SetLink(t.gameObject)
                .OnComplete(() => EnableController(entry));
        }

        private void Release(Entry entry)
        {
            if (entry.Released) return;
            entry.Released = true;

            // Killing an unfinished tween stops it from moving the enemy after release, and its
            // OnComplete does not run.
            if (entry.Tween != null && entry.Tween.IsActive())
            {
                entry.Tween.Kill();
            }

            // A destroyed character only needs its tween stopped; its components are not touched.
            if (entry.Character == null) return;

            entry.Character.OnTakeDamage -= entry.DamageHandler;
            EnableController(entry);

            if (entry.StateMachine != null)
            {
                entry.StateMachine.enabled = true;
            }
        }

        private void EnableController(Entry entry)
        {
            if (entry.Controller != null)
            {
                entry.Controller.enabled = true;
            }
        }

        /// <summary>
        /// 從發射點沿方向射線到場地邊界的距離
        /// </summary>
        private float GetPathLength(Vector3 origin, Vector3 direction, float maxLength)
        {
            var edge = _settings.Edge;
            if (edge == null) return maxLength;

            var length = maxLength;
            // Each axis limits the ray to the distance where it meets that axis's bound, and the
            // smallest limit wins. For example, origin x 8, EdgeX 10 and direction x 0.5 give 4.
            // If the clipped length is not longer than StartDistance, maxLength is returned
            // instead, and only ClampToEdge keeps destinations inside.
            length = Mathf.Min(length, GetAxisLimit(origin.x, direction.x, -edge.EdgeX, edge.EdgeX));
            length = Mathf.Min(length, GetAxisLimit(origin.z, direction.z, edge.BottomEdgeZ, edge.TopEdgeZ));
            // 至少要有能站人的距離
            if (length <= _settings.StartDistance) return maxLength;

            return length;
        }

        private Vector3 ClampToEdge(Vector3 position)
        {
            var edge = _settings.Edge;
            if (edge == null) return position;

            // Clamps X to plus or minus EdgeX and Z to the range from BottomEdgeZ to TopEdgeZ; Y
            // is untouched.
            position.x = Mathf.Clamp(position.x, -edge.EdgeX, edge.EdgeX);
            position.z = Mathf.Clamp(position.z, edge.BottomEdgeZ, edge.TopEdgeZ);
            return position;
        }

        private static float GetAxisLimit(float origin, float direction, float min, float max)
        {
            // Returns the ray distance to the bound ahead on this axis. A component within 0.0001
            // of zero never reaches a bound, so float.MaxValue leaves the other axis or maxLength
            // in charge.
            if (direction > 0.0001f) return (max - origin) / direction;
            if (direction < -0.0001f) return (min - origin) / direction;
            return float.MaxValue;
        }

        /// <summary>
        /// Squared distance on the XZ plane, which is enough for ordering without a square root.
        /// </summary>
        private static float SqrDistanceXZ(Vector3 a, Vector3 b)
        {
            var dx = a.x - b.x;
            var dz = a.z - b.z;
            return dx * dx + dz * dz;
        }
    }
}
