/*
 * Adjusts the player camera's framing zones near the arena edge in FixEdgeView, which callers
 * invoke. Near an edge, the dead zone and soft zone on that axis open to the full screen, so the
 * camera stops following the player along that axis. Elsewhere there is no dead zone and the soft
 * zone covers half the screen.
 */
using Cinemachine;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 玩家鏡頭內容
    /// </summary>
    public class PlayerCameraController : MonoBehaviour
    {
        [SerializeField]
        private Transform _player;

        [SerializeField]
        private GameEdge _edge;

        [SerializeField]
        private float _checkHorizontalDistance = 10f;

        [SerializeField]
        private float _checkVerticalDistance = 3f;

        private CinemachineVirtualCamera _camera;
        private CinemachineFramingTransposer _framingTransposer;

        private void Awake()
        {
            _camera = GetComponent<CinemachineVirtualCamera>();
            _framingTransposer = _camera.GetCinemachineComponent<CinemachineFramingTransposer>();
        }

        private void OnEnable()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// 修正邊界
        /// </summary>
        public void FixEdgeView()
        {
            if (_player != null)
            {
                Vector3 pos = _player.position;
                float x = Mathf.Abs(pos.x);
                // The distance to the edge uses the absolute x, so both sides count: with EdgeX 50
                // and player x -45 the distance is 5, which is within 10, so the horizontal zones
                // open. A player past the edge gives a negative value, which also counts.
                if (_edge.EdgeX - x <= _checkHorizontalDistance)
                {
                    _framingTransposer.m_DeadZoneWidth = 1f;
                    _framingTransposer.m_SoftZoneWidth = 1f;
                }
                else
                {
                    _framingTransposer.m_DeadZoneWidth = 0f;
                    _framingTransposer.m_SoftZoneWidth = 0.5f;
                }
                float z = Mathf.Abs(pos.z);
                // The same check runs on z against the absolute bottom edge, using the vertical
                // threshold of 3.
                if (Mathf.Abs(_edge.BottomEdgeZ) - z <= _checkVerticalDistance)
                {
                    _framingTransposer.m_DeadZoneHeight = 1f;
                    _framingTransposer.m_SoftZoneHeight = 1f;
                }
                else
                {
                    _framingTransposer.m_DeadZoneHeight = 0f;
                    _framingTransposer.m_SoftZoneHeight = 0.5f;
                }
            }
        }
    }
}
