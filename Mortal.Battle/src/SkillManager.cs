/*
 * Drives battle skills for the player. Setup fills four skill buttons from the player's chosen
 * skill keys and creates a cut-in panel for each skill. Casting looks a key up in the skill data
 * list, spawns the skill prefab at the player's position and plays it. A cast can pause on the
 * full cut-in, show a smaller banner, zoom the player camera out and back with a tween, and spawn
 * extra copies when the data's count is two or more. Setup and casting share the cut-in panels
 * through a dictionary keyed by skill key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Battle
{
    /// <summary>
    /// 技能管理器
    /// </summary>
    public class SkillManager : MonoBehaviour
    {
        /// <summary>
        /// This is the camera distance the tween returns to after a skill. _castSkillCameraDistance
        /// is the zoomed-out target, and both tweens take _changeDistanceDuration seconds.
        /// </summary>
        [Header("玩家鏡頭距離")]
        [SerializeField]
        private float _initPlayerCameraDistance = 40f;
        [SerializeField]
        private float _castSkillCameraDistance = 60f;
        [SerializeField]
        private float _changeDistanceDuration = .2f;
        [SerializeField]
        private Ease _changeCameraEase = Ease.Linear;

        [SerializeField]
        private BattleSkillDataCollection _dataList;

        [SerializeField]
        private CinemachineVirtualCamera _playerCamera;
        [SerializeField]
        private Transform _playerTransform;
        [SerializeField]
        private PlayerController _playerController;

        private CinemachineFramingTransposer _framingTransposer;

        [SerializeField]
        private GameEdge _edge;

        [SerializeField]
        private bool _debug;
        [SerializeField]
        private string _testKey;

        [SerializeField]
        private SkillButton _button_1;
        [SerializeField]
        private SkillButton _button_2;
        [SerializeField]
        private SkillButton _button_3;
        [SerializeField]
        private SkillButton _button_4;

        [SerializeField]
        private Transform _cutInPanelParent;
        [SerializeField]
        private GameObject _skillCutPanelPrefab;
        [SerializeField]
        private Transform _skillPanelContainer;

        [SerializeField]
        private GameObject _enemySkillCutPanelPrefab;
        [SerializeField]
        private Transform _enemySkillPanelContainer;

        private Dictionary<string, SkillCutPanel> _dicCutPanel = new Dictionary<string, SkillCutPanel>();
        public static SkillManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            // Cached once so the tweens can write m_CameraDistance directly; the player camera
            // must carry a framing transposer.
            _framingTransposer = _playerCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
        }

        private void Start()
        {

        }

        public void Update()
        {
            // Pressing Q casts _testKey, but only when _debug is on.
            if (Keyboard.current.qKey.wasPressedThisFrame)
            {
                if (_debug)
                {
                    StartCoroutine(CastSkill(_testKey, _playerTransform.position));
                }
            }
        }

        public void Setup()
        {
            // Destroying the previous cut-in objects and clearing the dictionary lets Setup run
            // again without leaving stale panels behind.
            foreach (Transform child in _cutInPanelParent)
            {
                Destroy(child.gameObject);
            }
            _dicCutPanel.Clear();

            PlayerStatManagerData data = PlayerStatManagerData.Instance;
            SetSkillButton(data.BattleSkill_1, _button_1);
            SetSkillButton(data.BattleSkill_2, _button_2);
            SetSkillButton(data.BattleSkill_3, _button_3);
            SetSkillButton(data.BattleSkill_4, _button_4);

            // A non-empty _testKey overrides whatever skill was placed on the first button and
            // adds its own cut-in panel.
            if (string.IsNullOrEmpty(_testKey))
            {
                return;
            }

            SetSkillButton(_testKey, _button_1);
        }

        private void SetSkillButton(string key, SkillButton button)
        {
            // This is a linear search by key. A key with no matching entry, including null,
            // disables the button instead.
            BattleSkillData dataSource = _dataList.List
                .FirstOrDefault(x => x.Key == key);

            if (dataSource != null)
            {
                button.Setup(dataSource);

                GameObject cutInObj = Instantiate(dataSource.CutInPrefab, _cutInPanelParent, false);
                _dicCutPanel[dataSource.Key] = cutInObj.GetComponent<SkillCutPanel>();
                return;
            }

            button.DisableSkill();
        }

        public void CastSkill(string key)
        {
            // The player's position is read here, so every copy of the skill spawns where the
            // player stood when the cast began.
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
            BattleSkillData data = _dataList.List
                .FirstOrDefault(x => x.Key == key);

            if (data == null)
            {
                yield break;
            }

            GameObject skillObj = Instantiate(data.Prefab);
            BattleSkillController skill = skillObj.GetComponent<BattleSkillController>();
            // The cast waits here until the cut-in finishes showing, with StartCutIn and EndCutIn
            // bracketing it on the level manager. The panel comes from the dictionary that Setup
            // fills, so it exists for skills that went through SetSkillButton.
            if (skill.CutIn)
            {
                SkillCutPanel cutInPanel = GetCutInPanel(key);
                GameLevelManager.Instance.StartCutIn();
                yield return cutInPanel.Show();
                cutInPanel.Hide();
                GameLevelManager.Instance.EndCutIn();
            }

            // Unlike the cut-in above, the banner runs in its own coroutine and does not hold up
            // the cast.
            if (data.EnableCutIn)
            {
                GameObject cutInObj = Instantiate(_skillCutPanelPrefab, _skillPanelContainer, false);
                BattleSkillCutPanel panel = cutInObj.GetComponent<BattleSkillCutPanel>();
                panel.Setup(data.Icon, data.Key);
                StartCoroutine(ShowCutInPanel(panel));
            }

            if (skill.ZoomOut)
            {
                DOTween.To(x =>
                    {
                        _framingTransposer.m_CameraDistance = x;
                    }, _framingTransposer.m_CameraDistance, _castSkillCameraDistance, _changeDistanceDuration)
                    .SetEase(_changeCameraEase);
            }

            // The move input is sampled once and reused as the direction for every copy.
            Vector3 direction = _playerController.GetMoveInput();
            yield return InitSkill(skill, position, direction);

            // Count is the total number of casts. With Count 3, the loop runs for i = 2 and i = 3,
            // giving two extra copies, each initialized and then followed by a 0.25 s pause.
            if (data.Count >= 2)
            {
                WaitForSeconds wait = new WaitForSeconds(.25f);
                for (int i = 2; i <= data.Count; i++)
                {
                    GameObject obj_sub = Instantiate(data.Prefab);
                    BattleSkillController skill_sub = obj_sub.GetComponent<BattleSkillController>();

                    yield return InitSkill(skill_sub, position, direction);
                    yield return wait;
                }
            }

            // DisplayDuration is counted from after the last copy; then the camera eases back to
            // its starting distance.
            yield return new WaitForSeconds(skill.DisplayDuration);
            if (skill.ZoomOut)
            {
                DOTween.To(x =>
                    {
                        _framingTransposer.m_CameraDistance = x;
                    }, _framingTransposer.m_CameraDistance, _initPlayerCameraDistance, _changeDistanceDuration)
                    .SetEase(_changeCameraEase);
            }
        }

        /// <summary>
        /// 產生敵方技能
        /// </summary>
        /// <param name="data"></param>
        public void CastEnemySkill(BattleSkillData data)
        {
            // This shows only the enemy banner; no skill object is spawned here.
            GameObject cutInObj = Instantiate(_enemySkillCutPanelPrefab, _enemySkillPanelContainer, false);
            BattleSkillCutPanel panel = cutInObj.GetComponent<BattleSkillCutPanel>();
            panel.Setup(data.Icon, data.Key);
            StartCoroutine(ShowCutInPanel(panel));
        }

        private IEnumerator ShowCutInPanel(BattleSkillCutPanel panel)
        {
            // The panel is destroyed once its Show routine completes.
            yield return panel.Show();

            Destroy(panel.gameObject);
        }

        private IEnumerator InitSkill(BattleSkillController skill, Vector3 position, Vector3 direction)
        {
            // Each instance is registered with the accessibility runtime as a player damage source
            // before it is placed and initialized.
            AccessibilityRuntime.MarkRealtimePlayerDamageSource(skill);
            skill.transform.position = position;
            skill.transform.rotation = Quaternion.identity;
            // The caller, and with it the whole cast sequence, waits until Init finishes.
            yield return skill.Init(direction);
        }

        public void OnInnerPanelOpen()
        {

        }

        /// <summary>
        /// Closing the inner panel refreshes the key info shown on all four skill buttons.
        /// </summary>
        public void OnInnerPanelClose()
        {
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
