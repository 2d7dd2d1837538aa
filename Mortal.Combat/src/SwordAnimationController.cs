/*
 * Lets an animation event or other caller start the assigned light's StartLight coroutine, hosted
 * on this object.
 */
using DG.Tweening;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    public class SwordAnimationController : MonoBehaviour
    {
        [SerializeField] private LightController _light;

        public void TriggerSwordLight()
        {
            StartCoroutine(_light.StartLight());
        }
    }
}
