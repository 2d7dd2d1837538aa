/*
 * Spawns particle effects and camera shakes chosen by index from two inspector lists, with the
 * public methods serving as animation event hooks. PlayEffects splits a text list and passes each
 * index to PlayEffect, which either parents the effect under its spawn point or places it in world
 * space. Both paths then match mirroring to the facing of the parent BattleSupportActor found in
 * Awake. Both also schedule destruction from GetDuration, except for effects created through
 * EffectManager.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 支援角色鏡頭晃動項目
    /// </summary>
    [Serializable]
    public class BattleSupportShakeItem
    {
        [SerializeField, AllowNesting, Label("晃動秒數")]
        private float _duration = 0.3f;

        [SerializeField, AllowNesting, Label("晃動強度")]
        private float _amplitude = 1f;

        [SerializeField, AllowNesting, Label("晃動頻率")]
        private float _frequency = 1f;

        public float Duration => _duration;
        public float Amplitude => _amplitude;
        public float Frequency => _frequency;
    }

    /// <summary>
    /// 支援角色動畫事件：依照 index 觸發特效與鏡頭晃動
    /// </summary>
    public class BattleSupportEffectEvent : MonoBehaviour
    {
        [SerializeField, Label("特效清單")]
        private BattleSupportEffectItem[] _effects = new BattleSupportEffectItem[0];

        [SerializeField, Label("鏡頭晃動清單")]
        private BattleSupportShakeItem[] _shakes = new BattleSupportShakeItem[0];

        private BattleSupportActor _actor;

        private void Awake()
        {
            // May stay null when no parent actor exists; ApplyMirror then treats the actor as
            // facing right.
            _actor = GetComponentInParent<BattleSupportActor>();
        }

        /// <summary>
        /// 鏡頭晃動
        /// </summary>
        /// <param name="index">晃動清單中的 index，由 0 開始</param>
        public void ShakeCamera(int index)
        {
            // An out-of-range index logs an error and shakes nothing.
            if (index < 0 || index >= _shakes.Length)
            {
                Debug.LogError($"[BattleSupportEffectEvent] {name} 鏡頭晃動索引 {index} 超出範圍(共 {_shakes.Length} 個)");
                return;
            }

            var item = _shakes[index];
            CameraShake.ShakeActive(item.Duration, item.Amplitude, item.Frequency);
        }

        /// <summary>
        /// 播放多個特效(以逗號或空白分隔 index)
        /// </summary>
        public void PlayEffects(string indices)
        {
            if (string.IsNullOrWhiteSpace(indices))
            {
                Debug.LogWarning($"[BattleSupportEffectEvent] {name} PlayEffects 未填寫索引");
                return;
            }

            // Accepts ASCII commas, full-width commas, spaces and semicolons and drops empty
            // pieces, so "0, 2" plays 0 and 2. A bad piece such as x in "1,x,3" is logged, while 1
            // and 3 still play.
            var parts = indices.Split(new[] { ',', '，', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                if (int.TryParse(part, out var index))
                {
                    PlayEffect(index);
                }
                else
                {
                    Debug.LogError($"[BattleSupportEffectEvent] {name} PlayEffects 索引格式錯誤: \"{part}\"(完整參數 \"{indices}\")");
                }
            }
        }

        /// <summary>
        /// 播放特效
        /// </summary>
        /// <param name="index">特效清單中的 index，由 0 開始</param>
        public void PlayEffect(int index)
        {
            if (index < 0 || index >= _effects.Length)
            {
                Debug.LogError($"[BattleSupportEffectEvent] {name} 特效索引 {index} 超出範圍(共 {_effects.Length} 個)");
                return;
            }

            var item = _effects[index];
            if (item.Prefab == null)
            {
                Debug.LogWarning($"[BattleSupportEffectEvent] {name} 特效索引 {index} 未設定 Prefab");
                return;
            }

            // With no spawn point set, this component's own transform is used.
            var point = item.Point != null ? item.Point : transform;

            if (item.Follow)
            {
                PlayFollowEffect(item, point);
                return;
            }

            PlayWorldEffect(item, point.position);
        }

        /// <summary>
        /// 直接實例化特效物件
        /// </summary>
        private void PlayFollowEffect(BattleSupportEffectItem item, Transform point)
        {
            // Parented with worldPositionStays false, so the prefab's local position is kept
            // relative to the point and the effect moves with it.
            var obj = UnityEngine.Object.Instantiate(item.Prefab, point, false);
            ApplyMirror(item, obj);

            var particle = Play(obj);
            UnityEngine.Object.Destroy(obj, GetDuration(item, particle));
        }

        /// <summary>
        /// 使用 EffectManager(或同場景實例化)產生世界座標特效
        /// </summary>
        private void PlayWorldEffect(BattleSupportEffectItem item, Vector3 position)
        {
            // The manager path is taken only when the prefab has a CallbackParticleSystem and an
            // EffectManager instance exists. Otherwise the effect is instantiated with identity
            // rotation and moved into the battle scene.
            var needEventCallback = item.Prefab.GetComponent<Mortal.Core.CallbackParticleSystem>() != null
                                    && EffectManager.Instance != null;

            GameObject obj;
            if (needEventCallback)
            {
                obj = EffectManager.Instance.CreateVFX(item.Prefab, position);
            }
            else
            {
                obj = UnityEngine.Object.Instantiate(item.Prefab, position, Quaternion.identity);
                UtilsClass.MoveToBattleScene(obj);
            }

            ApplyMirror(item, obj);

            var particle = Play(obj);
            // Objects from EffectManager get no timed Destroy here; only self-instantiated ones
            // do.
            if (!needEventCallback)
            {
                UnityEngine.Object.Destroy(obj, GetDuration(item, particle));
            }
        }

        private void ApplyMirror(BattleSupportEffectItem item, GameObject obj)
        {
            // The instance's scale and rotation are always reset to the prefab's local values. The
            // mirror is added only when the actor's facing differs from the item's default and the
            // mode is not None. Example: an item facing right, an actor facing left and Scale mode
            // turn a prefab scale of (1,1,1) times (-1,1,1) into (-1,1,1).
            var facingRight = _actor != null ? _actor.IsFacingRight : true;
            var mirror = facingRight != item.DefaultFaceRight && item.MirrorMode != BattleEffectMirrorMode.None;

            var prefabTransform = item.Prefab.transform;

            var scale = prefabTransform.localScale;
            if (mirror && item.MirrorMode == BattleEffectMirrorMode.Scale)
            {
                scale = Vector3.Scale(scale, item.MirrorScale);
            }
            obj.transform.localScale = scale;

            var rotation = prefabTransform.localRotation;
            if (mirror && item.MirrorMode == BattleEffectMirrorMode.Rotate)
            {
                rotation *= Quaternion.Euler(item.MirrorRotation);
            }
            obj.transform.localRotation = rotation;

            // Renderers are paired with the prefab's renderers by index in child order. A renderer
            // with no counterpart gets a zero flip, and in RendererFlip mode every renderer gets
            // item.RendererFlip.
            var renderers = obj.GetComponentsInChildren<ParticleSystemRenderer>(true);
            var originalRenderers = item.Prefab.GetComponentsInChildren<ParticleSystemRenderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                var originFlip = i < originalRenderers.Length ? originalRenderers[i].flip : Vector3.zero;
                if (mirror && item.MirrorMode == BattleEffectMirrorMode.RendererFlip)
                {
                    originFlip = item.RendererFlip;
                }
                renderers[i].flip = originFlip;
            }
        }

        /// <summary>
        /// Activates the object and plays a ParticleSystem on its root together with its child
        /// systems; returns null when the root has none.
        /// </summary>
        private static ParticleSystem Play(GameObject obj)
        {
            obj.SetActive(true);
            var particle = obj.GetComponent<ParticleSystem>();
            if (particle != null)
            {
                particle.Play(true);
            }
            return particle;
        }

        private float GetDuration(BattleSupportEffectItem item, ParticleSystem particle)
        {
            // A positive item duration wins, and 5 seconds is used when there is no root particle
            // system. Otherwise the result is the system duration plus the maximum start lifetime,
            // for example 1 + 0.5 = 1.5 seconds.
            if (item.Duration > 0f) return item.Duration;
            if (particle == null) return 5f;

            var main = particle.main;
            return main.duration + main.startLifetime.constantMax;
        }
    }
}
