/*
 * Provides two helpers: hex colour parsing with a white fallback, and moving a root GameObject
 * into the scene that holds GameLevelManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mortal.Battle
{
    public static class UtilsClass
    {
        public static Color GetColorFromString(string hexColor)
        {
            // A '#' is prefixed, so "FF0000" parses as red; unparsable input returns white.
            if (ColorUtility.TryParseHtmlString("#" + hexColor, out var color))
            {
                return color;
            }

            return Color.white;
        }

        public static void MoveToBattleScene(GameObject obj)
        {
            var manager = GameLevelManager.Instance;
            if (manager != null)
            {
                // Only root objects are moved; anything with a parent is left where it is, and
                // nothing happens without a manager instance.
                if (obj.transform.parent == null)
                {
                    SceneManager.MoveGameObjectToScene(obj, manager.gameObject.scene);
                }
            }
        }
    }
}
