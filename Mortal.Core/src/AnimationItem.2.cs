/*
 * Holds an inspector-set key, an Animator reference and a duration in seconds. The key defaults to
 * empty and the duration to one second. All three are exposed through read-only properties.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
	[System.Serializable]
	public class AnimationItem
	{
		[SerializeField]
		private string _key = "";

        [SerializeField]
		private Animator _animator = null;

        [SerializeField]
		private float _duration = 1f;


        /// <summary>
        /// 按鍵
        /// </summary>
		public string Key { get { return _key; } }

        /// <summary>
        /// 動畫
        /// </summary>
		public Animator Animator { get { return _animator; } }

        /// <summary>
        /// 秒數
        /// </summary>
		public float Duration { get { return _duration; } }
	}

}
