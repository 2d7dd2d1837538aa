/*
 * Runs a pinball table scene across a fixed number of rounds, keeping a per-round score and a
 * running total, and lets repeated shaking gradually wreck the machine. Awake resets counters and
 * collects the scene's Pin and Pillar objects. Start clears flags and enables the score triggers.
 * RestartGame advances the round and runs StartGame, which resets marbles and triggers behind the
 * gate. ShakeBody loosens pins every third shake and a pillar every fifth. Losing the last pillar
 * runs BreakMachine, whose _isBroken flag blocks launching, shaking and restarting. ExitScene
 * stores the results in flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;
using OBB.Framework.Utils;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Mortal.Pinball
{
    public class PinballManager : MonoBehaviour
    {
        /// <summary> 場景音樂資料。 </summary>
        [SerializeField] private MusicData _musicData;
        /// <summary> Bonus Score 獎勵音效資料。 </summary>
        [SerializeField] private SoundData _topBonusSound;
        
        /// <summary> 得分觸發器陣列。 </summary>
        [SerializeField] private ScoreTrigger[] _scoreTriggers;
        /// <summary> 彈珠陣列。 </summary>
        [SerializeField] private Marble[] _marbles;
        /// <summary> 開場閘門物件。 </summary>
        [SerializeField] private Gate _gate;
        
        /// <summary>
        /// Filled through the localized round format with two arguments: the current round and
        /// _maxRound.
        /// </summary>
        [SerializeField] private Text _roundText;        
        /// <summary> 顯示當前分數的 UI Text。 </summary>
        [SerializeField] private Text _scoreText;
        /// <summary>
        /// Shows _totalScore. AddScore changes both this total and the round score.
        /// </summary>
        [SerializeField] private Text _totalText;
        /// <summary> 重置按鈕。 </summary>
        [SerializeField] private Button _restartButton;
        /// <summary> 彈簧發射器（本關發射輸入）。 </summary>
        [SerializeField] private SpringLauncher2D _spring;

        /// <summary>
        /// With 3, round 1 begins at scene start, and two restarts bring _round to 3. From then on
        /// UpdateLevelStatus and StartGame keep the restart button hidden.
        /// </summary>
        [SerializeField] private int _maxRound = 3;
        
        /// <summary> 一次性獎勵加分（三排 Bonus 齊備時）。 </summary>
        [SerializeField] private int _topBonusScore = 70;
        
        /// <summary> 打碎付出階梯的加分負值。 </summary>
        [SerializeField] private int _pillarBreakScore = -5;
        
        /// <summary> 彈珠機本體物件。 </summary>
        [SerializeField] private GameObject _body;

        /// <summary> 發射器進度條（世界物件）。 </summary>
        [SerializeField] private Image[] _launcherBar;

        /// <summary> 累積分數 Flag。 </summary>
        [SerializeField] private FlagData _scoreFlag;
        
        /// <summary> 搖壞次數 Flag。 </summary>
        [SerializeField, Label("搖壞累計次數")] private FlagData _brokenCountFlag;
        /// <summary> 搖壞狀態 Flag（本場是否被搖壞過）。 </summary>
        [SerializeField, Label("本場是否搖壞")] private FlagData _brokenFlag;

        /// <summary> 機台搖壞時顯示的面板。 </summary>
        [SerializeField, Label("搖壞提示")] private GameObject _brokenPanel;
        
        /// <summary> 搖壞時播放的音效資料。 </summary>
        [SerializeField] private SoundData _brokenSound;
        /// <summary> 拆解演出（受拆時的慣性 + 碎片）。 </summary>
        [SerializeField, Label("拆解演出")] private PinballDismantle _dismantle;

        /// <summary> 當前回合分數。 </summary>
        private int _currentScore;
        /// <summary> 總分（跨回合累計）。 </summary>
        private int _totalScore;
        /// <summary> 搖桿計數（用於判斷觸發 Break）。 </summary>
        private int _shakeCount;
        /// <summary>
        /// Set only by BreakMachine and never cleared here. It makes RestartGame, LauncherMarble
        /// and Shake return early, and it stops StartGame before triggers are re-enabled.
        /// </summary>
        private bool _isBroken;

        /// <summary> 當前回合數（1-based）。 </summary>
        private int _round = 1;

        /// <summary>
        /// The current DOShakePosition tween. ShakeBody checks it to reject a shake while one is
        /// still running.
        /// </summary>
        private Tween _shakeTween;
        /// <summary>
        /// Non-null while StartGame runs. RestartGame refuses to start another while it is set, and
        /// BreakMachine stops it.
        /// </summary>
        private Coroutine _startGameCoroutine;
        /// <summary>
        /// Pins and pillars already made dynamic. They were removed from _pinList/_pillarList when
        /// loosened, so hiding them in DisableDynamicObjects takes them off the table for the rest
        /// of the scene.
        /// </summary>
        private List<Pin> _dynamicPinList = new();
        private List<Pillar> _dynamicPillarList = new();
        
        /// <summary>
        /// Pins and pillars still in place and eligible to be loosened. Each pick removes its
        /// object from these lists.
        /// </summary>
        private IList<Pin> _pinList;
        private IList<Pillar> _pillarList;

        /// <summary> 全域實例。 </summary>
        public static PinballManager Instance { get; private set; }

        /// <summary>
        /// 初始化彈珠機：快取物件、UI。
        /// </summary>
        private void Awake()
        {
            // Other methods here, such as CheckTopBonus and ShakeBody, call AddScore through this
            // instance.
            Instance = this;
            
            _currentScore = 0;
            _totalScore = 0;
            _round = 1;
            _shakeCount = 0;
            _isBroken = false;

            UpdateScoreText();
            UpdateRoundText();
            UpdateTotalText();
            
            // Order is unspecified (FindObjectsSortMode.None), which does not matter because
            // ShakeBody picks random entries.
            _pinList = FindObjectsByType<Pin>(FindObjectsSortMode.None).ToList();
            _pillarList = FindObjectsByType<Pillar>(FindObjectsSortMode.None).ToList();
        }

        /// <summary>
        /// 播放音樂、卸除 Loading 畫面並啟用得分觸發器。
        /// </summary>
        private IEnumerator Start()
        {
            // Flags start at zero for this visit. ExitScene writes the final values.
            _scoreFlag.State = 0;
            _brokenFlag.State = 0;
            
            SoundManager.Instance.StopMusic();
            SoundManager.Instance.PlayMusic(_musicData.Key);
            // Score triggers are enabled only after the loading screen has been unloaded.
            yield return SceneController.Instance.UnloadLoading();

            SetScoreTriggerActive(true);
            SetScoreTriggerBonus(true);
        }

        private void Update()
        {
            float charge = _spring.GetCharge01();

            foreach (Image bar in _launcherBar)
            {
                // The bar tops out at 70% fill. For example, a charge of 0.5 shows as 0.35.
                bar.fillAmount = charge * 0.7f;
            }
        }

        /// <summary>
        /// 重置並執行開場流程（重置彈珠、復位 Bonus、開閘）。
        /// </summary>
        public IEnumerator StartGame()
        {
            // Triggers stay off while marbles are moved and the gate runs, and they are switched
            // back on only after the gate action completes.
            SetScoreTriggerActive(false);
            ResetMarbles();
            ResetScoreTriggers();
            
            yield return _gate.GateAction();
            
            // Cleared before the broken check so that RestartGame accepts a later restart
            // whichever way this coroutine ends.
            _startGameCoroutine = null;
            
            // If the machine broke while the gate was running, triggers stay off and the restart
            // button stays hidden.
            if (_isBroken)
            {
                yield break;
            }
            
            SetScoreTriggerActive(true);
            
            // The button is shown only if another round remains after this one.
            if (_round < _maxRound)
            {
                _restartButton.gameObject.SetActive(true);
            }
        }

        public void RestartGame()
        {
            // Cancels the accessibility charge before any guard, so even a rejected restart clears
            // it.
            AccessibilityRuntime.CancelPinballCharge(this);

            if (_isBroken)
            {
                return;
            }
            
            if (_round > _maxRound)
            {
                return;
            }

            if (_startGameCoroutine != null)
            {
                return;
            }

            // Order matters: loosened objects are hidden, the round advances and texts refresh,
            // and only then does the reset coroutine start.
            _restartButton.gameObject.SetActive(false);
            
            // 關閉動態物件
            DisableDynamicObjects();
            
            // 更新
            UpdateLevelStatus();
            
            // 啟動遊戲
            _startGameCoroutine = StartCoroutine(StartGame());
        }

        /// <summary>
        /// 關閉所有動態物件。
        /// </summary>
        private void DisableDynamicObjects()
        {
            foreach (var pin in _dynamicPinList)
            {
                pin.gameObject.SetActive(false);
            }
            
            foreach (var pillar in _dynamicPillarList)
            {
                pillar.gameObject.SetActive(false);
            }
            
            _dynamicPinList.Clear();
            _dynamicPillarList.Clear();
        }

        /// <summary>
        /// 增減分數並刷新 UI。
        /// </summary>
        public void AddScore(int score)
        {
            // No clamping is applied. Pillar breaks add a negative amount, so both the round score
            // and the total can drop below zero.
            _currentScore += score;
            _totalScore += score;
            
            UpdateScoreText();
            UpdateTotalText();
        }

        /// <summary>
        /// 刷新當前分數顯示。
        /// </summary>
        private void UpdateScoreText()
        {
            // The localized format takes the score as argument {0}.
            string format = LocalizationManager.Instance.LocaleResolver.GetString("Pinball/Score");
            _scoreText.text = string.Format(format, _currentScore);
        }

        /// <summary>
        /// 刷新回合數顯示。
        /// </summary>
        private void UpdateRoundText()
        {
            var format = LocalizationManager.Instance.LocaleResolver.GetString("Pinball/Round");
            _roundText.text = string.Format(format, _round, _maxRound);
        }

        /// <summary>
        /// 刷新總分顯示。
        /// </summary>
        private void UpdateTotalText()
        {
            var format = LocalizationManager.Instance.LocaleResolver.GetString("Pinball/TotalScore");
            _totalText.text = string.Format(format, _totalScore);
        }

        /// <summary>
        /// 結算當前回合，套用分數並切換下一關。
        /// </summary>
        private void UpdateLevelStatus()
        {
            // The round increments first, so the texts below already show the new round number.
            _round++;
            
            _currentScore = 0;
            
            UpdateRoundText();
            UpdateScoreText();
            UpdateTotalText();

            // On reaching the last round, both the Button component and its GameObject are turned
            // off.
            if (_round == _maxRound)
            {
                _restartButton.enabled = false;
                _restartButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 重置彈珠位置與得分狀態。
        /// </summary>
        private void ResetMarbles()
        {
            for (int i = 0; i < _marbles.Length; i++)
            {
                // Marble i is placed on trigger i, so there must be at least as many score
                // triggers as marbles.
                Marble marble = _marbles[i];
                marble.SetIsScoring(false);
                
                int triggerIndex = Random.Range(0, _scoreTriggers.Length);
                Vector3 triggerPos = _scoreTriggers[i].transform.position;
                marble.transform.position = triggerPos;
            }
            
            // Runs after every marble has been repositioned, turning the spring gate collider off.
            EnableSpringGateCollider(false);
        }

        /// <summary>
        /// 重置所有 ScoreTrigger 的連續收集狀態。
        /// </summary>
        private void ResetScoreTriggers()
        {
            foreach (var trigger in _scoreTriggers)
            {
                trigger.ResetBonus();
            }
        }

        /// <summary>
        /// 切換所有 ScoreTrigger 是否啟用得分偵測。
        /// </summary>
        private void SetScoreTriggerActive(bool active)
        {
            foreach (var trigger in _scoreTriggers)
            {
                trigger.SetActive(active);
            }
        }

        /// <summary>
        /// 切換所有 ScoreTrigger 的 Bonus 鏈條狀態。
        /// </summary>
        private void SetScoreTriggerBonus(bool state)
        {
            foreach (var trigger in _scoreTriggers)
            {
                trigger.SetTriggerBonus(state);
            }
        }

        public void LauncherMarble()
        {
            if (_isBroken)
            {
                return;
            }

            _spring.Launch();
        }

        /// <summary>
        /// 觸發機台搖晃（Shake）。
        /// </summary>
        public void Shake()
        {
            if (_isBroken)
            {
                return;
            }

            StartCoroutine(ShakeBody());
        }

        /// <summary>
        /// 三排 ScoreTrigger Bonus 齊備時發放一次性獎勵。
        /// </summary>
        public void CheckTopBonus(Vector3 position)
        {
            var bonusCount = 0;
            
            foreach (var scoreTrigger in _scoreTriggers)
            {
                // A trigger counts only if its bonus chain is still on and its BonusCount is
                // exactly 1.
                if (scoreTrigger.TriggerBonus && scoreTrigger.BonusCount == 1)
                {
                    bonusCount++;
                }
            }

            // Every trigger must qualify. For example, with three triggers and one cut off by a
            // fallen pillar, the count is 2, so nothing is paid.
            if (bonusCount == _scoreTriggers.Length)
            {
                var score = _topBonusScore;

                Debug.Log($"Top Bonus Score: {score}");
                
                Instance.AddScore(score);
                // Raises the label 0.5 units so it does not overlap the hit point.
                position.y += 0.5f;
                DisplayUIManager.Instance.ShowPoint(position, score, DisplayTypeEum.Bonus);
                
                SoundManager.Instance.PlaySound(_topBonusSound.Key);
            }
        }
        
        /// <summary>
        /// 執行機台搖晃與 Pin/Pillar 動態化。
        /// </summary>
        private IEnumerator ShakeBody()
        {
            // 忙碌中失敗，為達公平性即取消此次搖晃（亦避免 DOShakePosition 覆蓋進行中的慣性位移）。
            if (_shakeTween != null && _shakeTween.IsActive())
            {
                yield break;
            }

            var duration = 0.3f;
            // Shakes the body for 0.5 s. The local value named duration (0.3) goes into the
            // strength parameter, with vibrato 15, randomness 90 and no snapping.
            _shakeTween = _body.transform.DOShakePosition(
                0.5f, duration, 15, 90f, false);
            
            // Counts only shakes that passed the busy check above.
            _shakeCount++;
            
            // 3n 次觸發 Break
            if (_pinList.Count > 0 && _shakeCount % 3 == 0)
            {
                Debug.Log($"Pin list count: {_pinList.Count}");
                
                // The number of pins loosened grows with each multiple of three: shake 3 loosens
                // 1, shake 6 loosens 2 and shake 9 loosens 3, stopping early if the list runs out.
                var shakeCount = _shakeCount / 3;
                for (var i = 0; i < shakeCount; i++)
                {
                    if (_pinList.Count <= 0)
                    {
                        break;
                    }
                    
                    int index = Random.Range(0, _pinList.Count);
                    Pin pin = _pinList[index];
                    pin.SetDynamic();
                    _pinList.Remove(pin);
                    
                    _dynamicPinList.Add(pin);
                }
            }
            
            // 5n 次觸發 Break
            if (_pillarList.Count > 0 && _shakeCount % 5 == 0)
            {
                Debug.Log($"Pillar list count: {_pillarList.Count}");
                
                int index = Random.Range(0, _pillarList.Count);
                Pillar pillar = _pillarList[index];
                pillar.SetDynamic();
                var addForceX = RandomUtils.RandomFromTwoRanges(-2f, -1f, 1f, 2f, 0.5f);
                pillar.AddForce(new Vector2(addForceX, 0));
                _pillarList.Remove(pillar);
                
                _dynamicPillarList.Add(pillar);
                
                var pillarIndex = pillar.Index;
                // A pillar with Index p turns off the bonus chain of triggers with Index p and
                // p-1. For example, pillar 2 affects triggers 2 and 1, which keeps CheckTopBonus
                // from paying afterwards.
                foreach (var scoreTrigger in _scoreTriggers)
                {
                    var index2 = scoreTrigger.Index;
                    if (pillarIndex == index2 || pillarIndex == index2 + 1)
                    {
                        scoreTrigger.SetTriggerBonus(false);
                    }
                }
                
                var score = _pillarBreakScore;
                // Applies the break penalty, -5 by default, and shows it as a Break-coloured label
                // at the pillar.
                Instance.AddScore(score);
                
                DisplayUIManager.Instance.ShowPoint(pillar.transform.position, score, DisplayTypeEum.Break);

                // 階梯物理打碎後，就算場上還有彈珠相持也直接結束整台搖壞。
                if (_pillarList.Count <= 0)
                {
                    // Started as a separate coroutine, so this shake still waits on its own tween
                    // below.
                    StartCoroutine(BreakMachine());
                }
            }
            
            // Holding the coroutine until the shake ends keeps _shakeTween active for the busy
            // check.
            yield return _shakeTween.WaitForCompletion();
        }

        /// <summary>
        /// 搖壞整個彈珠機，啟用物理與搖壞面板。
        /// </summary>
        private IEnumerator BreakMachine()
        {
            // Guards against a second call, so the breakdown sequence plays only once.
            if (_isBroken)
            {
                yield break;
            }
            
            _isBroken = true;

            // Stopping StartGame here keeps it from re-enabling triggers or showing the restart
            // button after the breakdown.
            if (_startGameCoroutine != null)
            {
                StopCoroutine(_startGameCoroutine);
                _startGameCoroutine = null;
            }

            SetScoreTriggerActive(false);

            _spring.CancelCharge();
            _spring.enabled = false;
            _restartButton.enabled = false;
            _restartButton.gameObject.SetActive(false);
            
            // Every remaining pin becomes dynamic and joins _dynamicPinList, so the scatter below
            // includes it.
            foreach (var pin in _pinList)
            {
                pin.SetDynamic();
                _dynamicPinList.Add(pin);
            }
            
            _pinList.Clear();
            
            foreach (var marble in _marbles)
            {
                marble.EnablePhysicsBehaviour();
            }
            
            if (_brokenSound != null)
            {
                SoundManager.Instance.PlaySound(_brokenSound.Key);
            }

            if (_dismantle != null)
            {
                // Collects rigidbodies in the order pins, pillars, marbles.
                var dynamicBodies = _dynamicPinList.Select(x => x.Rigidbody)
                    .Concat(_dynamicPillarList.Select(x => x.Rigidbody))
                    .Concat(_marbles.Select(x => x.Rigidbody));
                _dismantle.Scatter(dynamicBodies);
                yield return _dismantle.Play();
            }

            // The panel appears after the dismantle sequence finishes, or immediately if no
            // dismantle is assigned.
            if (_brokenPanel != null)
            {
                _brokenPanel.SetActive(true);
            }
        }

        /// <summary>
        /// 啟用所有非得分中的彈珠物理行為。
        /// </summary>
        public void EnableMarblePhysicsBehaviour()
        {
            foreach (var marble in _marbles)
            {
                // Marbles currently marked as scoring are left as they are.
                if (!marble.IsScoring)
                {
                    marble.EnablePhysicsBehaviour();
                }
            }
        }
        
        /// <summary>
        /// 停用除了 excludeMarble 之外的彈珠物理行為。
        /// </summary>
        public void DisableMarblePhysicsBehaviour(Marble excludeMarble = null)
        {
            foreach (var marble in _marbles)
            {
                // The excluded marble keeps its current physics state, and every other non-scoring
                // marble has physics turned off.
                if (excludeMarble != null && marble == excludeMarble)
                {
                    continue;
                }

                if (!marble.IsScoring)
                {
                    marble.DisablePhysicsBehaviour();
                }
            }
        }

        /// <summary>
        /// 退出彈珠機，登記分數 Flag 並切換下一場景。
        /// </summary>
        public void ExitScene()
        {
            AccessibilityRuntime.NotifyPinballExit(this);
            
            // The saved total can be negative because pillar breaks subtract points.
            _scoreFlag.State = _totalScore;
            
            // The broken flag records only this visit as 0 or 1, while the count flag accumulates
            // across visits.
            _brokenFlag.State = _isBroken ? 1 : 0;
            if (_isBroken)
            {
                _brokenCountFlag.State++;
            }
            
            LoadNextScene();
        }

        /// <summary>
        /// 透過場景控制器切換進入下一階段。
        /// </summary>
        public void LoadNextScene()
        {
            AccessibilityRuntime.CancelPinballCharge(this);
            SoundManager.Instance.FadeOutMusic(0, 1000);
            SceneController.Instance.LoadNextScene();
        }

        /// <summary>
        /// 從彈珠機直接返回標題畫面。
        /// </summary>
        public void ReturnToTitle()
        {
            AccessibilityRuntime.CancelPinballCharge(this);
            SceneController.Instance.LoadTitle();
        }

        /// <summary>
        /// 開/關入口處的閘門碰撞，阻擋彈珠回堆。
        /// </summary>
        public void EnableSpringGateCollider(bool enable)
        {
            _spring.EnableGateCollider(enable);
        }
    }
}
