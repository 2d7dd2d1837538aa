/*
 * Previews a combat VFX item in the editor by spawning its prefab at a point on the caster or the
 * opponent. In play mode, with a combat manager present, spawning is handed to the combat manager
 * and nothing is tracked here. Otherwise, Preview keeps the instance and its particle system in
 * fields. Update then steps that particle system by real elapsed time, and restarts it or clears
 * it when its particles die. Clear, and OnDisable outside play mode, destroy the instance and
 * reset that shared state.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [ExecuteAlways]
    public class CombatVFXPreview : MonoBehaviour
    {
        [SerializeField]
        [Label("施放者")]
        private CombatCharacterController _source;

        [SerializeField]
        [Label("對手")]
        private CombatCharacterController _target;

        [SerializeField]
        [Label("特效")]
        private CombatVFXItem _vfxItem;

        [SerializeField]
        [Label("重複播放")]
        private bool _loop;

        /// <summary>
        /// Only the edit-mode path of Preview sets these; Update does nothing while _particleSystem
        /// is null.
        /// </summary>
        private GameObject _instance;
        private ParticleSystem _particleSystem;
        /// <summary>
        /// Real-time stamp of the last simulation step, so each Update can compute its delta.
        /// </summary>
        private double _lastTime;

        private void Reset()
        {
            // 設為編輯器專用的物件
            gameObject.tag = "EditorOnly";
        }

        [Button("預覽")]
        private void Preview()
        {
            // Clearing first makes repeated presses replace the previous preview instead of
            // stacking copies.
            Clear();

            if (_source == null || _vfxItem == null || _vfxItem.Prefab == null)
            {
                Debug.LogWarning("請設定施放者與特效");
                return;
            }

            var position = GetPosition();
            // Only Relative items flip, and then only when the caster is on the left
            // (RightPosition false).
            var flipped = _vfxItem.Relative ? _source.RightPosition == false : false;
            // A caster on the right uses EnemyPrefab, which can be unset even though Prefab passed
            // the earlier check.
            var prefab = _source.RightPosition ? _vfxItem.EnemyPrefab : _vfxItem.Prefab;
            if (prefab == null)
            {
                Debug.LogWarning($"施放者在{(_source.RightPosition ? "右側" : "左側")}，但對應的特效 Prefab 未設定");
                return;
            }

            // The combat manager owns this instance, so Update and Clear never touch it.
            if (Application.isPlaying && CombatManager.Instance != null)
            {
                CombatManager.Instance.CreateVFX(prefab, position, flipped);
                return;
            }

            _instance = Instantiate(prefab, position, Quaternion.identity);
            _instance.name = $"[Preview] {prefab.name}";
            // DontSave keeps the preview object out of the saved scene.
            _instance.hideFlags = HideFlags.DontSave;
            // A negative X scale mirrors the effect horizontally.
            _instance.transform.localScale = new Vector3(flipped ? -1 : 1, 1, 1);

            _particleSystem = _instance.GetComponent<ParticleSystem>();
            if (_particleSystem != null)
            {
                // Resets the particles to time zero, including children, so Update can advance
                // them from there.
                _particleSystem.Simulate(0f, true, true);
            }

            _lastTime = GetTime();
        }

        [Button("清除")]
        private void Clear()
        {
            if (_instance != null)
            {
                DestroyImmediate(_instance);
            }

            _instance = null;
            _particleSystem = null;
        }

        private Vector3 GetPosition()
        {
            // Unlisted positions fall back to the opponent's HitPoint. Opponent points resolve to
            // null when no opponent is set, and GetPoint then substitutes this object's position.
            return _vfxItem.Position switch
            {
                CombatVFXPosition.自身打擊點 => GetPoint(_source.HitPoint),
                CombatVFXPosition.自身武器發射點 => GetPoint(_source.WeaponPoint),
                CombatVFXPosition.自身頭部 => GetPoint(_source.HeadPoint),
                CombatVFXPosition.自身防禦點 => GetPoint(_source.DefensePoint),

                CombatVFXPosition.敵人武器發射點 => GetPoint(_target != null ? _target.WeaponPoint : null),
                CombatVFXPosition.敵人頭部 => GetPoint(_target != null ? _target.HeadPoint : null),
                CombatVFXPosition.敵人防禦點 => GetPoint(_target != null ? _target.DefensePoint : null),

                _ => GetPoint(_target != null ? _target.HitPoint : null)
            };
        }

        private Vector3 GetPoint(Transform point)
        {
            // A missing anchor degrades to this object's position with a warning instead of
            // aborting the preview.
            if (point == null)
            {
                Debug.LogWarning($"找不到特效位置 {_vfxItem.Position}，改用預覽物件位置");
                return transform.position;
            }

            return point.position;
        }

        private void Update()
        {
            // Steps the particles by hand only in edit mode, and only while an edit-mode preview
            // with a particle system exists.
            if (Application.isPlaying || _particleSystem == null)
            {
                return;
            }

            var currentTime = GetTime();
            // For example, if 0.02 s of real time passed, the particles advance by 0.02 s; restart
            // is false, so the simulation continues instead of restarting.
            var delta = (float)(currentTime - _lastTime);
            _lastTime = currentTime;

            _particleSystem.Simulate(delta, true, false);

            // IsAlive(true) also checks child systems. Once all of them have finished, the preview
            // restarts at zero if _loop is set, or is destroyed if not.
            if (!_particleSystem.IsAlive(true))
            {
                if (_loop)
                {
                    _particleSystem.Simulate(0f, true, true);
                }
                else
                {
                    Clear();
                }
            }
        }

        private void OnDisable()
        {
            // Outside play mode, disabling the component removes its preview.
            if (!Application.isPlaying)
            {
                Clear();
            }
        }

        private static double GetTime()
        {
            // Unscaled real time, unaffected by Time.timeScale.
            return Time.realtimeSinceStartup;
        }
    }
}
