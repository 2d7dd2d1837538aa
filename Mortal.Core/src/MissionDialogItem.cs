/*
 * One line of mission dialog: a portrait type paired with dialog text, both read-only from outside
 * and edited in the Inspector.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class MissionDialogItem
    {
        [SerializeField]
        [Label("表情")]
        [AllowNesting]
        private PortraitType _portrait;
        
        public PortraitType Portrait => _portrait;

        [SerializeField]
        [Label("對話編號")]
        [ResizableTextArea]
        [AllowNesting]
        private string _dialog = string.Empty;

        public string Dialog => _dialog;
    }
}
