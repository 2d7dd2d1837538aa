/*
 * Base MonoBehaviour for a battle skill whose subclasses override its coroutine steps. It hides
 * its object on Awake and shows it only once Init has finished any animator asset load. Each
 * coroutine wraps its synchronous stretches in Begin/End calls on AccessibilityRuntime, ending
 * before every yield and beginning again after it, so no bracket stays open across frames. Exit
 * clears this source and then destroys the object.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Battle
{
    /// <summary>
    /// 戰技行為控制器
    /// </summary>
    public abstract class BattleSkillController : MonoBehaviour
    {
        [Header("一般設定")]
        [SerializeField, Label("碰撞層級")]
        protected LayerMask _layerMask;
        [SerializeField, Label("顯示時間")]
        protected float _displayDuration = 5f;
        [SerializeField, Label("施展畫面")]
        bool _cutIn = true;
        [SerializeField, Label("鏡頭拉遠")]
        bool _zoomOut = true;
        [SerializeField]
        protected Transform _body;
        [SerializeField]
        private AnimatorAssetController _animatorAssetController;

        protected float ScaleX => transform.localScale.x;
        public float DisplayDuration => _displayDuration;
        public bool CutIn => _cutIn;
        public bool ZoomOut => _zoomOut;

        void Awake()
        {
            // Keeps the skill hidden from creation until Init activates it, so it is not seen
            // before its animator assets load.
            gameObject.SetActive(false);
        }

        public virtual IEnumerator Init(Vector3 direciton)
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            if (_animatorAssetController != null)
            {
                var load = _animatorAssetController.LoadData();
                // Closed before yielding so the bracket never spans the load's frames, and
                // reopened as soon as the load finishes.
                AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                yield return load;
                AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            }

            gameObject.SetActive(true);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public void Exit()
        {
            // Runs before Destroy so the source is dropped while this skill still exists.
            AccessibilityRuntime.ClearRealtimePlayerDamageSource(this);
            Destroy(gameObject);
        }

        public virtual IEnumerator Intro()
        {
            // Default steps wait one frame and do nothing, and subclasses override them.
            yield return null;
        }

        public virtual IEnumerator Attack()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            Debug.Log($"{name} attack.");
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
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
