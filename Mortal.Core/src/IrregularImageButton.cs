/*
 * Limits clicks on the Image to its visible pixels by setting the alpha hit-test threshold.
 * Raycasts on pixels whose alpha is below the threshold pass through.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    [RequireComponent(typeof(Image))]
    public class IrregularImageButton : MonoBehaviour
    {
        [SerializeField]
        [Range(0.0f,1.0f)]
        private float _threshold = 0.1f;
        private Image _image;

        private void Awake()
        {
            _image = GetComponent<Image>();
            // Unity needs the sprite texture to be readable for this threshold to take effect.
            _image.alphaHitTestMinimumThreshold = _threshold;
        }
    }
}
