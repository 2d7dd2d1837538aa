/*
 * Turns this object about its Z axis at degrees per second, e.g. 0.5 gives 30 degrees a minute.
 */
using UnityEngine;

namespace Mortal.Free
{
    public class SunController : MonoBehaviour
    {
        [SerializeField]
        float _rotateAnglePerSecond = 0.5F;

        void Update()
        {
            transform.Rotate(0F, 0F, _rotateAnglePerSecond * Time.deltaTime);
        }
    }
}
