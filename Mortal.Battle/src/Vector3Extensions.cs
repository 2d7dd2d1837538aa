/*
 * Vector helpers for the ground plane. They give distance and direction with Y set to zero, and
 * the angle between a vector and an axis.
 */
using UnityEngine;
using System;

namespace Mortal.Battle {
      public static class Vector3Extensions {
            //忽略 Y 軸的距離差異
            public static float DistanceIgnoreUpAxis (this Vector3 source, Vector3 target) {
                  var tx = new Vector3(target.x, 0, target.z);
                  var source_m = new Vector3(source.x, 0, source.z);
                  var magnitude = Vector3.Distance(tx, source_m);
                  return magnitude;
            }

            //取得方向
            public static Vector3 DirectionIgnoreUpAxis(this Vector3 source, Vector3 target) {
                  var s = new Vector3(source.x, 0, source.z);
                  var t = new Vector3(target.x, 0, target.z);
                  // The result points from target toward source; identical XZ positions give a
                  // zero vector.
                  return Vector3.Normalize(s - t);
            }

            //內積取得角度
            public static float GetAngle (this Vector3 source, Vector3 axis) {
                  // The axis is not normalized here, so pass a unit vector; the result lies
                  // between 0 and 180 degrees.
                  return Mathf.Acos(Vector3.Dot(source.normalized, axis)) * Mathf.Rad2Deg;
            }
      }
}
