/*
 * Keeps an orthographic virtual camera's visible width fixed across screen aspects. Awake records
 * the width that the starting size gives at an aspect of 1.7777778. Update resizes the lens every
 * frame so that width fits the current aspect, scaled by _heightScale.
 */
using Cinemachine;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 平板特例神器
    /// 處遊戲在平板比例下鏡頭顯示範圍過大的問題
    /// </summary>
    public class VirtualCameraResolution : MonoBehaviour
    {
        private readonly float _baseAspect = 1.7777778f;

        /// <summary>
        /// 遊戲鏡頭寬度
        /// </summary>
        private float _cameraWidth;

        [SerializeField]
        private float _heightScale = 1;

        /// <summary>
        /// 鏡頭原始大小
        /// </summary>
        private float _baseOrthographicSize;

        /// <summary>
        /// 鏡頭
        /// </summary>
        private CinemachineVirtualCamera _camera;

        private void Awake()
        {
            _camera = GetComponent<CinemachineVirtualCamera>();
            _baseOrthographicSize = _camera.m_Lens.OrthographicSize;
            _cameraWidth = _baseOrthographicSize * 2 * _baseAspect;
        }

        private void Update()
        {
            float currentAspect = _camera.m_Lens.Aspect;
            // A size of 5 gives a width of 5 * 2 * 1.7777778 = 17.78. At aspect 1.3333333 the size
            // becomes 17.78 / 1.3333333 / 2 = 6.67, showing more height, while at the base aspect
            // it stays 5.
            float size = _cameraWidth / currentAspect / 2;
            _camera.m_Lens.OrthographicSize = size * _heightScale;
        }
    }
}
