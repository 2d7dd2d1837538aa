/*
 * Fills a menu option button from a '+'-separated source string, setting the icon, localized type,
 * title and description on every bound element. When the button is not interactable, it hides the
 * whole object instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
	[RequireComponent(typeof(Button))]
	public class PositionOptionButton : MonoBehaviour, IMenuDialogOption
	{
		[SerializeField] private Text _source;
		[SerializeField] private Text[] _typeText;
		[SerializeField] private Text[] _titleText;
		[SerializeField] private Text[] _descText;
		[SerializeField] private Image[] _iconImage;
		[SerializeField] private SpriteCollectionData _spriteCollectionData;
		[SerializeField] private MenuToggleButton _menuToggleButton;

		private Button _button;
		private LocalizationManager _localizationManager;

		private void Awake()
		{
			_button = GetComponent<Button>();
			// LocalizationManager.Instance must exist by Awake, since the reference is cached here
			// and used later without a check.
			_localizationManager = LocalizationManager.Instance;
		}

		public void UpdateContent()
		{
			if (!_button.interactable)
			{
				gameObject.SetActive(false);
				return;
			}

			// The source needs at least three '+'-separated parts. Example: 'A+B+C' uses sprite
			// key A and the strings Position/type/B, Position/title/C and Position/desc/C, so
			// title and description share the third part.
			var data = _source.text.Split('+');
			var type = data[0];
			var typeText = data[1];
			var title = data[2];

			var icon = _spriteCollectionData.GetByKey(type);
			foreach (var item in _iconImage)
			{
				item.sprite = icon;
			}

			var t = _localizationManager.LocaleResolver.GetString("Position/type/" + typeText);
			foreach (var item in _typeText)
			{
				item.text = t;
			}

			var ti = _localizationManager.LocaleResolver.GetString("Position/title/" + title);
			foreach (var item in _titleText)
			{
				item.text = ti;
			}

			var desc = _localizationManager.LocaleResolver.GetString("Position/desc/" + title);
			foreach (var item in _descText)
			{
				item.text = desc;
			}
		}
	}
}
