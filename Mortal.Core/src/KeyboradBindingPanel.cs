/*
 * Saves the player's key remappings and closes the panel. Every binding in every action map that
 * has an override path is stored as a pair of binding id and override path. The list is serialized
 * with JsonUtility into SystemSettings.InputActionJson and then written out through
 * SaveInputActionJson.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class KeyboradBindingPanel : MonoBehaviour
    {
        [SerializeField]
        private CommonPanel _commonPanel;
        [SerializeField]
        private InputActionAsset _inputActionAsset;

        public void SaveSetting()
        {
            var model = new KeyRebindModel();
            var list = new List<KeyRebindItem>();

            foreach (var inputActionAsset in _inputActionAsset.actionMaps)
            {
                foreach (InputBinding inputActionBinding in inputActionAsset.bindings)
                {
                    // Bindings without an override are left out, so only remapped keys are saved.
                    // Each is keyed by its binding id, a Guid.
                    if (!string.IsNullOrEmpty(inputActionBinding.overridePath))
                    {
                        Debug.Log($"{inputActionBinding.id}: {inputActionBinding.action} {inputActionBinding.overridePath}");
                        var data = new KeyRebindItem(inputActionBinding.id.ToString(), inputActionBinding.overridePath);
                        list.Add(data);
                    }
                }
            }

            model.List = list;
            SystemSettings.InputActionJson = JsonUtility.ToJson(model);
            SystemSettings.SaveInputActionJson();
            _commonPanel.Show(false);
        }
    }
}
