/*
 * On Start, reads NewGamePlus from the player stat manager, discards the result, and activates
 * this object.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class FatePointPanel : MonoBehaviour
    {
        private void Start()
        {
            _ = PlayerStatManagerData.Instance.NewGamePlus;
            gameObject.SetActive(true);
        }
    }
}
