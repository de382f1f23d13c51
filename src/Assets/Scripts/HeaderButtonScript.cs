/*
 * When clicked, reports its column number to the IManager found on this object or one of its
 * parents.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeaderButtonScript : MonoBehaviour
{
    public Image background;
    public TMP_Text nameText;
    public int collum;

    public void Click()
    {
        GetComponentInParent<IManager>().CategorieClick(collum);
    }
}
