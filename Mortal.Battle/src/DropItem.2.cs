/*
 * Runs the life cycle of a pooled pickup. Setup hides the shadow, enables the trigger, restarts
 * the animation and places the item. It then launches the item with a random sideways velocity
 * plus an upward force and starts a timer. After the timer the item fades out through its
 * animation component and removes itself. Each frame a downward raycast shows the shadow once
 * ground is within reach. Remove stops both coroutines and, while the object is active, passes it
 * to the subclass's ReturnToPool; subclasses react to touches by overriding HandleTrigger.
 */
using UnityEngine;
using NaughtyAttributes;
using System.Collections;

namespace Mortal.Battle
{
    /// <summary>
    /// 『DropItem』掉落物
    /// </summary>
    public abstract class DropItem : MonoBehaviour
    {
	    /// <summary>
	    /// Seconds the item rests before its fade starts; StartLife then adds a two-second fade.
	    /// </summary>
	    private readonly float _lifeTime = 5f;

	    [SerializeField]
	    [Label("地面距離")]
	    private float _distToGround = 1f;
	    [SerializeField]
	    [Label("碰撞層級")]
	    private LayerMask _groundLayer;
	    [SerializeField]
	    [Label("移動速度")]
	    private float _moveSpeed = 10f;

	    private Rigidbody _rigidbody;

	    [SerializeField, ReadOnly]
	    [Label("掉落方向速度")]
	    private Vector3 _velocity;

	    [SerializeField]
	    [Label("動畫物件")]
	    private DropItemAnimation _itemAnimation;
	    [SerializeField]
	    private Collider _triggerCollider;
	    [SerializeField]
	    private SpriteRenderer _shadowSprite;

	    private Coroutine _liveCoroutine;
	    private Coroutine _moveCoroutine;
	    private bool _isGrounded;

	    private void Awake()
	    {
		    _rigidbody = GetComponent<Rigidbody>();
	    }

	    private void Update()
	    {
		    if (Physics.Raycast(transform.position, Vector3.down, _distToGround, _groundLayer))
		    {
			    // The flag makes the shadow switch on only once per drop. Setup clears it, and
			    // leaving the ground later does not hide the shadow again.
			    if (!_isGrounded)
			    {
				    _isGrounded = true;
				    _shadowSprite.gameObject.SetActive(true);
			    }
		    }
	    }

	    /// <summary>
	    /// 開啟/關閉碰撞器
	    /// </summary>
	    public void ActiveTrigger(bool active)
	    {
		    _triggerCollider.enabled = active;
	    }

	    /// <summary>
	    /// 設定
	    /// </summary>
	    public void Setup(Vector3 position, Quaternion rotation, float radius, float yForce)
	    {
		    _shadowSprite.gameObject.SetActive(false);
		    _isGrounded = false;

		    ActiveTrigger(true);
		    // Activation has to come before StartCoroutine below, because Unity will not start a
		    // coroutine on an inactive object.
		    gameObject.SetActive(true);

		    _itemAnimation.Restart();
		    transform.position = position;
		    transform.rotation = rotation;

		    AddVelocity(radius, yForce);
		    _liveCoroutine = StartCoroutine(StartLife());
	    }

	    /// <summary>
	    /// 移動到目標
	    /// </summary>
	    public void MoveTo(Transform target)
	    {
		    _moveCoroutine = StartCoroutine(StartMoveTo(target));
	    }

	    /// <summary>
	    /// 開始移動到指定物件位置
	    /// </summary>
	    public IEnumerator StartMoveTo(Transform target)
	    {
		    // The target position is read once, so the item flies to where the target stood when
		    // the call began and does not follow it afterwards.
		    Vector3 targetPosition = target.position;
		    float distance = Vector3.Distance(transform.position, targetPosition);

		    // The loop ends only when MoveTowards lands exactly on the point, which it does once
		    // the remaining distance is within one frame's step.
		    while (distance > 0)
		    {
			    transform.position = Vector3.MoveTowards(transform.position, targetPosition, _moveSpeed * Time.deltaTime);
			    distance = Vector3.Distance(transform.position, targetPosition);
			    yield return null;
		    }
	    }

	    //~On Event~

	    /// <summary>
	    /// 移除掉落物
	    /// </summary>
	    private void OnDropItemRemove()
	    {
		    Remove();
	    }

	    //~Private function~

	    /// <summary>
	    /// 開始生命週期
	    /// </summary>
	    private IEnumerator StartLife()
	    {
		    yield return new WaitForSeconds(_lifeTime);

		    yield return _itemAnimation.StartDisappear(2f, 10);
		    Remove();
	    }

	    /// <summary>
	    /// 設定初始速度
	    /// </summary>
	    private void AddVelocity(float radius, float yForce)
	    {
		    // For example, radius 2 gives a point inside a circle of radius 2, such as (1.2,
		    // -0.5). With yForce 6 the launch velocity becomes (1.2, 6, -0.5), using the circle's
		    // y as the world z.
		    Vector2 velocity = Random.insideUnitCircle * radius;
		    _velocity = new Vector3(velocity.x, yForce, velocity.y);

		    _rigidbody.velocity = _velocity;
	    }

	    /// <summary>
	    /// 觸發事件
	    /// </summary>
	    private void OnTriggerEnter(Collider other)
	    {
		    HandleTrigger(other.gameObject);
	    }

	    /// <summary>
	    /// 掉落物被移除
	    /// </summary>
	    protected void Remove()
	    {
		    // Stopping the timer keeps an item removed early from fading and calling Remove a
		    // second time later.
		    if (_liveCoroutine != null)
			    StopCoroutine(_liveCoroutine);
		    if (_moveCoroutine != null)
			    StopCoroutine(_moveCoroutine);

		    // Once the object is inactive, a further Remove call does not hand it to the pool
		    // again.
		    if (gameObject.activeSelf)
			    ReturnToPool();
	    }

	    /// <summary>
	    /// 掉落物處理事件
	    /// </summary>
	    /// <param name="target">觸發事件的目標物件</param>
	    protected virtual void HandleTrigger(GameObject target)
	    {

	    }

	    public virtual void ReturnToPool()
	    {

	    }
    }
}
