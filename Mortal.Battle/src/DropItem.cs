/*
 * Base behaviour for battle drop items. Setup places and activates the item, launches it with a
 * random velocity and starts a lifetime coroutine that fades the item and then removes it. While
 * the item is alive, Update shows a shadow once the ground is in reach below it, and trigger
 * contacts go to HandleTrigger, which subclasses override to apply their effect and call Remove.
 * Remove stops both coroutines and passes the object to ReturnToPool, which the shown subclasses
 * route to their own pools.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Battle
{
    public abstract class DropItem : MonoBehaviour
    {
        [SerializeField]
        [Label("掉落方向速度")]
        [ReadOnly]
        private Vector3 _velocity;

        [SerializeField]
        [Label("動畫物件")]
        private DropItemAnimation _itemAnimation;

        [SerializeField]
        private Collider _triggerCollider;
        [SerializeField] // 陰影圖層
        private SpriteRenderer _shadowSprite;

        [SerializeField]
        [Label("地面距離")]
        private float _distToGround = 1f;

        [SerializeField]
        [Label("碰撞層級")]
        private LayerMask _groundLayer;

        [SerializeField]
        [Label("移動速度")]
        private float _moveSpeed = 10;

        /// <summary>
        /// Seconds before the fade begins; StartLife adds the 2-second fade after this, so an item
        /// nobody touches is gone about 7 seconds after Setup.
        /// </summary>
        private readonly float _lifeTime = 5f;

        private Rigidbody _rigidbody; // 剛體
        private Coroutine _liveCoroutine; // 生存協同程序
        private Coroutine _moveCoroutine; // 移動協同程序
        private bool _isGrounded = false; // 是否碰觸地面

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// 當正下方第一次碰觸到地面時，開啟陰影
        /// </summary>
        private void Update()
        {
            // 射線射到地面，且第一次到達地面
            if (Physics.Raycast(transform.position, Vector3.down, _distToGround, _groundLayer) && !_isGrounded)
            {
                // Setting the flag keeps later frames from turning the shadow on again; Setup
                // clears it, so this happens once per reuse.
                _isGrounded = true;
                _shadowSprite.gameObject.SetActive(true); // 開啟陰影
            }
        }

        /// <summary>
        /// 開啟關閉碰觸檢測
        /// </summary>
        /// <param name="active"></param>
        public void ActiveTrigger(bool active) {
            _triggerCollider.enabled = active;
        }

        /// <summary>
        /// 建立
        /// </summary>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="radius"></param>
        /// <param name="yForce"></param>
        public void Setup(Vector3 position, Quaternion rotation, float radius, float yForce)
        {
            AccessibilityRuntime.NotifyRealtimeDropAvailable(this);

            // 重置陰影
            _shadowSprite.gameObject.SetActive(false);
            // The shadow and the grounded flag are cleared before the object is activated, so the
            // first Update after reuse starts from a fresh state.
            _isGrounded = false;

            // 重置碰觸
            ActiveTrigger(true);

            // 開啟物件
            gameObject.SetActive(true);

            // 開啟殘影Loop
            _itemAnimation.Restart();

            // 根據傳入的參數設置掉落物件的位置和方向
            transform.position = position;
            // The object was activated above because Unity cannot start a coroutine on an inactive
            // GameObject; the position is set before AddVelocity so the launch starts from the new
            // spot.
            transform.rotation = rotation;

            // 添加速度效果
            AddVelocity(radius, yForce);

            // 開始生存
            _liveCoroutine = StartCoroutine(StartLife());
        }

        /// <summary>
        /// 朝向目標移動
        /// </summary>
        /// <param name="target"></param>
        public void MoveTo(Transform target)
        {
            _moveCoroutine = StartCoroutine(StartMoveTo(target));
        }
        public IEnumerator StartMoveTo(Transform target) 
        {
            // The position is read only once, so the item heads to where the target was when the
            // move began and does not follow it.
            Vector3 targetPosition = target.position;
            float distance = Vector3.Distance(transform.position, targetPosition);

            // MoveTowards never overshoots, so the distance reaches exactly 0 and the loop ends;
            // at _moveSpeed 10 and 60 frames per second each step covers about 0.17 units.
            while (distance > 0) {
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, _moveSpeed * Time.deltaTime);

                distance = Vector3.Distance(transform.position, targetPosition);
                yield return null;
            }
        }

        private void OnDropItemRemove()
        {
            Remove();
        }

        /// <summary>
        /// 開始生存時間
        /// </summary>
        /// <returns></returns>
        private IEnumerator StartLife()
        {
            // 生存
            yield return new WaitForSeconds(_lifeTime);

            // 激烈殘影表示即將死亡
            yield return _itemAnimation.StartDisappear(2, 10);

            // 離開
            Remove();
        }

        /// <summary>
        /// 加入起始隨機速度
        /// </summary>
        /// <param name="radius"></param>
        /// <param name="yForce"></param>
        private void AddVelocity(float radius, float yForce)
        {
            // insideUnitCircle scaled by radius gives a horizontal spread on x and z, and yForce
            // sets the upward part; radius 2 with a sample of (0.5, -0.3) gives velocity (1,
            // yForce, -0.6).
            Vector2 randomVector = Random.insideUnitCircle * radius;
            _velocity = new Vector3(randomVector.x, yForce, randomVector.y);
            _rigidbody.velocity = _velocity;
        }

        /// <summary>
        /// 碰觸事件
        /// </summary>
        /// <param name="other"></param>
        private void OnTriggerEnter(Collider other)
        {
            HandleTrigger(other.gameObject);
        }

        /// <summary>
        /// 被移除
        /// </summary>
        protected void Remove()
        {
            if (_liveCoroutine != null)
            {
                StopCoroutine(_liveCoroutine);
            }

            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
            }

            // ReturnToPool runs only while the object is active; for an inactive item, Remove only
            // stops its coroutines.
            if (gameObject.activeSelf)
            {
                ReturnToPool();
            }
        }

        /// <summary>
        /// 回到物件池
        /// </summary>
        public virtual void ReturnToPool()
        {
            
        }
        /// <summary>
        /// 處理碰觸時的效果
        /// </summary>
        protected virtual void HandleTrigger(GameObject target)
        {

        }
    }
}
