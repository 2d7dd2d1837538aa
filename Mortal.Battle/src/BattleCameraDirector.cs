/*
 * Provides one lazily built event camera for battle set pieces that, once focused, takes over from
 * the player's virtual camera until it is released. The first read of Instance creates a
 * GameObject that carries the director. The first Focus call builds a child
 * CinemachineVirtualCamera with priority 100, a framing stage, a noise stage and a CameraShake,
 * and copies the lens, damping and distance from whichever virtual camera is live on the first
 * brain. Focus either follows the target directly or follows a private anchor, which LateUpdate
 * keeps at the target plus an offset. Release clears the anchor, stops the shake and deactivates
 * the camera. FocusingShake exposes the shake only while the camera is focused, and
 * CameraShake.ShakeActive uses it to choose where a shake goes.
 */
using Cinemachine;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 跟玩家攻擊無關的演出專用攝影機。
    /// 建立獨立的 Virtual Camera，priority 為 100，啟用時會永久聚焦，直到 Release。
    /// </summary>
    public class BattleCameraDirector : MonoBehaviour
    {
        /// <summary>
        /// Cinemachine shows the highest-priority live virtual camera, so while the event camera's
        /// object is active it wins over any camera with a lower priority.
        /// </summary>
        private const int _priority = 100;
        public static BattleCameraDirector Instance
        {
            get
            {
                // Creating on demand means callers never get null here; OnDestroy clears
                // _instance, so reading Instance after the director is destroyed builds a fresh
                // one.
                if (_instance == null)
                {
                    GameObject eventCameraUnset = new("BattleCameraDirector");
                    UtilsClass.MoveToBattleScene(eventCameraUnset);
                    _instance = eventCameraUnset.AddComponent<BattleCameraDirector>();
                }
                return _instance;
            }
        }

        private static BattleCameraDirector _instance;

        /// <summary>
        /// 是否正在演出
        /// </summary>
        public bool IsFocusing
        {
            get
            {
                // Focus state is just the camera object's own active flag, so it is false before
                // the first Focus and again after Release.
                return _camera != null && _camera.gameObject.activeSelf;
            }
        }

        public static CameraShake FocusingShake
        {
            get
            {
                // Returns null when no director exists or it is idle, which lets
                // CameraShake.ShakeActive fall back to its own Instance.
                if (_instance != null && _instance.IsFocusing)
                {
                    return _instance._shake;
                }
                return null;
            }
        }

        /// <summary>
        /// 事件鏡頭的預設鏡頭距離
        /// </summary>
        private const float _defaultCameraDistance = 40f;

        /// <summary>
        /// 事件鏡頭目前使用的預設距離，建立時會複製作用中鏡頭的距離
        /// </summary>
        private float _defaultDistance = 40f;

        /// <summary>
        /// 事件鏡頭的 Virtual Camera（延遲建立）
        /// </summary>
        private CinemachineVirtualCamera _camera;

        /// <summary>
        /// 事件鏡頭的取景控制（延遲建立）
        /// </summary>
        private CinemachineFramingTransposer _transposer;

        /// <summary>
        /// 抖動控制
        /// </summary>
        private CinemachineBasicMultiChannelPerlin _perlin;

        /// <summary>
        /// 演出抖動
        /// </summary>
        private CameraShake _shake;

        /// <summary>
        /// 演出鏡頭的跟隨目標（延遲建立）
        /// </summary>
        private Transform _anchor;

        /// <summary>
        /// 演出鏡頭的實際目標
        /// </summary>
        private Transform _anchorTarget;

        /// <summary>
        /// Added to _anchorTarget's position on every LateUpdate; it only matters while
        /// _anchorTarget is set.
        /// </summary>
        private Vector3 _anchorOffset;

        private void LateUpdate()
        {
            // The anchor moves only during an offset focus; ClearAnchor nulls _anchorTarget, so
            // after a direct focus or Release the anchor stays where it is.
            if (_anchorTarget != null)
            {
                _anchor.position = _anchorTarget.position + _anchorOffset;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// 將事件鏡頭切換到指定目標，並指定距離。
        /// 玩家自身的 VCam 會被事件鏡頭取代，直到 Release。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="distance">正數 = 自訂距離。其他值 = 取建立表演鏡頭時的玩家鏡頭當下已有的值</param>
        /// <param name="offset">額外位置偏移</param>
        public void Focus(Transform target, float distance = 0, Vector3 offset = default)
        {
            if (target == null)
            {
                return;
            }
            if (_camera == null)
            {
                CreateCamera();
            }
            // A distance that is not positive falls back: Focus(t) uses _defaultDistance, which is
            // the copied player distance or 40, while Focus(t, 25) uses 25. The distance is set on
            // every call, so a later Focus without a distance undoes an earlier custom one.
            _transposer.m_CameraDistance = distance > 0 ? distance : _defaultDistance;
            // An offset equal to default (zero) follows the target itself; any other offset goes
            // through the anchor, so the target's own transform is never moved.
            _camera.Follow = offset == default ? ClearAnchor(target) : SetAnchor(target, offset);
            _camera.gameObject.SetActive(true);
        }

        /// <summary>
        /// 演出鏡頭釋放，還原為玩家顯示
        /// </summary>
        public void Release()
        {
            if (_camera == null)
            {
                return;
            }
            // The anchor target is cleared first so LateUpdate stops dragging the anchor once the
            // camera is released.
            ClearAnchor(null);
            // The CameraShake on this object stops updating once the object is deactivated.
            // Zeroing its timer means the first Update after a later Focus writes zero gains
            // instead of resuming the old shake.
            _shake.StopShake();
            _camera.Follow = null;
            _camera.gameObject.SetActive(false);
        }

        /// <summary>
        /// 建立專屬的表演鏡頭跟隨目標，避免汙染 NPC 的 transform
        /// </summary>
        private Transform SetAnchor(Transform target, Vector3 offset)
        {
            if (_anchor == null)
            {
                // The anchor is created once and reused for every offset focus; as a child of the
                // director it is destroyed along with it.
                _anchor = new GameObject("FocusAnchor").transform;
                _anchor.SetParent(transform, false);
            }
            _anchorTarget = target;
            _anchorOffset = offset;
            // The anchor is placed at once so the camera has the right follow position on its
            // first frame, before LateUpdate has run.
            _anchor.position = target.position + offset;
            return _anchor;
        }

        /// <summary>
        /// 回傳正常的跟隨目標
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private Transform ClearAnchor(Transform target)
        {
            // Returns the target unchanged so Focus can use the call inline as the Follow value.
            _anchorTarget = null;
            return target;
        }

        /// <summary>
        /// 惰性建立演出鏡頭
        /// </summary>
        private void CreateCamera()
        {
            // 簡易複製玩家鏡頭的設定
            GameObject cameraObj = new("EventCamera");
            // Parenting the event camera to the director ties its lifetime to the director's.
            cameraObj.transform.SetParent(transform, false);
            _camera = cameraObj.AddComponent<CinemachineVirtualCamera>();
            _camera.Priority = _priority;
            _transposer = _camera.AddCinemachineComponent<CinemachineFramingTransposer>();
            // The noise stage is added before the CameraShake below because CameraShake looks it
            // up only once, in its Awake. Both gains start at zero, so nothing shakes until a
            // Shake call.
            _perlin = _camera.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            _perlin.m_AmplitudeGain = 0;
            _perlin.m_FrequencyGain = 0;
            var sourceCamera = GetActiveVirtualCamera();
            if (sourceCamera != null)
            {
                CopySettings(sourceCamera);
            }
            else
            {
                Debug.LogWarning("[BattleCameraDirector] 找不到作用中的虛擬攝影機，事件鏡頭使用預設設定");
                // With no source camera, the lens, damping and noise profile keep the Cinemachine
                // defaults and only the distance is set.
                _transposer.m_CameraDistance = _defaultDistance;
            }
            // 地震攝影機
            _shake = cameraObj.AddComponent<CameraShake>();
        }

        /// <summary>
        /// 取得當前啟用的 CinemachineVirtualCamera
        /// </summary>
        /// <returns></returns>
        private CinemachineVirtualCamera GetActiveVirtualCamera()
        {
            // Only the first registered brain is checked. The cast yields null when the live
            // camera is some other virtual camera type, which sends CreateCamera to its fallback
            // path.
            var activeBrain = CinemachineCore.Instance.BrainCount > 0
                ? CinemachineCore.Instance.GetActiveBrain(0)
                : null;
            return activeBrain != null
                ? activeBrain.ActiveVirtualCamera as CinemachineVirtualCamera
                : null;
        }

        /// <summary>
        /// 複製當前啟用虛擬攝影機屬性
        /// </summary>
        /// <param name="source"></param>
        private void CopySettings(CinemachineVirtualCamera source)
        {
            // Both the director and the event camera take the source camera's layer.
            gameObject.layer = source.gameObject.layer;
            _camera.gameObject.layer = source.gameObject.layer;
            // Starting at the source's pose makes the event camera begin from the player's current
            // view.
            _camera.transform.SetPositionAndRotation(
                source.transform.position,
                source.transform.rotation);
            // The lens settings are a struct, so the event camera gets its own copy of them.
            _camera.m_Lens = source.m_Lens;
            var sourceNoise = source.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            if (sourceNoise != null)
            {
                _perlin.m_NoiseProfile = sourceNoise.m_NoiseProfile;
            }
            var sourceComponent = source.GetCinemachineComponent<CinemachineFramingTransposer>();
            if (sourceComponent == null)
            {
                // When the source has no framing transposer, _defaultDistance keeps its current
                // value and only the distance is applied.
                _transposer.m_CameraDistance = _defaultDistance;
                return;
            }
            // Storing the source distance here is what makes Focus with distance 0 match the
            // player camera's zoom. The copy happens only once, when the event camera is built.
            _defaultDistance = sourceComponent.m_CameraDistance;
            _transposer.m_XDamping = sourceComponent.m_XDamping;
            _transposer.m_YDamping = sourceComponent.m_YDamping;
            _transposer.m_ZDamping = sourceComponent.m_ZDamping;
            _transposer.m_ScreenX = sourceComponent.m_ScreenX;
            _transposer.m_ScreenY = sourceComponent.m_ScreenY;
            _transposer.m_DeadZoneWidth = 0; // 要把死區取消，否則容易發生 Y > softZone 的情形
            _transposer.m_DeadZoneHeight = 0; // ditto
            _transposer.m_SoftZoneWidth = sourceComponent.m_SoftZoneWidth;
            _transposer.m_SoftZoneHeight = sourceComponent.m_SoftZoneHeight;
        }
    }
}
