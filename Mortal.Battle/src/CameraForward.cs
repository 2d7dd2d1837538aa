/*
 * Makes this object follow the main camera. At Start it stretches local Y scale by 1/cos of the
 * camera's X tilt, so a tilted view does not shrink its height. FawordCamera copies the camera's
 * Euler angles into the local rotation, and can take the yaw from the parent instead.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      public class CameraForward : MonoBehaviour {
            [SerializeField] private bool _dependOnParent = false;
            Camera _mainCamera;

            void Awake () {
                  _mainCamera = Camera.main;
            }

            void Start() {
                  // Camera.main can be null when no camera is tagged main, and then the scale is
                  // left unchanged.
                  if (_mainCamera) ChangeScaleY();
            }

            //修改Y比例
            private void ChangeScaleY () {
                  var mainX = _mainCamera.transform.eulerAngles.x;
                  // Example: a camera X angle of 60° gives cos 0.5, so scale.y doubles; at 0° it
                  // stays the same.
                  float scaleY = (1f / Mathf.Cos(mainX * Mathf.Deg2Rad)); // cos 90 = 0 需要特別注意，會發生除以 0 的問題
                  var scale = this.transform.localScale;
                  scale.y = (scale.y * scaleY);
                  this.transform.localScale = scale;
            }

            void FawordCamera() {
                  float mainX = _mainCamera.transform.eulerAngles.x;
                  // With _dependOnParent the yaw is the parent's Y angle negated, which needs a
                  // parent transform; otherwise the camera's yaw is used.
                  float mainY = _dependOnParent == true ? this.transform.parent.transform.eulerAngles.y * -1 : _mainCamera.transform.eulerAngles.y;
                  float mainZ = _mainCamera.transform.eulerAngles.z;

                  Quaternion rotation = Quaternion.Euler(mainX, mainY, mainZ);
                  this.transform.localRotation = rotation;
            }

      }
}
