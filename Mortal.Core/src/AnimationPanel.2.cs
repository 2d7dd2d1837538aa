/*
 * Plays keyed animations from a serialized list, showing one at a time: Awake hides every
 * animator, Play shows the matching one, starts a state and waits for its duration, and Stop hides
 * whichever item Play last chose.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    public class AnimationPanel : MonoBehaviour
    {
        [SerializeField]
        private AnimationItem[] _item;

        private AnimationItem _current;

        public void Awake()
        {
            foreach (AnimationItem item in _item)
            {
                item.Animator.gameObject.SetActive(false);
            }
        }

        private AnimationItem GetByKey(string key)
        {
            return _item.FirstOrDefault(x => x.Key == key);
        }

        /// <summary>
        /// An unknown key skips straight to a one-frame yield, and _current then still points at
        /// the earlier item.
        /// </summary>
        public IEnumerator Play(string key, string state = "Normal")
        {
            AnimationItem item = GetByKey(key);
            if (item != null)
            {
                _current = item;
                item.Animator.gameObject.SetActive(true);
                item.Animator.Play(state);
                yield return new WaitForSeconds(item.Duration);
            }
            yield return null;
        }

        public IEnumerator Stop()
        {
            if (_current != null)
            {
                _current.Animator.gameObject.SetActive(false);
            }
            yield return null;
        }
    }
}
