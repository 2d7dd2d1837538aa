/*
 * Casts a horizontal fan of rays around the world Y axis, in 5 degree steps starting from -angle.
 * It returns true at the first hit that compareFunction accepts. Accepted rays are drawn red up to
 * the hit point; misses and rejected hits are drawn white at full length.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    public static class PhysicsUtils
    {
        /// <summary>
        ///角度射線偵測，每5度偵測一次
        ///可搭配Debug.DrawRay得到射線圖
        /// </summary>
        /// <param name="origin">射線起點</param>
        /// <param name="direction">射線方向</param>
        /// <param name="distance">射線長短</param>
        /// <param name="angle">左右兩邊的偵測角度</param>
        /// <param name="hit">返回相關偵測物件的資訊</param>
        /// <param name="compareFunction">自訂的比對條件函數</param>
        public static bool AngleRaycastDetection(Vector3 origin, Vector3 direction, float distance, float angle, out RaycastHit hit, Func<RaycastHit, bool> compareFunction)
        {
            float detectionTime = 5f;
            Quaternion rotationLeft = Quaternion.AngleAxis(-angle, Vector3.up); // Y軸左轉angle度
            Quaternion rotationRight = Quaternion.AngleAxis(detectionTime, Vector3.up); // Y軸右轉detectionTime度
            var raycastOrigin = origin;
            // The direction is normalized first and then swung to the left edge of the fan.
            direction = rotationLeft * direction.normalized;
            // On a false return, hit holds whatever the last raycast wrote.
            hit = new RaycastHit();
            // Angle 30 gives 30 * 2 / 5 = 12 rays, at -30, -25, up to +25 degrees. The angle is
            // truncated to an int first, and any angle below 3 gives 0 rays and an immediate
            // false.
            var count = (int)angle * 2 / (int)detectionTime;

            for (int i = 0; i < count; i++)
            {
                var result = Physics.Raycast(raycastOrigin, direction, out hit, distance);
                if (result)
                {
                    bool compared = compareFunction(hit);
                    if (compared)
                    {
                        Debug.DrawRay(raycastOrigin, direction * hit.distance, Color.red);
                        return true;
                    }
                    else
                    {
                        Debug.DrawRay(raycastOrigin, direction * distance, Color.white);
                    }
                }
                else
                {
                    Debug.DrawRay(raycastOrigin, direction * distance, Color.white);
                }

                // Each step rotates the already-turned direction, so the offset grows by 5 degrees
                // per iteration.
                direction = rotationRight * direction;
            }
            return false;
        }
    }
}
