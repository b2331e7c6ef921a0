// The example host's gameplay prefabs: the book bundles' characters, face parts and image-choice
// objects, and the chapter's message boxes, text choice buttons and hotspot, each with just the
// components and children the gameplay scripts use. Prefabs.Create hands every name it does not
// know to Create below.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    static class GamePlayPrefabs
    {
        public static GameObject Create(string name)
        {
            switch (name)
            {
                case "Prefabs/Dialog/IMMessageBox":
                    return Prefabs.MessageBox<IMMessageBox>("IMMessageBox");
                case "Prefabs/Dialog/TextChoiceButton":
                    return TextChoiceButton("TextChoiceButton", false, false);
                case "Prefabs/Dialog/TextChoiceButton_Gem":
                    return TextChoiceButton("TextChoiceButton_Gem", true, false);
                case "Prefabs/Dialog/TextChoiceButton_Percentage":
                    return TextChoiceButton("TextChoiceButton_Percentage", false, true);
                case "Prefabs/Dialog/TextChoiceButton_Gem_Percentage":
                    return TextChoiceButton("TextChoiceButton_Gem_Percentage", true, true);
                case "Prefabs/Dialog/InteractiveHotspot":
                    return Hotspot();
            }
            if (name.StartsWith("myChar_")) return Character(name, true);
            if (name.StartsWith("char_")) return Character(name, false);
            if (name.StartsWith("image_choice_")) return ImageChoiceObject(name);
            if (name.StartsWith("charFace_")) return FacePart(name);
            return null;
        }

        /// <summary>
        /// A story character: a CharacterHandler over its background and face variants. The
        /// player's own character (myChar_N) also has the dress parts CharacterDressUp finds by path.
        /// </summary>
        static GameObject Character(string name, bool dressable)
        {
            GameObject go = Ui.Node(name);
            Transform group = Ui.Node("characterGroup", go);
            Variants(Ui.Node("char_background", group.gameObject), CharacterHandler.BackgroundPart, 4);
            if (dressable)
            {
                Ui.Image(Ui.Node("hairBackLayer", group.gameObject), "hair");
                Ui.Image(Ui.Node("bodyMask", group.gameObject), "body");
                Ui.Image(Ui.Node("outfitMask", group.gameObject), "body");
            }
            else
            {
                Ui.Image(group, "body");
            }
            Variants(Ui.Node("emotion", group.gameObject), CharacterHandler.EmotionPart, 8);
            if (dressable)
            {
                Ui.Image(Ui.Node("hairFrontLayout", group.gameObject), "hair");
                Ui.Image(Ui.Node("headdress", group.gameObject), "headdressObj");
                Ui.Image(Ui.Node("necklace", group.gameObject), "necklaceObj");
                go.AddComponent<CharacterDressUp>();
            }
            go.AddComponent<CharacterHandler>();
            return go;
        }

        /// <summary>The variants "&lt;part&gt;_0".."&lt;part&gt;_{count-1}" under parent; the first is shown.</summary>
        static void Variants(Transform parent, string part, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Ui.Image(parent, part + "_" + i, null, i == 0);
            }
        }

        /// <summary>A face part (the values of CHOOSE_CHAR_FACE): eight faces that replace the character's own.</summary>
        static GameObject FacePart(string name)
        {
            GameObject go = Ui.Node(name);
            Variants(go.transform, CharacterHandler.EmotionPart, 8);
            return go;
        }

        /// <summary>An image-choice object: its backgrounds (char_bg_3 marks a paid choice). The dialog adds the Button.</summary>
        static GameObject ImageChoiceObject(string name)
        {
            GameObject go = Ui.Node(name);
            Variants(Ui.Node("char_background", go), CharacterHandler.BackgroundPart, 4);
            Ui.Image(go.transform, "item");
            go.AddComponent<CharacterHandler>();
            return go;
        }

        /// <summary>A text choice: its text, the countdown fill of a timed choice, and the vote share and gem price where the kind has them.</summary>
        static GameObject TextChoiceButton(string name, bool gem, bool percentage)
        {
            GameObject go = Ui.Node(name);
            go.AddComponent<Image>();
            TextChoiceButton choice = go.AddComponent<TextChoiceButton>();
            go.AddComponent<Button>().onClick.AddListener(choice.OnClick);
            choice.contentText = Ui.Label(go.transform, "contentText");
            choice.TimerDisplayImage = Ui.Image(go.transform, "timerFill");
            if (percentage)
            {
                Ui.Set(choice, "percentageText", Ui.Label(go.transform, "percentageText"));
            }
            if (gem)
            {
                Ui.Set(choice, "gemLabel", Ui.Label(Ui.Node("gemPrice", go), "gemLabel"));
            }
            return go;
        }

        /// <summary>A CG hotspot: the collider InteractiveDialog's raycast hits, one world unit and a half wide.</summary>
        static GameObject Hotspot()
        {
            GameObject go = new GameObject("InteractiveHotspot");
            go.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            go.AddComponent<InteractiveChoiceButton>();
            return go;
        }
    }
}
