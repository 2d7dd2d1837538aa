/*
 * Configures sound cues for a CG video identified by Key. Each CgVideoSoundCue counts as reached
 * once playback passes a time in seconds or a frame number, depending on its mode.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/CG影片/影片設定")]
    public class CgVideoData : ScriptableObject
    {
        [SerializeField, Label("Key")] private string _key = "";
        [SerializeField, Label("音效觸發點"), ReorderableList] private CgVideoSoundCue[] _soundCues;

        public string Key => _key;
        public CgVideoSoundCue[] SoundCues => _soundCues;
    }

    [System.Serializable]
    public class CgVideoSoundCue
    {
        [SerializeField, Label("以偵數指定")] private bool _useFrame;
        [SerializeField, Label("秒數"), ShowIf("UseTime")] private float _time; // 這是「第幾秒時」趨過設定值
        [SerializeField, Label("偵數"), ShowIf("_useFrame")] private long _frame; // 這是「第幾個 frame」後趨過設定值

        [SerializeField, Label("音效")] private SoundData _sound;
        /// <summary>
        /// Exists so the ShowIf attribute can show the seconds field only in time mode.
        /// </summary>
        private bool UseTime => !_useFrame;
        public SoundData Sound => _sound;


        /// <summary>
        /// Comparisons are inclusive: with _time 2.5, a time of 2.49 is not reached and 2.5 is.
        /// </summary>
        public bool IsReached(double time, long frame)
        {
            if (!_useFrame)
                return time >= _time;
            else
                return frame >= _frame;
        }
    }
}
