/*
 * Forces the battle to end with a screen flash. It takes the event lock, plays an optional sound,
 * fades the overlay in, holds, and calls ShowGameOver while the screen is covered, then fades out.
 * The routine has no EndEventLock call, so it ends with the lock still taken.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Battle
{
    // 飛白強制結算：全螢幕白光閃爍後直接觸發勝利或敗北
    [CreateAssetMenu(menuName = "Mortal/戰役/事件/動作/飛白強制結算", fileName = "FlashGameOver")]
    public class BattleEventActionFlashGameOver : BattleEventActionData
    {
        [SerializeField, Label("結算結果")] private BattleForceResult _result;
        [SerializeField, Label("顏色")] private Color _color = Color.white;
        [SerializeField, Label("淡入秒數")] private float _fadeInDuration = 0.5f;
        [SerializeField, Label("全白停留秒數")] private float _holdDuration = 0.5f;
        [SerializeField, Label("淡出秒數")] private float _fadeOutDuration = 1f;
        [SerializeField, Label("音效(可空白)")] private SoundData _sound;

        public override IEnumerator ExecuteRoutine()
        {
            GameLevelManager levelManager = GameLevelManager.Instance;
            // Skips the whole flash if the battle is already over, so the result is not shown
            // twice.
            if (levelManager.IsGameOver) yield break;

            levelManager.BeginEventLock();
            if (_sound != null) SoundManager.Instance.PlaySound(_sound.Key);

            ScreenFlashOverlay overlay = ScreenFlashOverlay.Instance;
            yield return overlay.FadeIn(_color, _fadeInDuration);

            // A zero or negative hold skips the wait entirely.
            if (_holdDuration > 0f) yield return new WaitForSeconds(_holdDuration);

            // Every value other than FriendWin maps to EnemyWin.
            GameOverType gameOverType = _result == BattleForceResult.FriendWin ? GameOverType.FriendWin : GameOverType.EnemyWin;
            levelManager.ShowGameOver(gameOverType, true);

            yield return overlay.FadeOut(_fadeOutDuration);
        }
    }
}
