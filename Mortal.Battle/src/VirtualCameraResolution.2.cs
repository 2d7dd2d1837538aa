/*
 * Keeps an orthographic virtual camera's visible world width constant across aspect ratios. It
 * captures the width the starting size gives at 16:9, then recomputes the orthographic size from
 * the current aspect every frame and multiplies it by _heightScale.
 */
using Cinemachine;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 虛擬相機解析度設定
    /// </summary>
    public class VirtualCameraResolution : MonoBehaviour
    {
        /// <summary>
        /// 基礎畫面比率
        /// </summary>
        private readonly float _baseAspect = 16 / 9f;

        /// <summary>
        /// 高度縮放大小
        /// </summary>
        [SerializeField] private float _heightScale = 1;

        /// <summary>
        /// 相機寬度
        /// </summary>
        private float _cameraWidth;

        /// <summary>
        /// 基礎相機正交大小
        /// </summary>
        private float _baseOrthographicSize;

        /// <summary>
        /// 虛擬Camera
        /// </summary>
        private CinemachineVirtualCamera _camera;

        private void Awake()
        {
            _camera = GetComponent<CinemachineVirtualCamera>();
            _baseOrthographicSize = _camera.m_Lens.OrthographicSize;
            // Example: a starting size of 5 gives a width of 5 × 2 × 16/9 ≈ 17.78.
            _cameraWidth = _baseOrthographicSize * 2 * _baseAspect;
        }

        private void Update()
        {
            float currentAspect = _camera.m_Lens.Aspect;
            // Example: at a 4:3 aspect, 17.78 / 1.333 / 2 ≈ 6.67, which is taller than the 5 used
            // at 16:9.
            float newOrthographicSize = (_cameraWidth / currentAspect) / 2;
            // _heightScale is applied after the width calculation, so any value other than 1 also
            // scales the visible width.
            _camera.m_Lens.OrthographicSize = newOrthographicSize * _heightScale;
        }
    }
}
