// The example host's scene parts that more than one scene holds: camera, dialog canvas with the
// warning dialog, loading overlay, currency bar, settings, shop, shortage offer and pause backdrop.
using System.Collections.Generic;
using CompleteProject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Each builder creates its objects under the given parent, or as a scene root when it takes
    /// none. It fills the handler components' fields and hooks up button listeners, then returns
    /// the handler so the caller can wire it further. GamePlayScene, for example, hands the
    /// currency bar's gemText to the complete dialog.
    /// </summary>
    static class CommonUi
    {
        /// <summary>
        /// A plain orthographic camera, made fresh on each call.
        /// </summary>
        public static Camera MainCamera()
        {
            GameObject go = new GameObject("Main Camera");
            // The "MainCamera" tag is what lets Camera.main find this camera. GameHost's hotspot
            // taps and CanTap read Camera.main, so without the tag no hotspot can be tapped.
            go.tag = "MainCamera";
            Camera camera = go.AddComponent<Camera>();
            camera.orthographicSize = 5.12f;
            // At z -10 and looking along +z, the camera sees objects at z 0 in front of it.
            go.transform.position = new Vector3(0, 0, -10);
            return camera;
        }

        /// <summary>"DialogCanvas" with the backdrops and the scene's warning dialog.</summary>
        public static Transform DialogCanvas()
        {
            Transform canvas = Ui.Node("DialogCanvas").transform;
            canvas.gameObject.AddComponent<Canvas>();
            // Both backdrops are created before the dialog, so as earlier siblings they draw
            // behind it.
            GameObject dialogBG = Backdrop(canvas, "dialogBG");
            GameObject systemDialogBG = Backdrop(canvas, "systemDialogBG");
            WarningDialogHandler warning = WarningDialog(canvas, "WarningDialog", "warningMessageBox");
            // The handler receives both backdrops directly, because they are siblings of the
            // dialog and not its children.
            warning.dialogBGObj = dialogBG;
            warning.systemDialogBGObj = systemDialogBG;
            // The OK button is a direct child of the dialog, not of the message box.
            // closeAnimation is the listener passed to Ui.Button, and OnPositiveButtonPress is
            // added afterwards, so one press runs both.
            Button ok = Ui.Button(warning.transform, "warningDialogOKButton", warning.closeAnimation, "OK");
            ok.onClick.AddListener(warning.OnPositiveButtonPress);
            return canvas;
        }

        /// <summary>
        /// Display.Reachable fails on any object with an ancestor whose group has blocksRaycasts
        /// false. So nothing built under a backdrop can be tapped, while the backdrop never stops
        /// taps on its siblings, since Reachable only walks upward.
        /// </summary>
        public static GameObject Backdrop(Transform parent, string name)
        {
            GameObject backdrop = Ui.Image(parent, name, null).gameObject;
            Ui.Group(backdrop, 0).blocksRaycasts = false;
            return backdrop;
        }

        /// <summary>A dialog driven by WarningDialogHandler and its Animator, with title and message.</summary>
        public static WarningDialogHandler WarningDialog(Transform parent, string name, string messageBoxName, bool active = true)
        {
            GameObject go = Ui.Node(name, parent, active);
            // Display.IsHidden treats an object that has both an Animator and a
            // WarningDialogHandler as hidden unless the animator's state is "ShowDialog". So this
            // dialog stays out of the screen text until that state plays.
            go.AddComponent<Animator>();
            WarningDialogHandler handler = go.AddComponent<WarningDialogHandler>();
            // The title and description labels sit one level down, under the box named by
            // messageBoxName.
            Transform box = Ui.Node(messageBoxName, go);
            Ui.Label(box, "titleMessage");
            Ui.Label(box, "descriptionMessage");
            return handler;
        }

        /// <summary>"LoadingCanvas/loadingObj": the loading screen and the connecting spinner, hidden until used.</summary>
        public static void LoadingOverlay()
        {
            GameObject canvas = Ui.Node("LoadingCanvas");
            canvas.AddComponent<Canvas>();
            // LoadingSceneHandler sits on loadingObj, the parent of every part below; the parts
            // built with false start inactive.
            Transform loading = Ui.Node("loadingObj", canvas);
            loading.gameObject.AddComponent<LoadingSceneHandler>();
            Ui.Image(loading, "loadingImageBG", null, false);
            GIFHandler spinner = Ui.Image(loading, "loadingImage", null, false).gameObject.AddComponent<GIFHandler>();
            // GIFHandler takes its frames from this list of two sprites.
            spinner.loadingImageList = new List<Sprite> { Ui.Art("spinner_0"), Ui.Art("spinner_1") };
            Ui.Label(loading, "loadingStatusText", "", false);
            Ui.Image(loading, "progressbarBG", null, false);
            // The progress bar lives inside loadingBarMask, which starts inactive, so the bar is
            // not shown until the mask is switched on.
            Transform mask = Ui.Node("loadingBarMask", loading, false).transform;
            Ui.Image(mask, "progressbar", null);
            Ui.Label(loading, "progressText", "", false);
        }

        /// <summary>"GamePlayCurrencyBar": home/back, keys with the free-key timer, gems, shop and settings.</summary>
        public static CurrencyBarHandler CurrencyBar(Transform parent, bool inChapter)
        {
            GameObject bar = Ui.Node("GamePlayCurrencyBar", parent);
            CurrencyBarHandler handler = bar.AddComponent<CurrencyBarHandler>();
            handler.sprite_HomeBtn = Ui.Art("btn_home");
            handler.sprite_BackBtn = Ui.Art("btn_back");
            handler.sprite_HomeBarBG = null;
            handler.sprite_BackBarBG = null;
            // Only the chapter reader's bar gets the home and bar backgrounds and the chapter
            // title. Other scenes leave those handler fields unset.
            if (inChapter)
            {
                Ui.Set(handler, "homeBGImage", Ui.Image(bar.transform, "homeBG", null));
                Ui.Set(handler, "barBGImage", Ui.Image(bar.transform, "barBG", null));
                Ui.Set(handler, "chapterText", Ui.Label(bar.transform, "chapterText"));
            }
            // The home button starts on the home sprite. The handler receives this Image as
            // homeBtnImage along with both the home and back sprites.
            Button home = Ui.Button(bar.transform, "homeBtn", handler.homeBtn);
            home.GetComponent<Image>().sprite = handler.sprite_HomeBtn;
            Ui.Set(handler, "homeBtnImage", home.GetComponent<Image>());
            Ui.Set(handler, "keyText", Ui.Label(bar.transform, "keyText"));
            // The free-key timer label starts inactive.
            Ui.Set(handler, "keyTimerText", Ui.Label(bar.transform, "keyTimerText", "", false));
            Ui.Set(handler, "gemText", Ui.Label(bar.transform, "gemText"));
            Ui.Button(bar.transform, "shopBtn", handler.iapBtn, "Shop");
            Ui.Button(bar.transform, "settingBtn", handler.SettingBtnOnPress, "Settings");
            return handler;
        }

        /// <summary>
        /// Builds the settings sheet: the localized titles, the user ID label, and buttons wired to
        /// SettingDialog methods. It also supplies the BGM, SFX and Facebook sprite pairs, which
        /// Ui.Set hands over by field name, so those names must match the dialog's fields.
        /// </summary>
        public static SettingDialog SettingDialog(Transform parent)
        {
            GameObject go = Ui.Node("SettingDialog", parent);
            SettingDialog dialog = go.AddComponent<SettingDialog>();
            // Display.IsHidden drops an object, and with it every child, when its canvas group
            // alpha is at most 0.01. The group added here therefore decides whether the sheet
            // shows up in the screen text.
            Ui.Group(go, 0);
            Ui.Localized(go.transform, "title", "common_setting_title");
            Ui.Localized(go.transform, "userIDTitle", "common_setting_id");
            dialog.IDText = Ui.Label(go.transform, "userIDText");
            // The dialog's fields hold each button's Image, not the Button; the localized caption
            // goes in a child named Text.
            dialog.BGMBtn = Ui.Button(go.transform, "BGMButton", dialog.ToggleBGM).GetComponent<Image>();
            Ui.Localized(dialog.BGMBtn.transform, "Text", "common_setting_bgm");
            dialog.SFXBtn = Ui.Button(go.transform, "SFXButton", dialog.ToggleSFX).GetComponent<Image>();
            Ui.Localized(dialog.SFXBtn.transform, "Text", "common_setting_sound");
            dialog.FacebookBtn = Ui.Button(go.transform, "FacebookButton", dialog.LoginoutFacebook).GetComponent<Image>();
            dialog.FacebookBtnText = Ui.Label(dialog.FacebookBtn.transform, "Text");
            dialog.logoutIconObj = Ui.Image(dialog.FacebookBtn.transform, "logoutIcon", null, false).gameObject;
            Ui.Button(go.transform, "HelpButton", dialog.ShowHelp);
            // The Help and Close buttons are not kept in variables, so each is found again by name
            // to place its caption under it.
            Ui.Localized(go.transform.Find("HelpButton"), "Text", "common_setting_helpBtn");
            Ui.Button(go.transform, "CloseButton", dialog.CloseDialog);
            Ui.Localized(go.transform.Find("CloseButton"), "Text", "common_closeBtn");
            Ui.Set(dialog, "sprite_BGMOn", Ui.Art("btn_bgm_on"));
            Ui.Set(dialog, "sprite_BGMOff", Ui.Art("btn_bgm_off"));
            Ui.Set(dialog, "sprite_SFXOn", Ui.Art("btn_sfx_on"));
            Ui.Set(dialog, "sprite_SFXOff", Ui.Art("btn_sfx_off"));
            Ui.Set(dialog, "sprite_FacebookLogin", Ui.Art("btn_facebook_login"));
            Ui.Set(dialog, "sprite_FacebookLogout", Ui.Art("btn_facebook_logout"));
            return dialog;
        }

        /// <summary>
        /// "IAPDialog": the shop sheet with its offer buttons and the purchase flow (Purchaser). The
        /// offers sit beside iapScrollView, which the dialog switches off, because the purchase flow
        /// looks them up by name when the store is ready.
        /// </summary>
        public static IAPDialogHandler Shop(Transform parent, GameObject bookShelfView)
        {
            GameObject go = Ui.Node("IAPDialog", parent);
            IAPDialogHandler shop = go.AddComponent<IAPDialogHandler>();
            // bookShelfView may be null; GamePlayScene passes null.
            shop.BookShelfView = bookShelfView;
            GameObject scrollView = Ui.Node("iapScrollView", go.transform);
            Ui.Set(shop, "iapScrollView", scrollView);
            Ui.Label(scrollView.transform, "title", "Shop");
            Ui.Button(scrollView.transform, "CloseButton", shop.HideIAPDialog, "Close");
            // Purchaser sits on "offers", the parent of the eight offer buttons, and each button
            // calls one of its buy methods.
            Transform offers = Ui.Node("offers", go);
            Purchaser purchaser = offers.gameObject.AddComponent<Purchaser>();
            // Going by the labels, the key packs use the bookmarkBtnPrefab_ names and the gem
            // packs use keyBtnPrefab_. The purchase flow finds the buttons by these names, not by
            // the labels.
            Offer(offers, "bookmarkBtnPrefab_1", "5 keys", purchaser.Buy5KeysBtn);
            Offer(offers, "bookmarkBtnPrefab_2", "30 keys", purchaser.Buy30KeysBtn);
            Offer(offers, "bookmarkBtnPrefab_3", "150 keys", purchaser.Buy150KeysBtn);
            Offer(offers, "keyBtnPrefab_1", "20 gems", purchaser.Buy20DiamondsBtn);
            Offer(offers, "keyBtnPrefab_2", "60 gems", purchaser.Buy60DiamondsBtn);
            Offer(offers, "keyBtnPrefab_3", "250 gems", purchaser.Buy250DiamondsBtn);
            Offer(offers, "keyBtnPrefab_4", "550 gems", purchaser.Buy550DiamondsBtn);
            Offer(offers, "keyBtnPrefab_5", "1500 gems", purchaser.Buy1500DiamondsBtn);
            return shop;
        }

        /// <summary>
        /// An offer is a button labelled with the item. It has a priceBG image holding a label
        /// named "TextMeshPro Text", which is left empty here.
        /// </summary>
        static void Offer(Transform parent, string name, string item, UnityEngine.Events.UnityAction buy)
        {
            Button button = Ui.Button(parent, name, buy, item);
            Transform priceBG = Ui.Image(button.transform, "priceBG", null).transform;
            Ui.Label(priceBG, "TextMeshPro Text");
        }

        /// <summary>"OfferPopup": the shortage offer opened by NotEnoughKey / NotEnoughGem.</summary>
        public static IAPPromotionalDialog ShortageOffer(Transform parent)
        {
            GameObject go = Ui.Node("OfferPopup", parent);
            // Display.IsHidden treats this dialog as hidden while the animator's isShowDialog bool
            // is false, so without the Animator it would never count as hidden that way.
            go.AddComponent<Animator>();
            IAPPromotionalDialog dialog = go.AddComponent<IAPPromotionalDialog>();
            dialog.NoKeyTextObject = Ui.Localized(go.transform, "noKeyText", "main_noHeart_title").gameObject;
            dialog.NoGemTextObject = Ui.Localized(go.transform, "noGemText", "main_noGem_title").gameObject;
            // Both shortage titles start switched off.
            dialog.NoKeyTextObject.SetActive(false);
            dialog.NoGemTextObject.SetActive(false);
            // ComboOffer starts inactive. Its ComboExpireCheck gets the timer and offer text as
            // the available objects and the ended note as the unavailable one.
            dialog.ComboOfferObject = Ui.Node("ComboOffer", go.transform, false);
            ComboExpireCheck combo = dialog.ComboOfferObject.AddComponent<ComboExpireCheck>();
            combo.timerText = Ui.Label(dialog.ComboOfferObject.transform, "timerText");
            combo.ComboAvailableObjects.Add(combo.timerText.gameObject);
            combo.ComboAvailableObjects.Add(Ui.Label(dialog.ComboOfferObject.transform, "comboOffer", "Starter combo: 30 keys + 250 gems").gameObject);
            combo.ComboUnavailableObjects.Add(Ui.Label(dialog.ComboOfferObject.transform, "comboExpired", "Combo offer ended").gameObject);
            // The single key and gem offers also start inactive.
            dialog.KeyOfferObject = Ui.Label(go.transform, "KeyOffer", "30 keys", false).gameObject;
            dialog.GemOfferObject = Ui.Label(go.transform, "GemOffer", "250 gems", false).gameObject;
            Ui.Button(go.transform, "MoreOffersButton", dialog.MoreOfferBtn, "More offers");
            Ui.Button(go.transform, "CloseButton", dialog.ClosePopup, "Close");
            return dialog;
        }

        /// <summary>"PauseBG": the dim backdrop shown while a system dialog pauses the game; a tap means back.</summary>
        public static void PauseBackdrop(Transform parent)
        {
            // Because the backdrop carries a Button, GameHost can tap it like any other control
            // while it is reachable, and a tap calls PauseBG.onClick.
            GameObject go = Ui.Image(parent, "PauseBG", null).gameObject;
            PauseBG pause = go.AddComponent<PauseBG>();
            go.AddComponent<Button>().onClick.AddListener(pause.onClick);
        }
    }
}
