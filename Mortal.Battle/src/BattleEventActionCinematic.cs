/*
 * Opens or closes cinematic letterbox bars, optionally hiding or showing the HUD at the same time.
 * Both animations are started as coroutines on the level manager, so they run in parallel and keep
 * going even if this routine stops waiting. When _waitForCompletion is set, the routine returns
 * only after both have finished; otherwise the next action starts at once.
 */
using System.Collections;
using DG.Tweening;
using Mortal.Core;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Battle
{
    // 電影橫幅動作：上下黑條電影感，執行時隱藏/恢復戰場介面
    [CreateAssetMenu(menuName = "Mortal/戰役/事件/動作/電影橫幅", fileName = "Cinematic")]
    public class BattleEventActionCinematic : BattleEventActionData
    {
        [SerializeField, Label("動作")] private BattleCinematicMode _mode;
        /// <summary>
        /// Close takes no height, so this is shown only for Open.
        /// </summary>
        [SerializeField, ShowIf(nameof(IsOpenMode)), Range(0f, 0.5f), Label("橫幅高度(畫面高度比例)")] private float _height = 0.1f;
        [SerializeField, Label("動畫秒數")] private float _duration = 0.5f;
        [SerializeField, Label("動畫曲線")] private Ease _ease = Ease.OutQuad;
        [SerializeField, Label("同時隱藏/恢復介面")] private bool _toggleHUD = true;
        [SerializeField, Label("等待動畫完成才執行下一個動作")] private bool _waitForCompletion = true;

        public override IEnumerator ExecuteRoutine()
        {
            GameLevelManager levelManager = GameLevelManager.Instance;
            // Only Open is blocked after game over; Close still runs so bars can be removed.
            if (_mode == BattleCinematicMode.Open && levelManager.IsGameOver) yield break;

            CinematicBarsOverlay overlay = CinematicBarsOverlay.Instance;
            IEnumerator barsRoutine = _mode == BattleCinematicMode.Open ? overlay.Open(_height, _duration, _ease) : overlay.Close(_duration, _ease);
            Coroutine barsCoroutine = levelManager.StartCoroutine(barsRoutine);

            Coroutine hudCoroutine = null;
            if (_toggleHUD)
            {
                IEnumerator hudRoutine = _mode == BattleCinematicMode.Open ? levelManager.HideHUD() : levelManager.ShowHUD();
                hudCoroutine = levelManager.StartCoroutine(hudRoutine);
            }

            if (!_waitForCompletion) yield break;

            // Both coroutines are already running, so the total wait is about the longer of the
            // two.
            yield return barsCoroutine;
            if (hudCoroutine != null) yield return hudCoroutine;
        }

        private bool IsOpenMode()
        {
            return _mode == BattleCinematicMode.Open;
        }
    }
}
