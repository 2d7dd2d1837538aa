/*
 * Shows one develop condition row: Setup writes the condition text and shows the tick object only
 * when the condition is met.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Mortal.Core
{
public class DevelopItemConditionText : MonoBehaviour
{
    [SerializeField]
    private Text _text;
    [SerializeField]
    private GameObject _tickObj;

    public void Setup(string text, bool check)
    {
        _text.text = text;
        _tickObj.SetActive(check);
    }
}
}
