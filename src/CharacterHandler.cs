using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The switchable appearance parts of a character. A part is found by its variants: children
/// named "&lt;part&gt;_&lt;index&gt;", e.g. "emotion_0".."emotion_7" for the faces and "char_bg_0".. for
/// the backgrounds. One variant of a part is shown at a time.
/// </summary>
public class CharacterHandler : MonoBehaviour
{
    public const string EmotionPart = "emotion";
    public const string BackgroundPart = "char_bg";

    public class PartVariant
    {
        public int Index;
        public Transform PartTransform;
    }

    public class Part
    {
        public List<PartVariant> Variants = new List<PartVariant>();
        public PartVariant ActiveVariant;

        /// <summary>
        /// An index with no variant is ignored.
        /// </summary>
        public void SetActiveVariant(int index)
        {
            PartVariant variant = Variants.Find(x => x.Index == index);
            if (variant == null)
            {
                return;
            }
            foreach (PartVariant v in Variants)
            {
                v.PartTransform.gameObject.SetActive(v == variant);
            }
            ActiveVariant = variant;
        }

        public void RemoveAllPartVariant()
        {
            Variants.Clear();
            ActiveVariant = null;
        }
    }

    public Dictionary<string, Part> AppearanceParts = new Dictionary<string, Part>();

    private void Awake()
    {
        loopThroughAllChild(transform);
    }

    /// <summary>
    /// Registers the variants found under root; the first active one of a part is its active
    /// variant.
    /// </summary>
    public void loopThroughAllChild(Transform root)
    {
        foreach (Transform child in root)
        {
            int separator = child.name.LastIndexOf('_');
            int index;
            if (separator > 0 && int.TryParse(child.name.Substring(separator + 1), out index))
            {
                string partName = child.name.Substring(0, separator);
                Part part;
                if (!AppearanceParts.TryGetValue(partName, out part))
                {
                    part = new Part();
                    AppearanceParts.Add(partName, part);
                }
                PartVariant variant = new PartVariant();
                variant.Index = index;
                variant.PartTransform = child;
                part.Variants.Add(variant);
                if (part.ActiveVariant == null || (!part.ActiveVariant.PartTransform.gameObject.activeSelf && child.gameObject.activeSelf))
                {
                    part.ActiveVariant = variant;
                }
            }
            loopThroughAllChild(child);
        }
    }

    public void ChangeEmotion(int emotionId)
    {
        changePart(EmotionPart, emotionId);
    }

    public void ChangeEmotion(GameData.CharacterEmotions emotion)
    {
        ChangeEmotion((int)emotion);
    }

    public void ChangeBackGroundImage(int bgId)
    {
        changePart(BackgroundPart, bgId);
    }

    private void changePart(string partName, int index)
    {
        Part part;
        if (AppearanceParts.TryGetValue(partName, out part))
        {
            part.SetActiveVariant(index);
        }
    }
}
