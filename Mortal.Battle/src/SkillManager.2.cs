/*
 * Binds the player's battle skills to four buttons and plays them. Setup looks up each slot's key,
 * configures the button and pre-instantiates that skill's cut-in panel into a key-indexed
 * dictionary. A press starts the CastSkill coroutine, which spawns the prefab, may play the cut-in
 * and a banner, zooms the camera out, initializes Count instances in turn, waits, and zooms back.
 * Awake must run before any cast, because the zoom tweens write to the transposer it caches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Battle
{
    public class SkillManager : MonoBehaviour
    {
        [SerializeField] private BattleSkillDataCollection _dataList;
        [SerializeField] private CinemachineVirtualCamera _playerCamera;
        [SerializeField] private Transform _playerTransform;
        [SerializeField] private PlayerController _playerController;
        [SerializeField] private GameEdge _edge;

        [SerializeField] private bool _debug;
        [SerializeField] private string _testKey;

        [SerializeField] private SkillButton _button_1;
        [SerializeField] private SkillButton _button_2;
        [SerializeField] private SkillButton _button_3;
        [SerializeField] private SkillButton _button_4;

        [SerializeField] private Transform _cutInPanelParent;
        [SerializeField] private GameObject _skillCutPanelPrefab;
        [SerializeField] private Transform _skillPanelContainer;

        [SerializeField] private GameObject _enemySkillCutPanelPrefab;
        [SerializeField] private Transform _enemySkillPanelContainer;

        private CinemachineFramingTransposer _framingTransposer;

        [Header("玩家鏡頭距離")]
        [SerializeField] private float _initPlayerCameraDistance = 40f;
        [SerializeField] private float _castSkillCameraDistance = 60f;
        [SerializeField] private float _changeDistanceDuration = .2f;
        [SerializeField] private Ease _changeCameraEase = Ease.Linear;

        public static SkillManager Instance { get; private set; }

        /// <summary>
        /// Cut-in panels keyed by skill key. SetSkillButton fills it, Setup clears it, and
        /// CastSkill reads it for skills whose controller has CutIn set.
        /// </summary>
        private Dictionary<string, SkillCutPanel> _dicCutPanel = new Dictionary<string, SkillCutPanel>();

        private void Awake()
        {
            Instance = this;

            // The zoom tweens write m_CameraDistance on this component, so the player camera needs
            // a framing transposer.
            _framingTransposer = _playerCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
        }

        private void Start()
        {

        }

        public void Update()
        {
            if (Keyboard.current.qKey.wasPressedThisFrame && _debug)
            {
                StartCoroutine(CastSkill(_testKey, _playerTransform.position));
            }
        }

        public void Setup()
        {
            // Old panels are destroyed and the dictionary is cleared first, because SetSkillButton
            // uses Dictionary.Add, which throws on a key that is already present.
            foreach (Transform item in _cutInPanelParent)
            {
                Destroy(item.gameObject);
            }

            _dicCutPanel.Clear();

            var data = PlayerStatManagerData.Instance;

            SetSkillButton(data.BattleSkill_1, _button_1);
            SetSkillButton(data.BattleSkill_2, _button_2);
            SetSkillButton(data.BattleSkill_3, _button_3);
            SetSkillButton(data.BattleSkill_4, _button_4);

            //test
            if (!string.IsNullOrEmpty(_testKey))
            {
                // A non-empty test key rebinds the first button after the normal slots. It must
                // differ from the four slot keys, or Add throws on the repeated key.
                SetSkillButton(_testKey, _button_1);
            }
        }

        private void SetSkillButton(string key, SkillButton button)
        {
            // The first entry with a matching Key wins. An empty or unknown key yields null, and
            // the button is disabled instead.
            BattleSkillData data = _dataList.List.FirstOrDefault(x => x.Key == key);

            if (data != null)
            {
                button.Setup(data);

                var go = Instantiate(data.CutInPrefab, _cutInPanelParent, false);

                _dicCutPanel.Add(data.Key, go.GetComponent<SkillCutPanel>());
            }
            else
            {
                button.DisableSkill();
            }
        }

        /// <summary>按了技能按鈕的 function</summary>
        public void CastSkill(string key)
        {
            // The position is captured once, at the press, and every instance of this cast is
            // placed there.
            StartCoroutine(CastSkill(key, _playerTransform.position));
        }

        public SkillCutPanel GetCutInPanel(string key)
        {
            if (_dicCutPanel.ContainsKey(key))
            {
                return _dicCutPanel[key];
            }

            return null;
        }

        private IEnumerator CastSkill(string key, Vector3 position)
        {
            BattleSkillData data = _dataList.List.FirstOrDefault(x => x.Key == key);

            // An unknown key ends the coroutine before anything is spawned.
            if (data == null) yield break;

            // The first instance is spawned whatever data.Count holds. Its controller's flags
            // drive the cut-in, the zoom and the display wait.
            var go = Instantiate(data.Prefab);
            {
                var skill = go.GetComponent<BattleSkillController>();

                //特殊技能演出
                if (skill.CutIn)
                {
                    // The panel comes from Setup, so a CutIn skill whose key Setup did not bind
                    // gets null here.
                    var cutInPanel = GetCutInPanel(key);

                    // The cast waits for Show between StartCutIn and EndCutIn, so the skill is
                    // only initialized after the cut-in ends.
                    GameLevelManager.Instance.StartCutIn();

                    yield return cutInPanel.Show();

                    cutInPanel.Hide();

                    GameLevelManager.Instance.EndCutIn();
                }

                //技能 Cut
                if (data.EnableCutIn)
                {
                    var panel = Instantiate(_skillCutPanelPrefab, _skillPanelContainer, false).GetComponent<BattleSkillCutPanel>();

                    panel.Setup(data.Icon, data.Key);

                    // The banner runs in its own coroutine and destroys itself, so the cast does
                    // not wait for it.
                    StartCoroutine(ShowCutInPanel(panel));
                }

                //拉大攝影機距離
                if (skill.ZoomOut)
                {
                    // The tween starts from the current distance, so a cast made mid-tween
                    // continues from wherever the camera is.
                    DOTween.To(x => _framingTransposer.m_CameraDistance = x, _framingTransposer.m_CameraDistance, _castSkillCameraDistance, _changeDistanceDuration).SetEase(_changeCameraEase);
                }

                //技能發生位置
                Vector3 direction = _playerController.GetMoveInput();

                // The move input is read once and shared by every instance of this cast.
                yield return InitSkill(skill, position, direction);

                //初始化 count-1 隻召喚獸
                if (data.Count >= 2)
                {
                    var delay = new WaitForSeconds(.25f);

                    // Example: Count 3 spawns two more instances (i = 2 and 3). Each is
                    // initialized after the previous Init finishes and is followed by a 0.25 s
                    // pause, including the last. Count 0 or 1 spawns no extras.
                    for (int i = 2; i <= data.Count; i++)
                    {
                        var next = Instantiate(data.Prefab).GetComponent<BattleSkillController>();

                        yield return InitSkill(next, position, direction);

                        yield return delay;
                    }
                }

                //攻擊完成後，隔顯示秒數
                var waitSecond = skill.DisplayDuration;
                // The wait starts after all instances are initialized and uses only the first
                // instance's DisplayDuration.
                yield return new WaitForSeconds(waitSecond);

                //恢復鏡頭位置
                if (skill.ZoomOut)
                {
                    // Restores the camera to _initPlayerCameraDistance, not to the distance it had
                    // before the cast.
                    DOTween.To(x => _framingTransposer.m_CameraDistance = x, _framingTransposer.m_CameraDistance, _initPlayerCameraDistance, _changeDistanceDuration).SetEase(_changeCameraEase);
                }
            }
        }

        private IEnumerator InitSkill(BattleSkillController skill, Vector3 position, Vector3 direction)
        {
            AccessibilityRuntime.MarkRealtimePlayerDamageSource(skill);

            // These overwrite the prefab's spawn transform, and the caller then waits for the
            // controller's Init coroutine to finish.
            skill.transform.position = position;
            skill.transform.rotation = Quaternion.identity;

            yield return skill.Init(direction);
        }

        /// <summary>敵人的技能 Cut</summary>
        public void CastEnemySkill(BattleSkillData data)
        {
            // Enemy casts only show a banner in the enemy container; no skill is spawned.
            var panel = Instantiate(_enemySkillCutPanelPrefab, _enemySkillPanelContainer, false).GetComponent<BattleSkillCutPanel>();

            panel.Setup(data.Icon, data.Key);

            StartCoroutine(ShowCutInPanel(panel));
        }

        private IEnumerator ShowCutInPanel(BattleSkillCutPanel panel)
        {
            yield return panel.Show();

            Destroy(panel.gameObject);
        }

        public void OnInnerPanelOpen()
        {

        }

        public void OnInnerPanelClose()
        {
            // Refreshes the key info on all four buttons when the inner panel closes.
            UpdateSkillButtonKeyInfo();
        }

        private void UpdateSkillButtonKeyInfo()
        {
            _button_1.UpdateKeyInfo();
            _button_2.UpdateKeyInfo();
            _button_3.UpdateKeyInfo();
            _button_4.UpdateKeyInfo();
        }
    }
}
