/*
 * Adjusts the framing transposer's dead and soft zones by how close the player is to the game
 * edges, so the camera stops tracking near an edge. Nothing here calls FixEdgeView; OnEnable and
 * Update are empty, so another component must call it. Horizontal and vertical axes are handled
 * separately.
 */
using Cinemachine;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 玩家相機控制器
    /// </summary>
    public class PlayerCameraController : MonoBehaviour
    {
        /// <summary>
        /// 玩家游戲物件
        /// </summary>
        [SerializeField] private Transform _player;

        /// <summary>
        /// 檢查半身長度
        /// </summary>
        [SerializeField] private float _checkHorizontalDistance = 10f;

        /// <summary>
        /// 檢查垂直半身長度
        /// </summary>
        [SerializeField] private float _checkVerticalDistance = 3f;

        /// <summary>
        /// 遊戲邊界
        /// </summary>
        [SerializeField] private GameEdge _edge;

        /// <summary>
        /// 虛擬相機
        /// </summary>
        private CinemachineVirtualCamera _camera;

        /// <summary>
        /// 框架變換器
        /// </summary>
        private CinemachineFramingTransposer _framingTransposer;

        private void Awake()
        {
            _camera = GetComponent<CinemachineVirtualCamera>();
            // Needs a CinemachineFramingTransposer body on the camera.
            _framingTransposer = _camera.GetCinemachineComponent<CinemachineFramingTransposer>();
        }

        private void OnEnable()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// 邊界視角修正
        /// </summary>
        public void FixEdgeView()
        {
            // Without a player, the zones keep their current values.
            if (_player != null)
            {
                Vector3 playerPosition = _player.position;
                // Using the absolute x treats the edges as ±EdgeX. Example: EdgeX 20, check
                // distance 10, player x -12 gives 20 - 12 = 8 ≤ 10, so the zone width becomes 1.
                float playerAbsoluteX = Mathf.Abs(playerPosition.x);
                if (_edge.EdgeX - playerAbsoluteX <= _checkHorizontalDistance)
                {
                    // A dead-zone width of 1 covers the whole screen, so the camera stops
                    // following horizontally.
                    _framingTransposer.m_DeadZoneWidth = 1;
                    _framingTransposer.m_SoftZoneWidth = 1;
                }
                else
                {
                    // Away from the edge, there is no dead zone and a half-screen soft zone, so
                    // the camera follows.
                    _framingTransposer.m_DeadZoneWidth = 0;
                    _framingTransposer.m_SoftZoneWidth = 0.5f;
                }
                float playerAbsoluteZ = Mathf.Abs(playerPosition.z);
                // Only the bottom edge is checked. Example: BottomEdgeZ -8, check distance 3,
                // player z -6 gives 8 - 6 = 2 ≤ 3, so vertical following stops.
                if (Mathf.Abs(_edge.BottomEdgeZ) - playerAbsoluteZ <= _checkVerticalDistance)
                {
                    _framingTransposer.m_DeadZoneHeight = 1;
                    _framingTransposer.m_SoftZoneHeight = 1;
                }
                else
                {
                    _framingTransposer.m_DeadZoneHeight = 0;
                    _framingTransposer.m_SoftZoneHeight = 0.5f;
                }
            }
        }
    }
}
