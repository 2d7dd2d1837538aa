/*
 * Writes a time value padded to at least two digits, or a localized string for negative values.
 */
using Mortal.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class TopTime : MonoBehaviour
    {
        [SerializeField] Text _text;

        public void SetText(int time)
        {
            if (time >= 0)
            {
                // A value of 5 becomes "05", while 120 stays "120".
                _text.text = time.ToString().PadLeft(2, '0');
            }
            else
            {
                _text.text = LocalizationManager.Instance.LocaleResolver.GetString("System/Infinity");
            }
        }
    }
}
