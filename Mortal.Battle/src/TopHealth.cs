/*
 * Shows an NpcSpawner's counts as a fill bar and a "current/max" label. Setup subscribes to
 * OnCountChanged and draws once immediately, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class TopHealth : MonoBehaviour
    {
        [SerializeField] Image _imageBar;
        [SerializeField] Text _text;

        NpcSpawner _npcSpawner;

        void OnDestroy()
        {
            if (_npcSpawner != null)
            {
                _npcSpawner.OnCountChanged -= HandleCountChanged;
            }
        }

        public void Setup(NpcSpawner npcSpawner)
        {
            _npcSpawner = npcSpawner;
            _npcSpawner.OnCountChanged += HandleCountChanged;

            UpdateStatus(_npcSpawner.CurrentCount, _npcSpawner.MaxCount);
        }

        void HandleCountChanged(int currentCount, int maxCount)
        {
            UpdateStatus(currentCount, maxCount);
        }

        void UpdateStatus(int currentCount, int maxCount)
        {
            // Float division, so 3 of 10 gives a fill of 0.3 and the text "3/10".
            var amount = (float)currentCount / maxCount;
            _imageBar.fillAmount = amount;
            _text.text = $"{currentCount}/{maxCount}";
        }
    }
}
