/*
 * Keeps a singleton that exposes the locale resolver, created as a Lean-backed resolver on Awake.
 */
using Lean.Localization;
using UnityEngine;

namespace Mortal.Core
{
	public class LocalizationManager : MonoBehaviour
	{
		public static LocalizationManager Instance { get; private set; }

		public ILocaleResolver LocaleResolver { get; private set; }

		private void Awake()
		{
			Instance = this;
			LocaleResolver = new LeanLocalizationResolver();
		}
	}
}
