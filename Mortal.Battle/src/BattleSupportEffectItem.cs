/*
 * Inspector settings for one support effect, read by BattleSupportEffectEvent: which prefab to
 * spawn, where, whether to parent it, how long to keep it, and how to mirror it when the actor
 * faces away from the effect's default. The three private predicates let ShowIf show only the
 * field for the selected mirror mode.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 支援角色特效項目
    /// </summary>
    [Serializable]
    public class BattleSupportEffectItem
    {
        [SerializeField, AllowNesting, Label("特效 Prefab")]
        private GameObject _prefab;

        [SerializeField, AllowNesting, Label("產生位置(空白則使用角色位置)")]
        private Transform _point;

        [SerializeField, AllowNesting, Label("跟隨角色")]
        private bool _follow;

        /// <summary>
        /// Values of zero or below fall back to the particle-based lifetime.
        /// </summary>
        [SerializeField, AllowNesting, Label("持續秒數(0 = 依粒子長度自動計算)")]
        private float _duration;

        [Header("鏡像")]
        [SerializeField, AllowNesting, Label("特效預設面向右(角色面向不同時鏡像)")]
        private bool _defaultFaceRight = true;

        [SerializeField, AllowNesting, Label("鏡像方式(跟隨角色時父物件已翻轉，通常選不鏡像)")]
        private BattleEffectMirrorMode _mirrorMode = BattleEffectMirrorMode.Scale;

        /// <summary>
        /// Multiplied component by component with the prefab's own scale.
        /// </summary>
        [SerializeField, AllowNesting, ShowIf("IsScaleMode"), Label("鏡像縮放倍率(乘上原本縮放)")]
        private Vector3 _mirrorScale = new Vector3(-1f, 1f, 1f);

        /// <summary>
        /// Euler angles applied after the prefab's local rotation.
        /// </summary>
        [SerializeField, AllowNesting, ShowIf("IsRotateMode"), Label("鏡像旋轉角度(疊加在原本旋轉上)")]
        private Vector3 _mirrorRotation = new Vector3(0f, 180f, 0f);

        /// <summary>
        /// When mirroring, replaces the flip of every particle renderer rather than combining with
        /// it.
        /// </summary>
        [SerializeField, AllowNesting, ShowIf("IsRendererFlipMode"), Label("粒子翻轉(0~1，套用到所有子粒子)")]
        private Vector3 _rendererFlip = new Vector3(1f, 0f, 0f);

        public GameObject Prefab => _prefab;
        public Transform Point => _point;
        public bool Follow => _follow;
        public float Duration => _duration;
        public bool DefaultFaceRight => _defaultFaceRight;
        public BattleEffectMirrorMode MirrorMode => _mirrorMode;
        public Vector3 MirrorScale => _mirrorScale;
        public Vector3 MirrorRotation => _mirrorRotation;
        public Vector3 RendererFlip => _rendererFlip;

        private bool IsScaleMode()
        {
            return _mirrorMode == BattleEffectMirrorMode.Scale;
        }

        private bool IsRotateMode()
        {
            return _mirrorMode == BattleEffectMirrorMode.Rotate;
        }

        private bool IsRendererFlipMode()
        {
            return _mirrorMode == BattleEffectMirrorMode.RendererFlip;
        }
    }
}
