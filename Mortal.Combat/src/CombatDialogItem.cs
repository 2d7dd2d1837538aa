/*
 * Holds one line of combat dialogue set up in the inspector. Its coroutine looks up localized text
 * under the CombatTalking/ prefix and routes it to the right speaker. The player and enemy
 * speaking or thinking go through the combat manager's PlayerAction and EnemyAction, and narration
 * goes to Narrative. Third parties go through the manager's own Say and Think methods, with a
 * mapped name and a portrait. The name and portrait fields appear in the inspector only for those
 * third-party kinds.
 */
using NaughtyAttributes;
using OBB.Framework.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Combat
{
    [Serializable]
    public class CombatDialogItem
    {
        [SerializeField][Label("名稱")][AllowNesting][ShowIf("IsBackSay")] private StoryMappingItem _characterKey;
        [SerializeField][Label("角色")][AllowNesting] private CombatDialogCharacterType _character = CombatDialogCharacterType.我方;
        [SerializeField][Label("對話頭像")][AllowNesting][ShowIf("IsBackSay")][ShowAssetPreview(64,64)] private Sprite _characterImage;
        [SerializeField] string _key = "";
        [SerializeField][TextArea] string _text = "";

        /// <summary>
        /// Drives the ShowIf attributes on the name and portrait fields. It is true only for the
        /// four third-party speaker kinds, the only cases that read those fields.
        /// </summary>
        private bool IsBackSay 
        {
            get
            {
                return _character == CombatDialogCharacterType.我方第三者 ||
                _character == CombatDialogCharacterType.我方第三者心想 ||
                _character == CombatDialogCharacterType.敵方第三者 ||
                _character == CombatDialogCharacterType.敵方第三者心想;
            }
        }

        /// <summary>
        /// Each branch yields what the combat manager returns for that speaker, so a caller running
        /// this as a coroutine resumes only after that yield completes.
        /// </summary>
        public IEnumerator Action(CombatManager combatManager)
        {
            string content = combatManager.GetLocalizeString( "CombatTalking/" + _key );
            // A missing or empty translation skips the line: the coroutine waits one frame and
            // ends without showing anything.
            if (string.IsNullOrEmpty(content))
            {
                yield return null;
            }
            else
            {
                // A character type that matches no case leaves the switch without showing the
                // line.
                switch (_character)
                {
                    case CombatDialogCharacterType.我方:
                        yield return combatManager.PlayerAction.Say(content);
                        break;
                    case CombatDialogCharacterType.我方心想:
                        yield return combatManager.PlayerAction.Think(content);
                        break;
                    case CombatDialogCharacterType.敵方:
                        yield return combatManager.EnemyAction.Say(content);
                        break;
                    case CombatDialogCharacterType.敵方心想:
                        yield return combatManager.EnemyAction.Think(content);
                        break;
                    case CombatDialogCharacterType.我方第三者:
                        // The third-party cases pass _characterKey.Value as the speaker name,
                        // together with the inspector-set portrait.
                        yield return combatManager.FriendSay(_characterKey.Value, content, _characterImage);
                        break;
                    case CombatDialogCharacterType.我方第三者心想:
                        yield return combatManager.FriendThink(_characterKey.Value, content, _characterImage);
                        break;
                    case CombatDialogCharacterType.敵方第三者:
                        yield return combatManager.EnemySay(_characterKey.Value, content, _characterImage);
                        break;
                    case CombatDialogCharacterType.敵方第三者心想:
                        yield return combatManager.EnemyThink(_characterKey.Value, content, _characterImage);
                        break;
                    case CombatDialogCharacterType.旁白:
                        yield return combatManager.Narrative(content);
                        break;
                }
            }
        }
    }
}
