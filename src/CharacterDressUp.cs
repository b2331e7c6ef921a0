/*
 * Dresses a character built from layered UI Images and swaps custom parts such as the emotion
 * face. Saved choices are read per book and chapter through GamePlayerPrefs, turned into resource
 * names, and resolved through ChapterResourcesLoader to sprites or prefabs, which must already be
 * loaded. A sprite change cross-fades by fading a copy of the old image over the new one. A custom
 * part replaces the default part inside the CharacterHandler on the same object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CharacterDressUp : MonoBehaviour {

    /// <summary>
    /// NormalOutfit and EventOverrideOutfit only select a saved key in GetPlayerChosenID;
    /// getDressPartImage maps neither to an Image, so dressing them changes nothing.
    /// </summary>
    public enum DressUpPartType {
        Body,
        SelectedOutfit,   // have more than 1 parameter to check for the correct outfit to use 
                          // (direct priority GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY > GameData.CHOOSE_CHAR_OUTFIT_KEY)
        Hair,
        HairBack,
        HeadDress,
        Necklace,
        NormalOutfit,
        EventOverrideOutfit
    }
    public Image Body;
    public Image Outfit;
    public Image Hair;
    public Image HairBack;
    public Image HeadDress;
    public Image Necklace;

    public enum CustomCharacterPartType {
        emotion
    }
    /// <summary>
    /// Last prefab loaded for each custom part, compared by reference so loading the same prefab
    /// again is skipped.
    /// </summary>
    Dictionary<CustomCharacterPartType, GameObject> loadedCharacterPart = new Dictionary<CustomCharacterPartType, GameObject>();

    /// <summary>
    /// Fills any Image left unassigned from fixed child paths, so the prefab must contain each path
    /// whose field is empty.
    /// </summary>
    private void Awake() {
        if (!Body) {
            Body = transform.Find("characterGroup/bodyMask/body").GetComponent<Image>();
        }
        if (!Outfit) {
            Outfit = transform.Find("characterGroup/outfitMask/body").GetComponent<Image>();

        }
        if (!Hair) {
            Hair = transform.Find("characterGroup/hairFrontLayout/hair").GetComponent<Image>();

        }
        if (!HairBack) {
            HairBack = transform.Find("characterGroup/hairBackLayer/hair").GetComponent<Image>();

        }
        if (!HeadDress) {
            HeadDress = transform.Find("characterGroup/headdress/headdressObj").GetComponent<Image>();

        }
        if (!Necklace) {
            Necklace = transform.Find("characterGroup/necklace/necklaceObj").GetComponent<Image>();
        }
    }

    public void LoadPlayerChosenDress(DressUpPartType part, int bookID, int chapterID) {
        // Body yields an empty ID, so this does nothing for the body.
        LoadDress(part, GetPlayerChosenID(part, bookID, chapterID));
    }

    public void LoadPlayerChosenCharacterPart(CustomCharacterPartType part, int bookID, int chapterID) {
        LoadCharacterPart(part, GetPlayerChosenID(part, bookID, chapterID));
    }

    public static string GetPlayerChosenID(DressUpPartType part, int bookID, int chapterID) {
        string partID = string.Empty;
        switch (part) {
        case DressUpPartType.Body:
            break;
        // The event outfit wins when saved; otherwise the regular one is used, so an empty event
        // entry and outfit o2 give o2.
        case DressUpPartType.SelectedOutfit:
            partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY, bookID, chapterID);
            if (string.IsNullOrEmpty(partID)) {
                partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_OUTFIT_KEY, bookID, chapterID);
            }
            break;
        case DressUpPartType.Hair:
            partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_HAIR_KEY, bookID, chapterID);
            break;
        case DressUpPartType.HairBack:
            // Back hair reuses the hair choice with a suffix, so h3 becomes h3_back; an empty
            // choice stays empty and nothing loads.
            partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_HAIR_KEY, bookID, chapterID);
            if (!string.IsNullOrEmpty(partID)) {
                partID += "_back";
            }
            break;
        case DressUpPartType.HeadDress:
            partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_HEADDRESS_KEY, bookID, chapterID);
            break;
        case DressUpPartType.Necklace:
            partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_NECKLACE_KEY, bookID, chapterID);
            break;
        case DressUpPartType.NormalOutfit:
            partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_OUTFIT_KEY, bookID, chapterID);
            break;
        case DressUpPartType.EventOverrideOutfit:
            partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY, bookID, chapterID);
            break;
        }
        return partID;
    }

    public static string GetPlayerChosenID(CustomCharacterPartType part, int bookID, int chapterID) {
        string partID = string.Empty;
        switch (part) {
        case CustomCharacterPartType.emotion:
            partID = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_FACE_KEY, bookID, chapterID);
            break;
        }
        return partID;
    }

    /// <summary>
    /// An empty name leaves the part as it is; a name with no loaded Dress sprite logs an error and
    /// also leaves it.
    /// </summary>
    public void LoadDress(DressUpPartType part, string dressName) {
        if (string.IsNullOrEmpty(dressName)) {
            return;
        }

        Sprite dress = ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.Dress, dressName) as Sprite;
        if (dress == null) {
            Debug.LogError("Dress not found! DressName : " + dressName);
            return;
        }
        LoadDress(part, dress);
    }

    public void LoadDress(DressUpPartType part, Sprite dressSprite) {
        // A null sprite undresses the part rather than leaving the old sprite on show.
        if (dressSprite == null) {
            UnDress(part);
            return;
        }

        Image dressPartImage = getDressPartImage(part);

        if (dressPartImage == null) {
            //disable undress mechanic because of event mechanic
            return;
        }

        // The same sprite again returns early, so no fade copy is made.
        if (dressPartImage.sprite == dressSprite) {
            return;
        }
            

        if (!dressPartImage.enabled) {
            dressPartImage.enabled = true;
        }

        if (!dressPartImage.IsActive()) {
            dressPartImage.gameObject.SetActive(true);
        }
            

        //Display fade when sprite will be replace
        if (dressPartImage.sprite != null) {
            // The copy keeps the old sprite and is placed last among its siblings, so it draws on
            // top and fades out over 0.2 s to reveal the new sprite set underneath.
            Image OldDressPartImage = Instantiate<Image>(dressPartImage, dressPartImage.transform.position, dressPartImage.transform.rotation, dressPartImage.transform.parent);
            OldDressPartImage.transform.localPosition = dressPartImage.transform.localPosition;
            OldDressPartImage.DOFade(0, 0.2f).OnComplete(() => {
                Destroy(OldDressPartImage.gameObject);                
            });
        }
        dressPartImage.sprite = dressSprite;
    }

    /// <summary>
    /// Deactivates the part and clears its sprite, so the next LoadDress shows its sprite at once
    /// with no fade.
    /// </summary>
    public void UnDress(DressUpPartType part) {
        Image dressPartImage = getDressPartImage(part);

        if (dressPartImage == null) {
            return;
        }
        if (dressPartImage.IsActive()) {
            dressPartImage.gameObject.SetActive(false);
        }
        dressPartImage.sprite = null;
    }

    /// <summary>
    /// Null for NormalOutfit and EventOverrideOutfit; callers treat null as nothing to change.
    /// </summary>
    private Image getDressPartImage(DressUpPartType part) {
        switch (part) {
            case DressUpPartType.Body:
                return Body;
            case DressUpPartType.SelectedOutfit:
                return Outfit;
            case DressUpPartType.Hair:
                return Hair;
            case DressUpPartType.HairBack:
                return HairBack;
            case DressUpPartType.HeadDress:
                return HeadDress;
            case DressUpPartType.Necklace:
                return Necklace;
        }

        return null;
    }


    /// <summary>
    /// An empty name does nothing; a name with no loaded CharacterPart prefab logs an error and
    /// does nothing.
    /// </summary>
    public void LoadCharacterPart(CustomCharacterPartType part, string partName) {
        if (string.IsNullOrEmpty(partName)) {
            return;
        }

        GameObject partObject = ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.CharacterPart, partName) as GameObject;
        if (partObject == null) {
            Debug.LogError("part not found! partName : " + partName);
            return;
        }
        LoadCharacterPart(part, partObject);
    }
    public void LoadCharacterPart(CustomCharacterPartType part, GameObject partObject) {
        if (partObject == null) {
            return;
        }

        // Without a CharacterHandler on this object the part is not applied and not recorded.
        CharacterHandler characterHandler = GetComponent<CharacterHandler>();
        if (characterHandler == null) {
            return;
        }

        // A different prefab is recorded here before it is instanced, so later calls compare
        // against it.
        if (loadedCharacterPart.ContainsKey(part)) {
            if (loadedCharacterPart[part] == partObject) {
                return;
            }
        }

        loadedCharacterPart[part] = partObject;


        string partName = part.ToString();
        // The enum name, for example emotion, is the key into the handler's AppearanceParts.
        CharacterHandler.Part defaultPart = characterHandler.AppearanceParts[partName];

        //Instantiate part because part object will be destroy when variant changed.
        GameObject instance = Instantiate<GameObject>(partObject, partObject.transform.position, partObject.transform.rotation);
        RectTransform instanceRectTransform = instance.GetComponent<RectTransform>();

        if (instanceRectTransform == null) {
            instanceRectTransform = instance.AddComponent<RectTransform>();
        }
        // Passing false keeps the local values, so the instance is placed relative to the handler
        // rather than at the prefab's world position.
        instance.transform.SetParent(characterHandler.transform, false);

        //It must be alway at the same position at the same parent as default part
        if (defaultPart != null) {
            // The slot replaced is the parent of the active variant's transform; the instance
            // takes that slot's parent and sibling index so it draws in the same layer order, then
            // the handler drops its variants and the slot is destroyed.
            Transform defaultPartActiveVariant = defaultPart.ActiveVariant.PartTransform.parent;
            instanceRectTransform.SetParent(defaultPartActiveVariant.parent, false);
            instanceRectTransform.SetSiblingIndex(defaultPartActiveVariant.GetSiblingIndex());

            //remove default part
            defaultPart.RemoveAllPartVariant();
            Destroy(defaultPartActiveVariant.gameObject);
        }
        characterHandler.loopThroughAllChild(instanceRectTransform);

    }
}
