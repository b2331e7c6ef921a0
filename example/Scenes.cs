// The example host's scenes: each builder creates the objects the scene's scripts look up, sets
// their serialised fields and wires each button to the handler the game has for it.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    static class Scenes
    {
        /// <summary>The book list asset that SplashScene fills from the server and MainScene shows.</summary>
        public static BookShelfData BookShelf;

        /// <summary>
        /// Must run before any scene is built: SplashScene and MainScene hand BookShelf to their
        /// scripts, and it stays null until this runs.
        /// </summary>
        public static void Register()
        {
            // One instance for the whole run, so the list SplashScene fills is the same object
            // that MainScene's banner and shelf are given.
            BookShelf = new BookShelfData();
            EngineHost.RegisterScene("SplashScene", SplashScene);
            EngineHost.RegisterScene("MainScene", MainScene);
            EngineHost.RegisterScene("GamePlayScene", GamePlayScene.Build);
        }

        static void SplashScene()
        {
            CommonUi.MainCamera();
            new GameObject("AdsManager").AddComponent<FacebookRewardVideo>();
            // AddComponent runs Awake at once on an active object, which is before the fields
            // below are set; the fields are in place by the time Start runs.
            SplashSceneController splash = new GameObject("SplashController").AddComponent<SplashSceneController>();
            splash.bookShelfData = BookShelf;

            GameObject canvas = Ui.Node("Canvas");
            Ui.Image(canvas.transform, "background", null);
            Ui.Label(canvas.transform, "VersionInfoText").gameObject.AddComponent<VersionInfoText>();
            GameObject language = Ui.Node("LanguageSelect", canvas.transform);
            Ui.Group(language, 0);
            splash.languageSelect = language.AddComponent<LanguageSelect>();
            Ui.Label(language.transform, "title", "Choose your language");
            // The lambda reads splash.languageSelect when the button is clicked, not now; it is
            // set two lines above.
            Ui.Button(language.transform, "EnglishButton", () => splash.languageSelect.Confirm("en"), "English");

            Transform dialogs = CommonUi.DialogCanvas();
            // Relies on DialogCanvas having made a child named "dialogBG". Transform.Find gives
            // null otherwise, and .gameObject then throws.
            GameObject dialogBG = dialogs.Find("dialogBG").gameObject;
            WarningDialogHandler eula = CommonUi.WarningDialog(dialogs, "eulaDialog", "eulaMessageBox", false);
            eula.dialogBGObj = dialogBG;
            Ui.Button(eula.transform, "eulaDialogAcceptButton", splash.eulaOKBtn, "", true);
            Ui.Button(eula.transform, "eulaDialogReadButton", eula.readEULA, "", true);
            splash.eulaDialog = eula.gameObject;

            GameObject loginBG = CommonUi.Backdrop(dialogs, "loginDialogBG");
            WarningDialogHandler login = CommonUi.WarningDialog(dialogs, "loginDialog", "loginMessageBox");
            login.dialogBGObj = loginBG;
            Ui.Button(login.transform, "loginDialogLoginButton", splash.fbLoginBtn, "", true);
            Ui.Button(login.transform, "loginDialogLaterButton", splash.fbLaterBtn, "", true);
            splash.loginDialog = login.gameObject;

            CommonUi.LoadingOverlay();
        }

        static void MainScene()
        {
            CommonUi.MainCamera();
            new GameObject("DailyReward").AddComponent<DailyReward>();
            new GameObject("HeartRecoveryCheck").AddComponent<HeartRecoveryCheck>();

            GameObject canvas = Ui.Node("Canvas");
            GameObject shelfObject = Ui.Node("BookShelf", canvas.transform);
            BookShelf shelf = shelfObject.AddComponent<BookShelf>();
            BookShelfBanner banner = Ui.Node("Banner", shelfObject.transform).AddComponent<BookShelfBanner>();
            banner.BannerSlideDuration = 5;
            // The button is the banner's own image, so a click on the banner being shown calls
            // InvokeBannerAction.
            banner.CurrentBannerImage = Ui.Button(banner.transform, "bannerImage", banner.InvokeBannerAction).GetComponent<Image>();
            Ui.Set(banner, "bookShelfData", BookShelf);
            BookShelfContent content = Ui.Node("Content", shelfObject.transform).AddComponent<BookShelfContent>();
            content.CategoryPrefab = Prefabs.Load<BookShelfCategory>("Prefabs/BookShelf/BookShelfCategory");
            Ui.Set(shelf, "banner", banner);
            Ui.Set(shelf, "content", content);
            Ui.Set(shelf, "bookShelfData", BookShelf);

            Leo(canvas.transform);
            CurrencyBarHandler bar = CommonUi.CurrencyBar(canvas.transform, false);
            // Both reward popups below take this as their tween target, so the currency bar must
            // be built before them. If the bar has no "keyText" child, this is null and nothing
            // fails here.
            Transform keyText = bar.transform.Find("keyText");

            Giftbox giftbox = Ui.Node("GiftBox", canvas.transform).AddComponent<Giftbox>();
            Ui.Set(giftbox, "giftboxButton", Ui.Button(giftbox.transform, "giftboxButton", giftbox.btnOnPress, "Gift box"));

            DailyRewardButton gift = Ui.Node("DailyRewardButton", canvas.transform).AddComponent<DailyRewardButton>();
            Button giftButton = Ui.Button(gift.transform, "giftButton", gift.GiftBoxClick);
            Ui.Set(gift, "getRewardButton", giftButton);
            Ui.Set(gift, "animator", giftButton.gameObject.AddComponent<Animator>());
            Ui.Set(gift, "timerText", Ui.Label(gift.transform, "timerText"));
            gift.ObtainableClick.AddListener(gift.OpenAdsComfirmPopup);

            CommonUi.PauseBackdrop(canvas.transform);
            BookDialog(canvas.transform);
            ResetDialog(canvas.transform);
            CommonUi.SettingDialog(canvas.transform);
            CommonUi.Shop(canvas.transform, shelfObject);
            CommonUi.ShortageOffer(canvas.transform);

            GameObject confirmAds = Ui.Node("ConfirmAdsDialog", canvas.transform);
            Ui.Group(confirmAds, 0);
            ConfirmAdsDialog confirm = confirmAds.AddComponent<ConfirmAdsDialog>();
            Ui.Label(confirmAds.transform, "message", "Watch a video to get free hearts?");
            Ui.Set(confirm, "noRemindToggle", Ui.Node("noRemindToggle", confirmAds.transform).AddComponent<Toggle>());
            // Finds the toggle made on the line above by its name. Renaming one without the other
            // makes Find return null and gives Ui.Label a null parent.
            Ui.Label(confirmAds.transform.Find("noRemindToggle"), "Text", "Don't remind me");
            Ui.Button(confirmAds.transform, "WatchButton", confirm.WatchAds, "Watch");
            Ui.Button(confirmAds.transform, "CloseButton", confirm.ClosePopup, "Close");

            DailyRewardDialog reward = RewardPopup<DailyRewardDialog>(canvas.transform, "main_dailyReward_title", keyText);
            Ui.Button(reward.transform, "CollectButton", reward.collectRewardBtn);
            HeartRecoverDialog recover = RewardPopup<HeartRecoverDialog>(canvas.transform, "main_heartRecover_title", keyText);
            Ui.Button(recover.transform, "CollectButton", recover.collectRewardBtn);
            // Only after the buttons exist: Find looks up the CollectButton made above for each
            // popup and returns null before that.
            Ui.Localized(reward.transform.Find("CollectButton"), "Text", "common_collectBtn");
            Ui.Localized(recover.transform.Find("CollectButton"), "Text", "common_collectBtn");

            new GameObject("BannerAds").AddComponent<BannerAds>();
            CommonUi.DialogCanvas();
            CommonUi.LoadingOverlay();
        }

        /// <summary>A popup that grants hearts: amount, icons flying to the bar's key count, and a Collect button.</summary>
        static T RewardPopup<T>(Transform parent, string titleKey, Transform keyText) where T : PopupDialog
        {
            GameObject go = Ui.Node(typeof(T).Name, parent);
            Ui.Group(go, 0);
            T popup = go.AddComponent<T>();
            Ui.Localized(go.transform, "title", titleKey);
            Ui.Set(popup, "amountLabel", Ui.Label(go.transform, "amountLabel"));
            // Resources.Load returns null when nothing is at that path; the popup then gets a null
            // icon prefab with no error here.
            Ui.Set(popup, "RewardIconPrefab", Resources.Load<GameObject>("Prefabs/UI/RewardIcon"));
            Ui.Set(popup, "tweenTarget", keyText);
            return popup;
        }

        /// <summary>Leo, the shelf's mascot: a character with eight poses and a speech bubble.</summary>
        static void Leo(Transform parent)
        {
            leo mascot = Ui.Node("leo", parent).AddComponent<leo>();
            Transform character = Ui.Node("leoCharacter", mascot.gameObject);
            Transform emotion = Ui.Node("emotion", character.gameObject);
            for (int i = 0; i < 8; i++)
            {
                Ui.Image(emotion, "emotion_" + i, null, i == 7);
            }
            mascot.leoChar = character.gameObject.AddComponent<CharacterHandler>();
            // Instantiate names the copy after the prefab with "(Clone)" appended; the next line
            // renames it to "message".
            mascot.message = Object.Instantiate(Prefabs.Load<GenericMessageBox>("Prefabs/Dialog/GenericMessageBox"), mascot.transform);
            mascot.message.name = "message";
            // The prefab's root must carry a CanvasGroup, else GetComponent gives null and this
            // throws. Alpha 0 starts the box invisible.
            mascot.message.GetComponent<CanvasGroup>().alpha = 0;
        }

        /// <summary>"BookSystemDialog": a book's cover, chapter pager, status labels and its buttons.</summary>
        static void BookDialog(Transform parent)
        {
            GameObject go = Ui.Node("BookSystemDialog", parent);
            Ui.Group(go, 0);
            BookSystemDialog dialog = go.AddComponent<BookSystemDialog>();
            Transform t = go.transform;
            Ui.Set(dialog, "uiImage_BookCover", Ui.Image(t, "cover"));
            Ui.Set(dialog, "uiText_BookTitle", Ui.Label(t, "bookTitle"));
            Ui.Set(dialog, "uiText_ChapterNumber", Ui.Label(t, "chapterNumber"));
            Ui.Set(dialog, "uiText_DescriptionText", Ui.Label(t, "description"));
            // The price is written into the label once, here. With chapterPrice 2 it reads "Play
            // for 2 key", and a later change to the price leaves the text as it was.
            Ui.Set(dialog, "gameObject_PlayPrice", Ui.Label(t, "PlayPrice", "Play for " + GameData.chapterPrice + " key").gameObject);
            Ui.Set(dialog, "gameObject_ComingSoon", Ui.Localized(t, "ComingSoon", "main_chapter_comingSoon").gameObject);
            Ui.Set(dialog, "gameObject_ResumeStory", Ui.Localized(t, "ResumeStory", "main_resumeStory").gameObject);
            Ui.Set(dialog, "gameObject_StartNow", Ui.Localized(t, "StartNow", "main_startNow").gameObject);
            Ui.Set(dialog, "gameObject_BookCompleted", Ui.Localized(t, "BookCompleted", "main_bkComplete_title").gameObject);
            Ui.Set(dialog, "gameObject_ChapterCompleted", Ui.Localized(t, "ChapterCompleted", "main_chapterCompleted").gameObject);
            Ui.Set(dialog, "gameObject_ChapterLocked", Ui.Localized(t, "ChapterLocked", "main_chapterLocked").gameObject);
            Ui.Set(dialog, "gameObject_FullStory", Ui.Label(t, "FullStory", "Full story").gameObject);
            Ui.Set(dialog, "gameObject_InProgress", Ui.Label(t, "InProgress", "New chapters coming").gameObject);
            Ui.Set(dialog, "gameObject_BookComingSoon", Ui.Localized(t, "BookComingSoon", "main_chapter_comingSoon").gameObject);
            Ui.Set(dialog, "playButton", Ui.Button(t, "PlayButton", dialog.PlayBook, "Play"));
            // Both reset buttons call OpenResetDialog; only the field each is stored in tells them
            // apart.
            Ui.Set(dialog, "resetButton", Ui.Button(t, "ResetButton", dialog.OpenResetDialog, "Reset"));
            Ui.Set(dialog, "bookCompleteResetButton", Ui.Button(t, "BookResetButton", dialog.OpenResetDialog, "Reset book"));
            Ui.Set(dialog, "leftButton", Ui.Button(t, "PreviousChapterButton", dialog.SelectPreviousChapter, "<"));
            Ui.Set(dialog, "rightButton", Ui.Button(t, "NextChapterButton", dialog.SelectNextChapter, ">"));
            Ui.Button(t, "CloseButton", dialog.CloseDialog, "Close");
        }

        /// <summary>"ResetProgressDialog": replay the chapter or the whole book.</summary>
        static void ResetDialog(Transform parent)
        {
            GameObject go = Ui.Node("ResetProgressDialog", parent);
            Ui.Group(go, 0);
            ResetProgressDialog dialog = go.AddComponent<ResetProgressDialog>();
            Ui.Localized(go.transform, "title", "main_replay_title");
            Ui.Localized(go.transform, "message", "main_replay_msg");
            Button chapter = Ui.Button(go.transform, "ResetChapterButton", dialog.ResetChapter);
            Ui.Localized(chapter.transform, "Text", "main_replay_replayChBtn");
            Ui.Set(dialog, "ResetChapterButtonCanvasGroup", chapter.gameObject.AddComponent<CanvasGroup>());
            Ui.Localized(Ui.Button(go.transform, "ResetBookButton", dialog.ResetBook).transform, "Text", "main_replay_replayBkBtn");
            Ui.Localized(Ui.Button(go.transform, "CloseButton", dialog.ClosePopup).transform, "Text", "common_closeBtn");
        }
    }
}
