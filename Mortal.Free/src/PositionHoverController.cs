/*
 * Switches a location's 2D light between a normal look and a main-mission highlight. Each setter
 * applies its colour to the light and passes its intensity to the shared light controller as the
 * maximum. Callers decide which look applies.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Mortal.Free
{
    public class PositionHoverController : MonoBehaviour
    {
        [SerializeField, LabelAttribute("正常顏色")]
        Color _normalColor = Color.white;

        [SerializeField, LabelAttribute("正常亮度")]
        float _normalIntensity = 5F;

        [SerializeField, LabelAttribute("主任務顏色")]
        Color _missionColor = Color.red;

        [SerializeField, LabelAttribute("主任務亮度")]
        float _missionIntensity = 10F;

        [SerializeField]
        Light2D _light2d;

        [SerializeField]
        Mortal.Core.LightController _lightController;

        public void SetNormal()
        {
            _light2d.color = _normalColor;
            // The intensity becomes the controller's maximum, not the light's value set directly.
            _lightController.SetMax(_normalIntensity);
        }

        public void SetMission()
        {
            _light2d.color = _missionColor;
            _lightController.SetMax(_missionIntensity);
        }
    }
}
