/*
 * Test hook that applies the sprite of DressImage to the chosen DressUpPart through Dressup.
 */
using UnityEngine;
using UnityEngine.UI;

public class DressUpTestScript : MonoBehaviour
{
    public CharacterDressUp Dressup;
    public CharacterDressUp.DressUpPartType DressUpPart;
    public Image DressImage;

    public void Dress()
    {
        Dressup.LoadDress(DressUpPart, DressImage.sprite);
    }
}
