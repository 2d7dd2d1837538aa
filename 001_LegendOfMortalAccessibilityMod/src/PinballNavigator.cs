/*
 * Gives keyboard and screen-reader access to the pinball scene by reaching into the game's manager
 * and spring launcher through reflection. Tick runs repeatedly. Outside the scene it resets;
 * inside, it attaches to the manager and blocks native submit. Every 250 ms it takes a snapshot,
 * rebuilds the visible button list and speaks what changed since the previous snapshot. Up and
 * Down move through the sorted buttons, and Enter presses one or, for launch, starts a charge that
 * Enter key-up releases. The public hooks let outside callers report launches, scores, exits and
 * release attempts. Type-0 score deltas are batched until the next refresh.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod {
	internal sealed class PinballNavigator {
		/// <summary>
		/// One navigable button: the Button, the Text components under it collected at attach time,
		/// and the action name, which sets both its sort position and its label.
		/// </summary>
		private sealed class Control {
			public Button Button;
			public Text[] Labels;
			public string Action;
		}

		/// <summary>
		/// DateTime ticks are 100 ns, so 25,000,000 / 10 = 2,500,000 ticks, which is 250 ms; the
		/// same period throttles both state refreshes and manager probes.
		/// </summary>
		private const long RefreshTicks = 25000000L / 10L;

		/// <summary>
		/// Holds every matched button found at attach, sorted by ControlOrder; _visible is the
		/// subset active in the hierarchy, and _index points into _visible, with -1 meaning nothing
		/// is selected.
		/// </summary>
		private readonly List<Control> _controls = new List<Control>();
		private readonly List<Control> _visible = new List<Control>();
		private readonly NativeKeyboardInputGuard _submitGuard = new NativeKeyboardInputGuard();
		private Component _manager;
		private Component _spring;
		/// <summary>
		/// Null means nothing has been announced since attach, so the next refresh speaks the full
		/// introduction instead of a diff.
		/// </summary>
		private PinballSnapshot _last;
		private int _index;
		/// <summary>
		/// Highest charge stage (0–3) already spoken for the current charge, so each stage is
		/// announced once.
		/// </summary>
		private int _chargeStage;
		private int _pendingScore;
		private int _pendingTotal;
		private bool _hasPendingScore;
		/// <summary>
		/// Set only when Enter started a charge, so Enter key-up knows to call Release; charges
		/// started any other way are not released here.
		/// </summary>
		private bool _enterCharging;
		private bool _suspended;
		private bool _exiting;
		private long _nextProbe;
		private long _nextRefresh;

		/// <summary>
		/// Returns false only outside the pinball scene; it stays true while the manager is
		/// missing, the scene is exiting or the window is unfocused, even though no keys are
		/// handled then.
		/// </summary>
		public bool Tick() {
			if (!IsPinballScene()) {
				Reset();
				return false;
			}
			if (!EnsureManager()) return true;
			_suspended = false;
			// Native submit is blocked on every in-scene tick so Enter reaches only this
			// navigator; Reset restores it.
			_submitGuard.BlockSubmit();
			if (_exiting) return true;
			// Losing focus cancels any charge, because key-up events would go unseen while
			// unfocused.
			if (!Application.isFocused) {
				CancelCharge(_spring);
				return true;
			}

			long now = DateTime.UtcNow.Ticks;
			PinballSnapshot state;
			if (now >= _nextRefresh) {
				_nextRefresh = now + RefreshTicks;
				// Batched score is spoken before the new status so announcements follow the order
				// of events.
				FlushScore();
				state = ReadState();
				RefreshControls();
				if (_last == null)
					Speak("弹珠台。" + PinballText.BuildStatus(state) + "。" + LaunchHelp() + "。上下光标浏览按钮，H 朗读状态，F1 朗读帮助。", true);
				else
					AnnounceChanges(_last, state);
				_last = state;
			}
			if (_enterCharging && (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))) {
				_enterCharging = false;
				Invoke(_spring, "Release");
			}
			if (Input.GetKeyDown(KeyCode.F1)) {
				Speak(PinballText.BuildHelp(Binding("Launch"), Binding("Restart"), Binding("Shake"), Binding("End")), true);
			} else if (Input.GetKeyDown(KeyCode.H)) {
				state = ReadState();
				Speak(PinballText.BuildStatus(state) + "，已摇动 " + state.ShakeCount + " 次，剩余钉子 " + state.PinCount + " 个，支柱 " + state.PillarCount + " 个", true);
			} else if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow)) {
				CancelEnterCharge();
				RefreshControls();
				if (_visible.Count > 0) {
					// Clamped, not wrapped. With 3 visible buttons at index 2, Down gives min(2,
					// 3) = 2; from -1, both Up (max(0, -2)) and Down land on 0.
					_index = Math.Max(0, Math.Min(_visible.Count - 1, _index + (Input.GetKeyDown(KeyCode.UpArrow) ? -1 : 1)));
					FocusCurrent();
				}
			} else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
				Submit();
			}
			return true;
		}

		/// <summary>
		/// True when the component is one of the attached buttons or a child of one; always false
		/// outside the scene.
		/// </summary>
		public bool OwnsObject(object instance) {
			Component component = instance as Component;
			if (component == null || !IsPinballScene()) return false;
			foreach (Control control in _controls) {
				if (control.Button != null && (component.transform == control.Button.transform || component.transform.IsChildOf(control.Button.transform)))
					return true;
			}
			return false;
		}

		public void Suspend() {
			_suspended = true;
			CancelCharge(_spring);
		}

		/// <summary>
		/// Clears all attachment and announcement state; _nextProbe is kept, so probing stays
		/// throttled after a reset.
		/// </summary>
		public void Reset() {
			if (_manager != null) Log("Reset root=" + _manager.GetInstanceID());
			CancelCharge(_spring);
			_submitGuard.Restore();
			_manager = null;
			_spring = null;
			_controls.Clear();
			_visible.Clear();
			_last = null;
			_index = -1;
			_chargeStage = 0;
			_nextRefresh = 0;
			_suspended = false;
			_exiting = false;
			_hasPendingScore = false;
			_pendingScore = 0;
		}

		private static bool IsPinballScene() { return SceneManager.GetActiveScene().name == "Pinball"; }

		/// <summary>
		/// Re-attaches when the cached manager is destroyed, inactive or no longer in the pinball
		/// scene. Without force, probing runs at most every 250 ms; the notify hooks pass force so
		/// they can attach at once. The manager is found through the static Instance property of
		/// the type resolved by name.
		/// </summary>
		private bool EnsureManager(bool force = false) {
			if (_manager != null && _manager.gameObject.activeInHierarchy && _manager.gameObject.scene.name == "Pinball")
				return true;
			long now = DateTime.UtcNow.Ticks;
			if (!force && now < _nextProbe) return false;
			_nextProbe = now + RefreshTicks;
			Type type = Type.GetType("Mortal.Pinball.PinballManager, Mortal.Pinball", false);
			PropertyInfo instance = type == null ? null : type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
			Component manager = instance == null ? null : instance.GetValue(null, null) as Component;
			if (manager == null || !manager.gameObject.activeInHierarchy || manager.gameObject.scene.name != "Pinball") return false;
			// Reset must run before _manager is assigned, because it nulls _manager and drops the
			// previous controls and charge state.
			Reset();
			_manager = manager;
			_spring = Field(manager, "_spring") as Component;
			// Inactive buttons are included so ones that appear later are already known. A
			// persistent onClick target equal to the manager gives the action as its method name;
			// failing that, an EventTrigger entry calling StartCharge on the spring marks the
			// button as Launch.
			foreach (GameObject root in manager.gameObject.scene.GetRootGameObjects()) {
				foreach (Button button in root.GetComponentsInChildren<Button>(true)) {
					string action = string.Empty;
					for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++) {
						if (button.onClick.GetPersistentTarget(i) == manager) {
							action = button.onClick.GetPersistentMethodName(i);
							break;
						}
					}
					if (action.Length == 0) {
						EventTrigger trigger = button.GetComponent<EventTrigger>();
						if (trigger != null && trigger.triggers != null) {
							foreach (EventTrigger.Entry entry in trigger.triggers) {
								for (int i = 0; i < entry.callback.GetPersistentEventCount(); i++) {
									if (entry.callback.GetPersistentTarget(i) == _spring && entry.callback.GetPersistentMethodName(i) == "StartCharge")
										action = "Launch";
								}
							}
						}
					}
					// Buttons whose action ControlOrder does not recognise are dropped.
					if (ControlOrder(action) >= 0) _controls.Add(new Control { Button = button, Action = action, Labels = button.GetComponentsInChildren<Text>(true) });
				}
			}
			// Gives the fixed order Launch, Shake, RestartGame, ExitScene, ReturnToTitle;
			// List.Sort is unstable, so two buttons with the same action may come out in either
			// order.
			_controls.Sort(delegate(Control a, Control b) { return ControlOrder(a.Action).CompareTo(ControlOrder(b.Action)); });
			Log("Attach root=" + manager.GetInstanceID() + " controls=" + _controls.Count + " launch=" + Binding("Launch"));
			return true;
		}

		private static int ControlOrder(string action) {
			switch (action) {
				case "Launch": return 0;
				case "Shake": return 1;
				case "RestartGame": return 2;
				case "ExitScene": return 3;
				case "ReturnToTitle": return 4;
				default: return -1;
			}
		}

		/// <summary>
		/// Keeps the selection on the same Control object across rebuilds; if that button is now
		/// hidden, _index becomes -1 and the user must choose again.
		/// </summary>
		private void RefreshControls() {
			Control selected = _index >= 0 && _index < _visible.Count ? _visible[_index] : null;
			_visible.Clear();
			foreach (Control control in _controls) {
				if (control.Button != null && control.Button.gameObject.activeInHierarchy) _visible.Add(control);
			}
			_index = selected == null ? -1 : _visible.IndexOf(selected);
		}

		/// <summary>
		/// A broken machine leaves only ExitScene and ReturnToTitle usable, even when the other
		/// buttons are interactable.
		/// </summary>
		private bool CanUse(Control control) {
			if (control.Button == null || !control.Button.IsActive() || !control.Button.IsInteractable()) return false;
			return !ReadBool(_manager, "_isBroken") || control.Action == "ExitScene" || control.Action == "ReturnToTitle";
		}

		/// <summary>
		/// Expects _index to be valid. An unusable button is still spoken, with an unavailable
		/// suffix, but it is not selected.
		/// </summary>
		private void FocusCurrent() {
			Control control = _visible[_index];
			if (CanUse(control)) control.Button.Select();
			string label = Label(control);
			Speak(label + (CanUse(control) ? string.Empty : "，不可用"), true);
			Log("Browse index=" + _index + " count=" + _visible.Count + " action=" + control.Action + " available=" + CanUse(control));
		}

		/// <summary>
		/// ExitScene and Launch use fixed text; other buttons use the first active child Text that
		/// is non-empty after Clean, then a per-action fallback, where any remaining action gets
		/// the main-menu label.
		/// </summary>
		private string Label(Control control) {
			if (control.Action == "ExitScene") return "结束并返回剧情";
			if (control.Action == "Launch") return "发射，" + LaunchHelp();
			foreach (Text text in control.Labels) {
				if (text != null && text.gameObject.activeInHierarchy && AccessibleText.Clean(text.text).Length > 0)
					return AccessibleText.Clean(text.text)
						+ (control.Action == "RestartGame" ? "，未计分弹珠会重置" : string.Empty);
			}
			return control.Action == "Shake" ? "摇动机器"
				: control.Action == "RestartGame" ? "下回合"
				: "返回主菜单";
		}

		/// <summary>
		/// Refreshes first so the index reflects current visibility before it is checked.
		/// </summary>
		private void Submit() {
			RefreshControls();
			if (_index < 0 || _index >= _visible.Count) {
				Speak("请先用上下光标选择按钮", true);
				return;
			}
			Control control = _visible[_index];
			if (!CanUse(control)) {
				Speak(Label(control) + "，不可用", true);
				return;
			}
			Log("Submit index=" + _index + " action=" + control.Action);
			if (control.Action == "Launch") {
				// StartCharge may not begin a charge, so isCharging is read straight afterwards to
				// decide whether Enter key-up will release.
				Invoke(_spring, "StartCharge");
				_enterCharging = ReadBool(_spring, "isCharging");
				if (!_enterCharging) Speak("弹珠尚未就绪", true);
			} else {
				CancelEnterCharge();
				control.Button.onClick.Invoke();
			}
		}

		private void CancelEnterCharge() {
			if (_enterCharging) CancelCharge(_spring);
		}

		/// <summary>
		/// Accepts either the spring itself, matched by full type name, or any object with a
		/// _spring field such as the manager. The local charge flags are cleared even when nothing
		/// was charging.
		/// </summary>
		public void CancelCharge(object instance) {
			Component spring = instance as Component;
			Component component = spring != null && spring.GetType().FullName == "Mortal.Pinball.SpringLauncher2D"
				? spring : Field(instance, "_spring") as Component;
			if (component != null && ReadBool(component, "isCharging")) {
				Invoke(component, "CancelCharge");
				Log("Charge cancelled root=" + component.GetInstanceID());
			}
			_enterCharging = false;
			_chargeStage = 0;
		}

		/// <summary>
		/// Blocks the release when unfocused, outside the scene, suspended, exiting or broken, and
		/// cancels the charge as well so it is not left pending.
		/// </summary>
		public bool ShouldBlockRelease(object instance) {
			bool broken = _manager != null && ReadBool(_manager, "_isBroken");
			bool block = PinballText.ShouldCancelRelease(Application.isFocused, IsPinballScene() && !_suspended && !_exiting, broken);
			if (block) CancelCharge(instance);
			return block;
		}

		/// <summary>
		/// Ignores launches from any launcher other than the attached spring.
		/// </summary>
		public void NotifyLaunched(object instance) {
			if (!IsPinballScene() || !EnsureManager(true) || instance as Component != _spring) return;
			_enterCharging = false;
			_chargeStage = 0;
			Speak("已发射", false);
		}

		/// <summary>
		/// Type-0 deltas are summed and later spoken with the latest total. For example, +10 then
		/// +5 with totals 110 and 115 yield a single announcement of 15 with total 115. Other types
		/// flush the batch first.
		/// </summary>
		public void NotifyScore(int score, int displayType) {
			if (!IsPinballScene() || !EnsureManager(true) || _exiting) return;
			int total = ReadInt(_manager, "_totalScore");
			if (displayType == 0) {
				_hasPendingScore = true;
				_pendingScore += score;
				_pendingTotal = total;
			} else {
				FlushScore();
				Speak(PinballText.BuildScoreEvent(score, displayType, total), false);
			}
			Log("Score delta=" + score + " type=" + displayType + " total=" + total);
		}

		private void FlushScore() {
			if (!_hasPendingScore) return;
			Speak(PinballText.BuildScoreEvent(_pendingScore, 0, _pendingTotal), false);
			_pendingScore = 0;
			_hasPendingScore = false;
		}

		/// <summary>
		/// The charge is cancelled before the checks, so even ignored calls stop it. Only the first
		/// exit from the attached manager is announced; _exiting then idles Tick and blocks
		/// releases until Reset.
		/// </summary>
		public void NotifyExit(object instance) {
			CancelCharge(instance);
			if (!IsPinballScene() || !EnsureManager(true) || instance as Component != _manager || _exiting) return;
			FlushScore();
			Speak("弹珠台结束，总分 " + ReadInt(_manager, "_totalScore") + " 分，机器" + (ReadBool(_manager, "_isBroken") ? "已损坏" : "完好") + "，返回剧情", false);
			_exiting = true;
			Log("Exit total=" + ReadInt(_manager, "_totalScore") + " broken=" + ReadBool(_manager, "_isBroken"));
		}

		/// <summary>
		/// Missing fields read as 0, false or null. ChangingRound means _startGameCoroutine is
		/// non-null, Ready means _currentTarget is a live Unity object, and destroyed balls are not
		/// counted.
		/// </summary>
		private PinballSnapshot ReadState() {
			var state = new PinballSnapshot();
			state.Round = ReadInt(_manager, "_round");
			state.MaxRound = ReadInt(_manager, "_maxRound");
			state.Score = ReadInt(_manager, "_currentScore");
			state.TotalScore = ReadInt(_manager, "_totalScore");
			state.ShakeCount = ReadInt(_manager, "_shakeCount");
			state.Broken = ReadBool(_manager, "_isBroken");
			state.ChangingRound = Field(_manager, "_startGameCoroutine") != null;
			state.Ready = Field(_spring, "_currentTarget") as UnityEngine.Object != null;
			state.Charging = ReadBool(_spring, "isCharging");
			object charge = Invoke(_spring, "GetCharge01");
			state.Charge01 = charge is float ? (float)charge : 0;
			System.Collections.IList ordinaryBalls = Field(_manager, "_marbles") as System.Collections.IList;
			if (ordinaryBalls != null) foreach (object ball in ordinaryBalls) {
				if (ball as UnityEngine.Object == null) continue;
				state.BallCount++;
				if (ReadBool(ball, "_isScoring")) state.ScoredBalls++;
			}
			var pins = Field(_manager, "_pinList") as System.Collections.ICollection;
			var pillars = Field(_manager, "_pillarList") as System.Collections.ICollection;
			state.PinCount = pins == null ? 0 : pins.Count;
			state.PillarCount = pillars == null ? 0 : pillars.Count;
			return state;
		}

		/// <summary>
		/// Broken, round change and round change finished are mutually exclusive, checked in that
		/// priority order; the checks after them fire independently. Lost pins and pillars are the
		/// previous count minus the current one.
		/// </summary>
		private void AnnounceChanges(PinballSnapshot before, PinballSnapshot state) {
			if (state.Broken && !before.Broken) {
				CancelCharge(_spring);
				Speak("机器已损坏。" + PinballText.BuildStatus(state) + "。可以结束并返回剧情", false);
			} else if (state.Round != before.Round) {
				Speak(PinballText.BuildStatus(state), false);
			} else if (before.ChangingRound && !state.ChangingRound) {
				Speak("换回合完成。" + PinballText.BuildStatus(state), false);
			}
			if (PinballText.IsRoundComplete(state) && !PinballText.IsRoundComplete(before))
				Speak(PinballText.BuildStatus(state) + (state.Round >= state.MaxRound ? "。可以结束并返回剧情" : "。可以进入下回合"), false);
			if (state.ShakeCount != before.ShakeCount)
				Speak(PinballText.BuildShakeEvent(state.ShakeCount, before.PinCount - state.PinCount, before.PillarCount - state.PillarCount), false);
			if (state.Ready && !before.Ready && !state.Broken && !state.ChangingRound && !state.Charging)
				Speak("弹珠已就绪", false);
			int stage = PinballText.ChargeStage(state.Charging, state.Charge01);
			// The stage resets whenever charging stops and is spoken only when it rises, for
			// example 0.3 → 1, 0.6 → 2, 1.0 → 3; falling back does not repeat it.
			if (!state.Charging) { _chargeStage = 0; return; }
			if (stage > _chargeStage) {
				_chargeStage = stage;
				Speak(stage == 3 ? "蓄力已满" : stage == 2 ? "蓄力过半" : "开始蓄力", false);
			}
		}

		/// <summary>
		/// Looks up the other actions in the same action map as the spring's launch action, so the
		/// names spoken follow the game's own bindings.
		/// </summary>
		private InputAction NativeAction(string name) {
			InputActionReference reference = Field(_spring, "_launchAction") as InputActionReference;
			InputAction action = reference == null ? null : reference.action;
			return action == null || action.actionMap == null ? null : action.actionMap.FindAction(name, false);
		}

		/// <summary>
		/// Only keyboard bindings count. Space and escape get fixed names and other keys use the
		/// display string; duplicates are dropped. Returns an empty string when the action is
		/// missing or has no keyboard binding.
		/// </summary>
		private string Binding(string name) {
			InputAction action = NativeAction(name);
			if (action == null) return string.Empty;
			List<string> values = new List<string>();
			for (int i = 0; i < action.bindings.Count; i++) {
				string path = action.bindings[i].effectivePath ?? string.Empty;
				if (!path.StartsWith("<Keyboard>/", StringComparison.OrdinalIgnoreCase)) continue;
				string key = path.Substring("<Keyboard>/".Length);
				string display = key == "space" ? "空格"
					: key == "escape" ? "Esc"
					: action.GetBindingDisplayString(i);
				if (display.Length > 0 && !values.Contains(display)) values.Add(display);
			}
			return string.Join("或", values.ToArray());
		}

		private string LaunchHelp() {
			string binding = Binding("Launch");
			return binding.Length > 0 ? "长按" + binding + "蓄力，松开发射" : "选中发射后按住回车蓄力，松开发射";
		}

		/// <summary>
		/// A destroyed Unity object compares equal to null through its overloaded operator, so it
		/// is treated as null before reflection. Private fields declared on base classes are not
		/// found by GetType().GetField.
		/// </summary>
		private static object Field(object instance, string name) {
			if (instance == null || instance is UnityEngine.Object && instance as UnityEngine.Object == null) return null;
			FieldInfo field = instance.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			return field == null ? null : field.GetValue(instance);
		}

		/// <summary>
		/// A missing or non-int field reads as 0; ReadBool is true only for a boxed true.
		/// </summary>
		private static int ReadInt(object instance, string name) { return Field(instance, name) is int ? (int)Field(instance, name) : 0; }
		private static bool ReadBool(object instance, string name) { return object.Equals(Field(instance, name), true); }
		/// <summary>
		/// Calls parameterless methods only, and returns null when the method is missing or the
		/// target is destroyed.
		/// </summary>
		private static object Invoke(object instance, string name) {
			if (instance == null || instance is UnityEngine.Object && instance as UnityEngine.Object == null) return null;
			MethodInfo method = instance.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			return method == null ? null : method.Invoke(instance, null);
		}
		private static void Speak(string text, bool interrupt) {
			// The tick-based key differs from call to call; interrupt selects AnnounceReadOnly,
			// otherwise the text is queued.
			string key = "pinball:" + DateTime.UtcNow.Ticks;
			if (interrupt) AccessibilityRuntime.AnnounceReadOnly(key, text);
			else AccessibilityRuntime.AnnounceQueued(key, text);
		}
		private static void Log(string text) { AccessibilityRuntime.WriteDiagnostic("Pinball " + text); }
	}
}
