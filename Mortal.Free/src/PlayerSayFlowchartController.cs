using Fungus;
using Mortal.Core;
using OBB.Framework.Extensions;
using UnityEngine;

namespace Mortal.Free
{
    /// <summary>
    /// The player's lines on the free-mode map: the say dialog shows the line at once with the
    /// portrait's expression, and it stays up until the next line replaces it.
    /// </summary>
    public class PlayerSayFlowchartController : MonoBehaviour
    {
        [SerializeField]
        private SayDialog _sayDialog;

        [SerializeField]
        private Animator _portrait;

        public void ShowDialog(PortraitType portrait, string line)
        {
            _sayDialog.gameObject.SetActive(true);
            // The expression states are named by the portrait keys (normal, laugh1, ...).
            if (_portrait != null)
            {
                _portrait.Play(portrait.GetStringValue());
            }

            StartCoroutine(_sayDialog.DoSay(line, true, false, false, false, false, null, null));
        }
    }
}
