/*
 * Resolves a configured point to world space. World returns the stored vector, RelativeToPlayer
 * adds it to the player's position, and any other type casts the viewport point onto a horizontal
 * plane at the player's height. The player is looked up on every call by scanning all entities.
 * Without a player, the plane sits at y 0 and relative offsets are used as absolute coordinates.
 */
using Cinemachine;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    // 戰役事件用的座標設定，可切換世界座標、相對玩家偏移或畫面位置
    // 畫面位置為 viewport 座標(左下 0,0 ~ 右上 1,1)，會射線到玩家同一水平面換算成世界座標
    [System.Serializable]
    public class BattleEventPosition
    {
        [SerializeField, Label("位置類型")] private BattleEventPositionType _type;
        [SerializeField, ShowIf(nameof(IsViewport)), AllowNesting, Label("畫面位置(左下 0,0 ~ 右上 1,1)")] private Vector2 _viewport = new Vector2(0.5f, 0.5f);
        [SerializeField, HideIf(nameof(IsViewport)), AllowNesting, Label("座標 / 偏移")] private Vector3 _position = Vector3.zero;

        private bool IsViewport()
        {
            return _type == BattleEventPositionType.Viewport;
        }

        // 取得世界座標
        public Vector3 Resolve()
        {
            Transform player = FindPlayer();
            float groundY = player != null ? player.position.y : 0f;

            switch (_type)
            {
                case BattleEventPositionType.World: return _position;

                case BattleEventPositionType.RelativeToPlayer:
                    if (player == null)
                    {
                        Debug.LogWarning("[BattleEventPosition] 找不到玩家，改用世界座標");
                        return _position;
                    }
                    return player.position + _position;

                // Covers Viewport and any other enum value.
                default:
                    return ViewportToGround(_viewport, groundY);
            }
        }

        private static Vector3 ViewportToGround(Vector2 viewport, float groundY)
        {
            Camera camera = GetOutputCamera();
            if (camera == null)
            {
                Debug.LogWarning("[BattleEventPosition] 找不到攝影機，無法換算畫面位置");
                return new Vector3(0f, groundY, 0f);
            }

            // Viewport (0.5, 0.5) casts through the screen center.
            Ray ray = camera.ViewportPointToRay(new Vector3(viewport.x, viewport.y, 0f));
            Plane ground = new Plane(Vector3.up, new Vector3(0f, groundY, 0f));

            // Raycast fails when the ray is parallel to the plane or points away from it; the
            // camera position dropped to ground height is used instead.
            if (ground.Raycast(ray, out float distance)) return ray.GetPoint(distance);

            Vector3 fallback = camera.transform.position;
            fallback.y = groundY;
            return fallback;
        }

        // 取得目前輸出畫面的來源攝影機(優先 CinemachineBrain)
        private static Camera GetOutputCamera()
        {
            // Prefers the first active Cinemachine brain's output camera, otherwise Camera.main.
            if (CinemachineCore.Instance.BrainCount > 0)
            {
                CinemachineBrain brain = CinemachineCore.Instance.GetActiveBrain(0);
                if (brain != null && brain.OutputCamera != null) return brain.OutputCamera;
            }
            return Camera.main;
        }

        // 取得玩家實體
        private static Transform FindPlayer()
        {
            // Returns the first Player-type entity found.
            foreach (Entity entity in EntityManager.Instance.AllEntities)
            {
                if (entity != null && entity.CurrentType == EntityType.Player) return entity.transform;
            }
            return null;
        }
    }
}
