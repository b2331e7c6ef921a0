// The example host's prefab source: the prefabs the scripts instantiate, built with just the
// components and children the scripts use. The engine stand-in asks for them by asset name
// (Resources path or bundle asset name) and keeps one asset per name.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    static class Prefabs
    {
        /// <summary>
        /// Names not matched here fall through to GamePlayPrefabs.Create.
        /// </summary>
        public static GameObject Create(string name)
        {
            switch (name)
            {
                case "Prefabs/CommonPrefab/warningDialogObj":
                    return WarningDialogObject();
                case "Prefabs/CommonPrefab/functionDialogObj":
                    return FunctionDialogObject();
                case "Prefabs/BookShelf/BookShelfCategory":
                    return ShelfCategory();
                case "Prefabs/BookShelf/BookShelfBook":
                    return ShelfBook();
                case "Prefabs/Dialog/GenericMessageBox":
                    return MessageBox<GenericMessageBox>("GenericMessageBox");
                case "Prefabs/UI/RewardIcon":
                    // The icon is a lone image with no parent.
                    return Ui.Image(null, "RewardIcon", null).gameObject;
            }
            return GamePlayPrefabs.Create(name);
        }

        /// <summary>The asset of that name, for scene fields that point at a prefab.</summary>
        public static T Load<T>(string name) where T : Component => Resources.Load<GameObject>(name).GetComponent<T>();

        static GameObject WarningDialogObject()
        {
            WarningDialogHandler handler = CommonUi.WarningDialog(null, "warningDialogObj", "warningMessageBox");
            // The scene's warning dialog wires its OK to closeAnimation and OnPositiveButtonPress;
            // this prefab's OK calls destoryNewWarningDialog instead.
            Ui.Button(handler.transform, "warningDialogOKButton", handler.destoryNewWarningDialog, "OK");
            return handler.gameObject;
        }

        static GameObject FunctionDialogObject()
        {
            WarningDialogHandler handler = CommonUi.WarningDialog(null, "functionDialogObj", "warningMessageBox");
            // Both buttons call destoryDialog.
            Ui.Button(handler.transform, "functionDialogNegativeButton", handler.destoryDialog, "", true);
            Ui.Button(handler.transform, "functionDialogPositiveButton", handler.destoryDialog, "", true);
            return handler.gameObject;
        }

        static GameObject ShelfCategory()
        {
            GameObject go = Ui.Node("BookShelfCategory");
            BookShelfCategory category = go.AddComponent<BookShelfCategory>();
            Ui.Set(category, "uiText_CategoryName", Ui.Label(go.transform, "categoryName"));
            category.BooksGroupObject = Ui.Node("books", go);
            // The category holds the BookShelfBook asset itself; that asset is not placed under
            // the category.
            category.BookPrefab = Load<BookShelfBook>("Prefabs/BookShelf/BookShelfBook");
            return go;
        }

        static GameObject ShelfBook()
        {
            GameObject go = Ui.Node("BookShelfBook");
            BookShelfBook book = go.AddComponent<BookShelfBook>();
            go.AddComponent<Image>();
            go.AddComponent<Button>().onClick.AddListener(book.SelectBook);
            Ui.Set(book, "uiImage_BookThumbnail", go.GetComponent<Image>());
            Ui.Set(book, "uiText_BookName", Ui.Label(go.transform, "bookName"));
            return go;
        }

        /// <summary>
        /// A bubble (GenericMessageBox or IMMessageBox): a title, a typed-out content text and a
        /// backdrop that grows with it.
        /// </summary>
        public static GameObject MessageBox<T>(string name) where T : MessageBox
        {
            GameObject go = Ui.Node(name);
            Ui.Group(go, 1);
            T box = go.AddComponent<T>();
            // The background node is created before the texts, so it is the first child and draws
            // beneath them.
            GameObject background = Ui.Node("background", go.transform);
            Ui.Set(background.AddComponent<GenericMessageBoxBackground>(), "boxBody", Ui.Image(background.transform, "body").rectTransform);
            Ui.Set(box, "titleText", TextWriter(go.transform, "titleText", InstantText));
            Ui.Set(box, "contentText", TextWriter(go.transform, "contentText", TypedText));
            Ui.Set(box, "background", background.GetComponent<GenericMessageBoxBackground>());
            return go;
        }

        /// <summary>A label that shows text through the text processors (typing, delays, deleted words).</summary>
        public static MessageBoxText TextWriter(Transform parent, string name, TextProcessor defaultProcessor)
        {
            TMPro.TMP_Text label = Ui.Label(parent, name);
            MessageBoxText text = label.gameObject.AddComponent<MessageBoxText>();
            Ui.Set(text, "messageText", label);
            Ui.Set(text, "defaultProcessor", defaultProcessor);
            Ui.Set(text, "textProcessors", TextEffects);
            return text;
        }

        /// <summary>
        /// Static field initialisers run top to bottom, so InstantText and TypedText are set before
        /// TextEffects reads them. With the list moved above them it would hold nulls.
        /// </summary>
        public static readonly DummyProcessor InstantText = new DummyProcessor { RespondingTag = "instant" };
        public static readonly RolloutCharacterProcessor TypedText = new RolloutCharacterProcessor { RespondingTag = "type", defaultSpeed = 60 };
        /// <summary>
        /// Every TextWriter is given this one list, and InstantText and TypedText serve both as
        /// defaults and as list entries.
        /// </summary>
        static readonly List<TextProcessor> TextEffects = new List<TextProcessor>
        {
            InstantText,
            TypedText,
            new DelayProcessor { RespondingTag = "delay", defaultTime = 1 },
            new DeletedTextProcessor { RespondingTag = "deleted", defaultShowSheed = 60, defaultDeleteSpeed = 30 },
        };
    }
}
