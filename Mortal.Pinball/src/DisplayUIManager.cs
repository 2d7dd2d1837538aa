/*
 * Singleton that turns a world-space score into a floating text popup. It reports the score and
 * type to the accessibility runtime, takes a DisplayPoint from the pool, builds signed text,
 * activates the popup and hands it the camera and jitter to play.
 */
using DG.Tweening;
using UnityEngine;

namespace Mortal.Pinball {
    public class DisplayUIManager : MonoBehaviour {
        public static DisplayUIManager Instance { get; private set; }
        [SerializeField] private Camera mainCamera;
        [SerializeField, Range(0f, 0.5f)] private float spawnJitter = 0.08f;
        private void Awake() {
            // A second instance destroys its own GameObject, and the first stays as Instance.
            if (Instance != null && Instance != this) {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // Falls back to the main camera when none was assigned in the inspector.
            if (!mainCamera) mainCamera = Camera.main;

        }

        // 外部呼叫
        // worldPos：一樣是世界座標
        // score：顯示的分數
        // type：型態(一般、連鎖)
        public void ShowPoint(Vector3 worldPos, int score,
            DisplayTypeEum type = DisplayTypeEum.Normal) {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyPinballScore(score, (int)type);
            var dispayPoint = DisplayPointPool.Instance.Get();
            var absScore = Mathf.Abs(score);
            // The sign is rebuilt around the absolute value: 5 becomes "+5" and -3 becomes "-3".
            var text = score > 0 ? $"+{absScore}" : $"-{absScore}";
            dispayPoint.gameObject.SetActive(true);
            dispayPoint.Play(mainCamera, worldPos, text, type, spawnJitter);
        }
    }
}
