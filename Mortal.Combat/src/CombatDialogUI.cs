/*
 * Shows or hides a combat speech box holding a speaker name, a line and a portrait. Its
 * CanvasGroup's alpha, interaction and raycast blocking are switched together.
 */
using Mortal.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Combat
{
	public class CombatDialogUI : MonoBehaviour
	{
		CanvasGroup _canvasGroup;

		[SerializeField] Text _nameText;
		[SerializeField] Text _text;
		[SerializeField] Image _iconImage;
		LocalizationManager _localizationManager;


		private void Awake()
		{
			_localizationManager = LocalizationManager.Instance;
			_canvasGroup = GetComponent<CanvasGroup>();
			// The box starts hidden until the first Say.
			Hide();
		}

        public void Say(string name, string text,Sprite image)
        {
			// An empty line returns early and leaves the box in its previous state.
			if(string.IsNullOrEmpty(text))
            {
				return;
            }

			// The name is used as a localization key under CombatCharacter/Name/, not as display
			// text.
			string finalName = "CombatCharacter/Name/" + name;
			_nameText.text = _localizationManager.LocaleResolver.GetString(finalName);
			_iconImage.sprite = image;
			_text.text = string.Empty;
			_text.text = text;
			_canvasGroup.alpha = 1F;
			_canvasGroup.interactable = true;
			_canvasGroup.blocksRaycasts = true;
		}

		public void Hide()
        {
			_canvasGroup.alpha = 0F;
			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = false;
		}
	}
}
