/*
 * Holds the pinball state snapshot and turns it into spoken text through pure static helpers:
 * round completion, the status line, score and shake events, charge percentage and stage, the
 * release-cancel rule, and help text.
 */
using System;

namespace LegendOfMortalAccessibilityMod {
	/// <summary>
	/// Filled by ReadState; Charge01 is nominally 0–1 but is clamped wherever it is used.
	/// </summary>
	internal sealed class PinballSnapshot {
		public int Round;
		public int MaxRound;
		public int Score;
		public int TotalScore;
		public int ScoredBalls;
		public int BallCount;
		public int ShakeCount;
		public int PinCount;
		public int PillarCount;
		public bool Ready;
		public bool Charging;
		public bool Broken;
		public bool ChangingRound;
		public float Charge01;
	}

	internal static class PinballText {
		public static bool IsRoundComplete(PinballSnapshot state) {
			// Zero balls never counts as complete, and neither does a broken machine or a round
			// change in progress.
			return !state.Broken && !state.ChangingRound && state.BallCount > 0 && state.ScoredBalls >= state.BallCount;
		}

		public static string BuildStatus(PinballSnapshot state) {
			// Status priority is broken, then changing round, then complete (all rounds done when
			// Round ≥ MaxRound), then charging with a percentage, then ready, then waiting.
			string status = state.Broken ? "机器已损坏" : state.ChangingRound ? "正在换回合"
				: IsRoundComplete(state) ? state.Round >= state.MaxRound ? "全部回合已结束" : "本回合已结束"
				: state.Charging ? "正在蓄力 " + ChargePercent(state.Charge01) + "%" : state.Ready ? "弹珠已就绪" : "等待弹珠就绪";
			return "第 " + state.Round + "/" + state.MaxRound + " 回合，本回合 " + state.Score
				+ " 分，总分 " + state.TotalScore + " 分，已计分 " + state.ScoredBalls + "/"
				+ state.BallCount + " 颗弹珠，" + status;
		}

		public static string BuildScoreEvent(int score, int displayType, int total) {
			// Casting to long before Abs keeps int.MinValue from overflowing. Type 1 marks a bonus
			// and type 2 adds a damage prefix.
			string text = score < 0 ? "扣除 " + Math.Abs((long)score) + " 分" : "得分 " + score;
			if (displayType == 1) text = score >= 0 ? "奖励 " + score + " 分" : "奖励，" + text;
			if (displayType == 2) text = "部件损坏，" + text;
			return text + "，总分 " + total + " 分";
		}

		public static string BuildShakeEvent(int count, int pinsLost, int pillarsLost) {
			return "摇动第 " + count + " 次" + (pinsLost > 0 ? "，钉子脱落 " + pinsLost + " 个" : string.Empty)
				+ (pillarsLost > 0 ? "，支柱脱落 " + pillarsLost + " 个" : string.Empty);
		}

		public static int ChargePercent(float value) {
			// NaN gives 0; otherwise the value is clamped and rounded, so 0.456 → 46 and 1.3 →
			// 100.
			return float.IsNaN(value) ? 0 : (int)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 100f);
		}

		public static int ChargeStage(bool charging, float value) {
			if (!charging) return 0;
			// Below 0.5 gives 1, from 0.5 up to 1 gives 2, and 1 or more gives 3.
			return value >= 1f ? 3 : value >= 0.5f ? 2 : 1;
		}

		public static bool ShouldCancelRelease(bool focused, bool active, bool broken) {
			return !focused || !active || broken;
		}

		public static string BuildHelp(string launch, string restart, string shake, string exit) {
			// An empty binding string leaves out its sentence; an empty launch binding falls back
			// to Enter-based instructions.
			string launchHelp = launch.Length > 0 ? "长按" + launch + "蓄力，松开发射" : "在发射项按住回车蓄力，松开发射";
			return "每回合发射弹珠进入计分槽，累计总分。" + launchHelp + "。上下光标浏览按钮，回车执行；发射项可按住回车蓄力、松开发射。H 朗读当前状态，F1 朗读帮助。"
				+ (restart.Length > 0 ? restart + " 进入下回合，未计分弹珠会重置。" : string.Empty)
				+ (shake.Length > 0 ? shake + " 摇动机器，可能使部件脱落、扣分或损坏机器。" : string.Empty)
				+ (exit.Length > 0 ? exit + " 结束并返回剧情，结算当前总分和损坏状态。" : string.Empty);
		}
	}
}
