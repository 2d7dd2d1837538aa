/*
 * On Start, reads NewGamePlus into a discard and sets its own GameObject active.
 */
namespace Mortal.Core
{
    using UnityEngine;

    public class FatePointPanel : MonoBehaviour
    {
        private void Start()
        {
            _ = PlayerStatManagerData.Instance.NewGamePlus;
            gameObject.SetActive(true);
        }
    }
}
