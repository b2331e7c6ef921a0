using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ChapterResourcesLoader))]
public class ChapterResourcesShowcase : MonoBehaviour
{
    public RectTransform myCharShowCaseTransform;
    public RectTransform NPCCharShowCaseTransform;
    public RectTransform BGShowCaseTransform;

    public List<CharacterHandler> Characters = new List<CharacterHandler>();
    private float updateTime = 0f;
    private int showcaseingEmo = 0;

    public void ShowAll(ChapterResourcesLoader loader)
    {
        Dictionary<ChapterResourceType, List<ChapterResource>> resources = loader.Resources;

        showCharacter(resources[ChapterResourceType.Character]);
        showBackGround(resources[ChapterResourceType.BackgroundImage]);
    }

    private void showBackGround(List<ChapterResource> list)
    {
        foreach(ChapterResource bg in list)
        {
            Sprite texture = bg.Content as Sprite;
            
            Image img = new GameObject().AddComponent<Image>();
            img.transform.SetParent(BGShowCaseTransform);
            img.transform.localScale = Vector3.one;
            img.sprite = texture;
            img.gameObject.AddComponent<RectTransform>();
        }
    }

    private void showCharacter(List<ChapterResource> list)
    {
        Vector3 scale = new Vector3(0.6f, 0.6f, 0);
        foreach (ChapterResource c in list)
        {
            GameObject cObj = c.Content as GameObject;
            if(cObj == null)
            {
#if UNITY_EDITOR
                Debug.LogError("Character not found!");
#endif
                continue;
            }
            cObj.SetActive(true);
            CharacterHandler ch = cObj.GetComponent<CharacterHandler>();

            RectTransform rt = cObj.GetComponent<RectTransform>();
            if(rt == null)
            {
                rt = cObj.AddComponent<RectTransform>();
            }

            rt.SetParent(myCharShowCaseTransform, false);
            rt.localScale = scale;
            rt.rotation = Quaternion.identity;
            Characters.Add(ch);
        }
    }

    private void Update()
    {
        if(Time.timeSinceLevelLoad > updateTime)
        {
            updateTime = Time.timeSinceLevelLoad + 2f;
            foreach(CharacterHandler ch in Characters)
            {
                ch.ChangeEmotion(showcaseingEmo);
                ch.ChangeBackGroundImage(showcaseingEmo);
            }
            showcaseingEmo = (showcaseingEmo + 1) % 8;
        }
    }

    private void ResetShowCases()
    {
        // Delete all Previous Elements kept in each ShowCaseTransforms.
        foreach(Transform child in myCharShowCaseTransform)
        {
            Destroy(child.gameObject);
        }
        foreach(Transform child in NPCCharShowCaseTransform)
        {
            Destroy(child.gameObject);
        }
        foreach(Transform child in BGShowCaseTransform)
        {
            Destroy(child.gameObject);
        }
    }
}
