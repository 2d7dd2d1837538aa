/*
 * Launches a marble resting on the spring. A marble touching it, except from contacts whose normal
 * points mostly up, becomes the target and turns the gate collider on. Pressing the bound input
 * action starts a charge, and releasing fires with a speed lerped from min to max by hold time.
 * Launch is a fixed-speed path that also fires the animator trigger. The accessibility runtime is
 * told of each launch, can hold back a release, and is called on disable.
 */
using Mortal.Core;
using UnityEngine;
using UnityEngine.InputSystem;
namespace Mortal.Pinball {
    public class SpringLauncher2D : MonoBehaviour {
        /// <summary>
        /// Gate collider, kept off at Start and turned on once a marble reaches the spring.
        /// </summary>
        [SerializeField]
        private Collider2D _springGate;
        
        [Header("輸入觸發")]
        [SerializeField, NaughtyAttributes.Label("發射按鍵 (按住蓄力、放開發射)")] private InputActionReference _launchAction;

        [Header("發射設定")]
        public float _launchSpeed = 15f; // 直接往上推的力道(固定)
        public bool overrideYVelocity = true; // true = 直接覆蓋上方力道, false = 疊加至目前的速度

        [Header("蓄力設定")]
        public float minLaunchSpeed = 8f;   // 剛觸碰時的最小蹦跳速度
        public float maxLaunchSpeed = 22f;  // 滿蓄力時的最大蹦跳速度
        public float chargeToMaxTime = 1f;  // 蓄滿需要按住幾秒

        [Header("效果（可選）")]
        public Animator animator;
        public string triggerName = "Bounce";
        [SerializeField] private SoundData _launchSound;

        private Rigidbody2D _currentTarget;
        private Marble _currentMarble;

        // --- 蓄力狀態 ---
        private bool isCharging = false;
        /// <summary>
        /// Time.time when charging began; read only while isCharging is true.
        /// </summary>
        private float chargeStartTime = 0f;

        private void Start() {
            EnableGateCollider(false);
        }

        private void OnEnable() {
            // With no action assigned, the spring is driven only by direct calls to StartCharge,
            // Release or Launch.
            if (_launchAction == null) return;
            _launchAction.action.started += OnLaunchStarted;
            _launchAction.action.canceled += OnLaunchCanceled;
            _launchAction.action.Enable();
        }

        private void OnDisable() {
            // Called before the null check, so it runs even without an input action.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.CancelPinballCharge(this);
            if (_launchAction == null) return;
            _launchAction.action.started -= OnLaunchStarted;
            _launchAction.action.canceled -= OnLaunchCanceled;
        }

        private void OnLaunchStarted(InputAction.CallbackContext context) {
            StartCharge();
        }

        private void OnLaunchCanceled(InputAction.CallbackContext context) {
            Release();
        }

        private void OnCollisionEnter2D(Collision2D collision) {
            if (collision.collider.TryGetComponent(out Marble marble)) {
                // Only the first contact point is examined.
                var contact = collision.GetContact(0);
                // Contacts whose normal points mostly upward (y above 0.5) are ignored and set no
                // target.
                if (contact.normal.y > 0.5f) {
                    return;
                }
                // 紀錄我們正準備要發射哪個彈珠
                _currentTarget = collision.rigidbody;
                _currentMarble = marble;

                // 彈珠碰到彈簧前端，啟動 Gate Collider
                EnableGateCollider(true);
            }
        }

        private void OnCollisionExit2D(Collision2D collision) {
            // 如果彈珠離開了觸發區且沒有被發射（例如它滾走了）
            // 避免錯誤發射
            if (_currentTarget != null && collision.rigidbody == _currentTarget) {
                _currentTarget = null;
            }
        }

        /// <summary>
        /// 按下發射按鍵時觸發，開始蓄力
        /// </summary>
        public void StartCharge() {
            // Ignored while disabled, with no marble on the spring, or mid-charge, so a held key
            // does not restart the timer.
            if (!enabled) return;
            if (_currentTarget == null) return; // 必須要有球在彈簧上才能蓄力
            if (isCharging) return; // 已經在蓄力中就不重來

            isCharging = true;
            chargeStartTime = Time.time;
        }

        /// <summary>
        /// 放開後觸發，總開關
        /// </summary>
        public void Release() {

            // Checked first: while the accessibility runtime blocks, the charge keeps running and
            // nothing is cleared.
            if (LegendOfMortalAccessibilityMod.AccessibilityRuntime.ShouldBlockPinballRelease(this))
                return;

            if (!enabled) return;
            if (!isCharging) return; // 如果在罩子還沒被踩下去時按，就不應該發射

            // Charging ends before the target check, so a release with no marble still clears it.
            isCharging = false;

            if (_currentTarget == null) return;
            SoundManager.Instance.PlaySound(_launchSound.Key);
            // 計算按下的時間差 (0秒到1秒...)
            float pressDuration = Time.time - chargeStartTime;

            // 將時間換算成0~1然後用 Lerp 計算這次發射的力量
            float charge01 = Mathf.Clamp01(pressDuration / chargeToMaxTime);
            // Example: held 0.5 s with chargeToMaxTime 1 gives charge 0.5 and speed 8 + 0.5 × 14 =
            // 15; holding 2 s clamps to 22.
            float calculatedLaunchSpeed = Mathf.Lerp(minLaunchSpeed, maxLaunchSpeed, charge01);

            // 寫入速度
            Vector2 velocity = _currentTarget.velocity;
            // Only y changes; the marble keeps its horizontal speed.
            if (overrideYVelocity) {
                velocity.y = calculatedLaunchSpeed;
            }
            else {
                velocity.y += calculatedLaunchSpeed;
            }
            _currentTarget.velocity = velocity;

            // 通知無障礙模組：彈珠已發射
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyPinballLaunched(this);

            // Clearing the target means one charged shot per contact, and the marble must touch
            // the spring again. Launch does not clear it.
            _currentTarget = null;
        }

        /// <summary>中斷蓄力（不發射），供失敗／還原情境使用。</summary>
        public void CancelCharge() {
            // Only stops charging; the target and start time are left as they are.
            isCharging = false;
        }

        // 這裡預留讀取蓄力劑量的功能
        public float GetCharge01() {
            // Returns the same 0–1 fraction Release would use at this moment, or 0 when not
            // charging.
            if (isCharging == false) return 0.0f;
            return Mathf.Clamp01((Time.time - chargeStartTime) / chargeToMaxTime);
        }

        public void Launch() {
            // 如果模組被關閉，或者還沒有球，就不執行
            if (!enabled || _currentTarget == null) return;
            SoundManager.Instance.PlaySound(_launchSound.Key);

            // 改變 Y 軸速度來發射
            Vector2 velocity = _currentTarget.velocity;

            if (overrideYVelocity) {
                velocity.y = _launchSpeed; // 完全變成足夠往上飛的速度
            }
            else {
                velocity.y += _launchSpeed; // 疊加於原先的速球力量
            }

            _currentTarget.velocity = velocity;

            // 通知無障礙模組：彈珠已發射
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyPinballLaunched(this);

            // 處理發動畫效果
            if (animator != null && !string.IsNullOrEmpty(triggerName)) {
                // Only Launch fires the animator trigger; Release does not.
                animator.SetTrigger(triggerName);
            }


        }

        public void EnableGateCollider(bool enable) {
            // _springGate must be assigned before Start, which calls this.
            _springGate.enabled = enable;
        }
    }
}
