using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class AppVersionText : MonoBehaviour
    {
        private Text _text;

        private void Awake() {
            // The Text must be on this GameObject; fetched in Awake so Start can write it.
            _text = GetComponent<Text>();
        }
        
        // Start is called before the first frame update
        private void Start()
        {
            _text.text = Application.version;
        }
    }
}
