/*
 * A board tile that, when clicked, reports its column and row to the nearest IManager above it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoardButtonScript : MonoBehaviour
{
    public Image background;
    public TMP_Text wertTxt;
    public int collum;
    public int row;

    public void Click()
    {
        GetComponentInParent<IManager>().QuestionClick(collum, row);
    }
}
