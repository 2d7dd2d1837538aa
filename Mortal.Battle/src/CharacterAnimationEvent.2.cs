using System;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 人物动画专用的通知中心
    /// </summary>
    public class CharacterAnimationEvent : MonoBehaviour
    {
        /// <summary>
        /// 死亡
        /// </summary>
        public event Action OnDie = ()=>{};
        /// <summary>
        /// 攻击
        /// </summary>
        public event Action OnAttack = ()=>{};
        /// <summary>
        /// 动画结束
        /// </summary>
        public event Action OnEnd = ()=>{};


        /// <summary>
        /// 人物进行死亡
        /// </summary>
        public void CharacterDie()
        {
            // Animation clips call these methods by name, so renaming them breaks those events.
            // The empty default handlers let Invoke run with no listeners.
            OnDie.Invoke();
        }

        /// <summary>
        /// 人物进行攻击
        /// </summary>
        public void CharacterAttack()
        {
            OnAttack.Invoke();
        }

        /// <summary>
        /// 动画结束
        /// </summary>
        public void CharacterAnimationEnd()
        {
            OnEnd.Invoke();
        }
        
        /// <summary>
        /// 播放音效
        /// </summary>
        public void PlaySound(SoundData data)
        {
            // Only the key of the sound data reaches SoundManager.
            SoundManager.Instance.PlaySound(data.Key);
        }
    }
}
