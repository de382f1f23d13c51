/*
 * A board entry: SetUp shows a name and color, and a click passes the shown name to the nearest
 * IManager above it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoardItemScript : MonoBehaviour
{
    public TMP_Text nameText;
    public Image background;

    public void SetUp(string name, Color color)
    {
        nameText.text = name;
        background.color = color;
    }

    public void Click()
    {
        GetComponentInParent<IManager>().BoardClick(nameText.text);
    }
}
