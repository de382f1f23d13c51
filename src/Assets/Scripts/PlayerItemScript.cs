/*
 * A player row whose buttons forward to the SpielManager above it, naming the player by the row's
 * position among its siblings. PunkteChanged sends the typed points, and int.Parse throws on text
 * that is no whole number.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerItemScript : MonoBehaviour
{
    public TMP_Text nameText;
    public TMP_Text punkte;
    public TMP_InputField punkteInput;
    public Image background;
    public GameObject givePointsBtn;

    public void GivePoints()
    {
        GetComponentInParent<SpielManager>().GivePoints(transform.GetSiblingIndex());
    }

    public void LockBuzzer()
    {
        GetComponentInParent<SpielManager>().LockBuzzer(transform.GetSiblingIndex());
    }

    public void PunkteChanged()
    {
        GetComponentInParent<SpielManager>().PunkteChanged(transform.GetSiblingIndex(), int.Parse(punkteInput.text));
    }
}
