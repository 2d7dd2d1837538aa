/*
 * Base class for a battle skill object: Awake hides it, Init loads optional animator data and then
 * shows it, and Exit destroys it. Intro, Attack, Action1 and Action2 are overridable coroutine
 * hooks that animation events drive. Init and Attack open an accessibility damage window for this
 * owner with Begin and close it with End, and Exit clears this object as a damage source before
 * destroying it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Battle
{
    public abstract class BattleSkillController : MonoBehaviour
    {
        [Header("一般設定")]
        [SerializeField]
        [Label("碰撞層級")]
        protected LayerMask _layerMask;
        [SerializeField]
        [Label("顯示時間")]
        protected float _displayDuration = 5f;
        [SerializeField]
        [Label("施展畫面")]
        private bool _cutIn = true;
        [SerializeField]
        [Label("鏡頭拉遠")]
        private bool _zoomOut = true;
        [SerializeField]
        protected Transform _body;
        [SerializeField]
        private AnimatorAssetController _animatorAssetController;

        protected float ScaleX => transform.localScale.x;

        public float DisplayDuration => _displayDuration;
        public bool CutIn => _cutIn;
        public bool ZoomOut => _zoomOut;

        private void Awake()
        {
            // Stays hidden until Init finishes, so nothing shows before its animation data has
            // loaded.
            gameObject.SetActive(false);
        }

        public virtual void Exit()
        {
            AccessibilityRuntime.ClearRealtimePlayerDamageSource(this);
            Destroy(gameObject);
        }

        /// <summary>
        /// The direction argument is not read in this base version.
        /// </summary>
        public virtual IEnumerator Init(Vector3 direciton)
        {
            //初始化
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            if (_animatorAssetController != null)
            {
                var load = _animatorAssetController.LoadData();
                // The damage window is closed before each yield so it never stays open across frames.
                AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                yield return load;
                AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            }
            //顯示
            gameObject.SetActive(true);
            // Closes the window reopened after loading, or the one opened at the start when there
            // is no animator controller.
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public virtual IEnumerator Intro()
        {
            yield return null;
        }

        public virtual IEnumerator Attack()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            Debug.Log($"{name} attack.");
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
        }

        public virtual IEnumerator Action1()
        {
            yield return null;
        }

        public virtual IEnumerator Action2()
        {
            yield return null;
        }
    }
}
