// The example host's GamePlayScene: the chapter reader. VNManager, DialogController and
// ChapterResourcesLoader drive one dialog object per story dialog type; each dialog has the
// fields its script uses and, where it has an OnClick, a full-screen "tapArea" button.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds every object the chapter reader's scripts expect in one pass. The dialog objects
    /// collected here are handed both to DialogController, on the VNManager object, and to
    /// ChapterResourcesLoader.
    /// </summary>
    static class GamePlayScene
    {
        public static void Build()
        {
            Camera camera = CommonUi.MainCamera();
            CameraEffect effect = camera.gameObject.AddComponent<CameraEffect>();
            effect.TransitionMaterial = new Material(Shader.Find("Hidden/ScreenTransition"));
            // The chapter background is a world SpriteRenderer, not a UI image, and the controller
            // receives it as BackgroundImage.
            SpriteRenderer background = new GameObject("Background").AddComponent<SpriteRenderer>();

            GameObject canvas = Ui.Node("GameCanvas");
            canvas.AddComponent<Canvas>();
            GameObject panel = Ui.Node("DialogPanel", canvas.transform);
            // Every story dialog except the complete dialog sits under DialogPanel. Its canvas
            // group goes to VNManager, and that group's alpha and raycast setting decide for all
            // of them whether Display shows them and GameHost can reach them.
            CanvasGroup dialogPanel = Ui.Group(panel, 1);
            // The talk scene is built first because both chat dialogs need a reference to it.
            ChatDialogSystem chat = Chat(panel.transform);
            // Nine dialogs go in here; the complete dialog is added once the currency bar exists,
            // for ten in all.
            List<Dialog> dialogs = new List<Dialog>
            {
                ChatDialog(panel.transform, "PlayerDialog", Utils.DIALOG_TYPE.PLAYER, chat),
                ChatDialog(panel.transform, "OtherDialog", Utils.DIALOG_TYPE.OTHER, chat),
                Aside(panel.transform),
                Background(panel.transform),
                ImageChoice(panel.transform),
                Relationship(panel.transform),
                Textfield(panel.transform),
                IMChat(panel.transform),
                Interactive(panel.transform),
            };

            // inChapter true gives this bar the chapter title and both backgrounds.
            CurrencyBarHandler bar = CommonUi.CurrencyBar(canvas.transform, true);
            CommonUi.PauseBackdrop(canvas.transform);
            CommonUi.SettingDialog(canvas.transform);
            CommonUi.Shop(canvas.transform, null);
            CommonUi.ShortageOffer(canvas.transform);
            // The reward dialog's tween target is the bar's gemText, found by name. If the bar had
            // no child of that name, Find would return null and tweenTarget would be null.
            dialogs.Add(Complete(bar.transform.Find("gemText")));

            // The scene's music object: its Start fills the track pool before the first row plays.
            new GameObject("BGMusicHandler").AddComponent<BGMusicHandler>();
            GameObject manager = new GameObject("VNManager");
            VNManager vn = manager.AddComponent<VNManager>();
            vn.DialogPanel = dialogPanel;
            DialogController controller = manager.AddComponent<DialogController>();
            controller.chapterScript = new ChapterScript();
            // The controller gets the same list object that was built here.
            controller.AvailableDialogs = dialogs;
            controller.BackgroundImage = background;
            controller.GamePlayCamera = camera;
            controller.Effect = effect;
            // ChapterResourcesLoader gets its own copy, so adding to or removing from one list
            // later does not change the other.
            manager.AddComponent<ChapterResourcesLoader>().DialogObjects = new List<Dialog>(dialogs);

            // ChoiceButton plays clip 0, the choice click.
            new GameObject("SoundEffect").AddComponent<SoundEffectHandler>().soundClips = new[] { Resources.Load<AudioClip>("Sounds/SFX/choice_click") };
            CommonUi.DialogCanvas();
            CommonUi.LoadingOverlay();
        }

        /// <summary>
        /// Each story dialog object is made here, so each gets its RespondingDialogType set before
        /// the controller sees it.
        /// </summary>
        static T DialogObject<T>(Transform parent, string name, Utils.DIALOG_TYPE type) where T : Dialog
        {
            T dialog = Ui.Node(name, parent).AddComponent<T>();
            dialog.RespondingDialogType = type;
            return dialog;
        }

        /// <summary>
        /// x and y are a local position in the parent's space; characterLeft, for example, sits at
        /// (-250, -100).
        /// </summary>
        static RectTransform Anchor(Transform parent, string name, float x, float y)
        {
            RectTransform anchor = Ui.Node(name, parent).GetComponent<RectTransform>();
            anchor.localPosition = new Vector3(x, y, 0);
            return anchor;
        }

        /// <summary>
        /// The pool's prefab comes through Prefabs.Load, and size becomes its PoolSize.
        /// </summary>
        static MessageBoxPool Pool(Transform parent, string prefab, int size)
        {
            MessageBoxPool pool = Ui.Node("messageBoxPool", parent).AddComponent<MessageBoxPool>();
            pool.PoolingPrefab = Prefabs.Load<MessageBox>(prefab);
            pool.PoolSize = size;
            return pool;
        }

        /// <summary>The talk scene: characters slide in at the sides, bubbles come from the pool, choices appear under the bubble.</summary>
        static ChatDialogSystem Chat(Transform parent)
        {
            ChatDialogSystem chat = Ui.Node("ChatDialogSystem", parent).AddComponent<ChatDialogSystem>();
            Transform t = chat.transform;
            // tapArea is the first child, so the characters, bubbles and choices built after it
            // draw over it and come after it in the screen text.
            Ui.Button(t, "tapArea", chat.OnClick);
            chat.CharacterPositionTransform_Left = Anchor(t, "characterLeft", -250, -100);
            chat.CharacterPositionTransform_Right = Anchor(t, "characterRight", 250, -100);
            chat.MessageBoxHolderTrasnform_Left = Anchor(t, "messageBoxLeft", -80, -300);
            chat.MessageBoxHolderTrasnform_Right = Anchor(t, "messageBoxRight", 80, -300);
            chat.TextButtonParentTransform = Anchor(t, "choiceButtons", 0, -400);
            ChoiceButtonPrefabs(chat);
            chat.BoxPool = Pool(t, "Prefabs/Dialog/GenericMessageBox", 4);
            // Characters start at x -900 or 900 at the anchors' height of -100. A character bound
            // for x -250 therefore slides 650 units in over 0.3 seconds.
            Ui.Set(chat, "animateStartPosition_Left", new Vector3(-900, -100, 0));
            Ui.Set(chat, "animateStartPosition_Right", new Vector3(900, -100, 0));
            Ui.Set(chat, "animationLength", 0.3f);
            Ui.Set(chat, "textChoiceAnimationLength", 0.3f);
            return chat;
        }

        /// <summary>Player lines (left) and other speakers' lines (right), both shown by the talk scene.</summary>
        static ChatDialog ChatDialog(Transform parent, string name, Utils.DIALOG_TYPE type, ChatDialogSystem chat)
        {
            ChatDialog dialog = DialogObject<ChatDialog>(parent, name, type);
            dialog.chatSystem = chat;
            return dialog;
        }

        /// <summary>Narration: a bubble in the middle of the screen.</summary>
        static AsideDialog Aside(Transform parent)
        {
            AsideDialog aside = DialogObject<AsideDialog>(parent, "AsideDialog", Utils.DIALOG_TYPE.ASIDE);
            Ui.Button(aside.transform, "tapArea", aside.OnClick);
            // The instance is renamed because Instantiate names it with a "(Clone)" suffix, so its
            // path in the screen text and taps becomes AsideDialog/messageBox.
            aside.MessageBox = Object.Instantiate(Prefabs.Load<GenericMessageBox>("Prefabs/Dialog/GenericMessageBox"), aside.transform);
            aside.MessageBox.name = "messageBox";
            aside.animationDuration = 0.3f;
            return aside;
        }

        /// <summary>A line that shows only the background; it also carries the scene's fade and wait rows.</summary>
        static BackgroundDialog Background(Transform parent)
        {
            BackgroundDialog dialog = DialogObject<BackgroundDialog>(parent, "BackgroundDialog", Utils.DIALOG_TYPE.BACKGROUND);
            // The background dialog has nothing but its tapArea.
            Ui.Button(dialog.transform, "tapArea", dialog.OnClick);
            return dialog;
        }

        /// <summary>Image choices over a dim backdrop: a question, the choices, and Confirm with the gem price of a paid choice.</summary>
        static ImageChoiceDialog ImageChoice(Transform parent)
        {
            ImageChoiceDialog dialog = DialogObject<ImageChoiceDialog>(parent, "ImageChoiceDialog", Utils.DIALOG_TYPE.IMAGE_CHOICE);
            Transform t = dialog.transform;
            // The dialog receives the backdrop image's canvas group, not the image.
            Ui.Set(dialog, "dialogBackground", Ui.Group(Ui.Image(t, "dialogBackground").gameObject, 0));
            Ui.Set(dialog, "contentText", Prefabs.TextWriter(t, "contentText", Prefabs.TypedText));
            Button submit = Ui.Button(t, "submitButton", dialog.ConfirmChoice);
            // Confirm starts not interactable, so GameHost.CanTap refuses it and the screen marks
            // it "not now" until something enables it.
            submit.interactable = false;
            Ui.Localized(submit.transform, "Text", "gameplay_choice_confirmBtn");
            GameObject gemPrice = Ui.Node("gemPrice", submit.transform);
            // The gem price sits inside Confirm under its own canvas group, which the dialog
            // receives as gemChoiceSubmitCanvas.
            Ui.Set(dialog, "gemChoiceSubmitCanvas", Ui.Group(gemPrice, 0));
            Ui.Set(dialog, "gemLabel", Ui.Label(gemPrice.transform, "gemLabel"));
            Ui.Set(dialog, "submitButton", submit);
            return dialog;
        }

        /// <summary>The relationship notice: a banner that slides in from the top.</summary>
        static RelationshipDialog Relationship(Transform parent)
        {
            RelationshipDialog dialog = DialogObject<RelationshipDialog>(parent, "RelationshipDialog", Utils.DIALOG_TYPE.RELATIONSHIP);
            dialog.MessageBoxRect = Ui.Image(dialog.transform, "banner").rectTransform;
            // The message label is a child of the banner, so it moves with the banner's
            // RectTransform.
            dialog.MessageText = Ui.Label(dialog.MessageBoxRect, "message");
            dialog.animationDuration = 0.3f;
            return dialog;
        }

        /// <summary>Name input: the question, the name field, a random name and OK.</summary>
        static TextfieldDialog Textfield(Transform parent)
        {
            TextfieldDialog dialog = DialogObject<TextfieldDialog>(parent, "TextfieldDialog", Utils.DIALOG_TYPE.INPUT_NAME);
            Transform box = Ui.Image(dialog.transform, "messageBox").transform;
            dialog.messageBoxRect = box.GetComponent<RectTransform>();
            dialog.MessageTitle = Ui.Label(box, "title");
            dialog.textField = Ui.Node("nameField", box).AddComponent<InputField>();
            // Every change to the field's text calls UpdateField, including the change GameHost's
            // type command makes.
            dialog.textField.onValueChanged.AddListener(dialog.UpdateField);
            Ui.Button(box, "randomButton", dialog.FillWithRandomValue, "Random");
            // The OK caption is localized; the Random caption is plain text.
            Ui.Localized(Ui.Button(box, "submitButton", dialog.SubmitData).transform, "Text", "common_okBtn");
            dialog.animationDuration = 0.3f;
            return dialog;
        }

        /// <summary>The four text-choice prefabs: plain, with a gem price, with a vote share, with both.</summary>
        static void ChoiceButtonPrefabs(Dialog dialog)
        {
            // Each field name is "TextChoiceButton" plus the suffix, matching the four prefab
            // paths GamePlayPrefabs.Create answers.
            foreach (string kind in new[] { "", "_Gem", "_Percentage", "_Gem_Percentage" })
            {
                Ui.Set(dialog, "TextChoiceButton" + kind, Prefabs.Load<TextChoiceButton>("Prefabs/Dialog/TextChoiceButton" + kind));
            }
        }

        /// <summary>The phone chat: a new bubble per line, older ones pushed up; choices under the newest.</summary>
        static IMDialogSystem IMChat(Transform parent)
        {
            IMDialogSystem im = DialogObject<IMDialogSystem>(parent, "IMDialogSystem", Utils.DIALOG_TYPE.IM_CHAT);
            Transform t = im.transform;
            Ui.Button(t, "tapArea", im.OnClick);
            im.MessageBoxHolderTrasnform_Left = Anchor(t, "messageBoxLeft", -80, -300);
            im.MessageBoxHolderTrasnform_Right = Anchor(t, "messageBoxRight", 80, -300);
            im.TextButtonParentTransform = Anchor(t, "choiceButtons", 0, -450);
            ChoiceButtonPrefabs(im);
            // Bubbles above y 1000 go back to the pool: at most five are up at once.
            im.BoxPool = Pool(t, "Prefabs/Dialog/IMMessageBox", 8);
            // Bubbles start at x -900 or 900 at y -300, the height of the message box anchors.
            Ui.Set(im, "animateStartPosition_Left", new Vector3(-900, -300, 0));
            Ui.Set(im, "animateStartPosition_Right", new Vector3(900, -300, 0));
            Ui.Set(im, "animationLength", 0.3f);
            Ui.Set(im, "textChoiceAnimationLength", 0.3f);
            return im;
        }

        /// <summary>The CG with hotspots; the hotspots are placed in the world, where InteractiveDialog's raycast finds them.</summary>
        static InteractiveDialog Interactive(Transform parent)
        {
            InteractiveDialog dialog = DialogObject<InteractiveDialog>(parent, "InteractiveDialog", Utils.DIALOG_TYPE.CG_INTERACTIVE);
            // This path is one of the names GamePlayPrefabs.Create answers, with a collider the
            // dialog's raycast can hit.
            dialog.ButtonPrefab = Resources.Load<GameObject>("Prefabs/Dialog/InteractiveHotspot");
            return dialog;
        }

        /// <summary>"CompleteCanvas": the chapter-complete box (replay, next) and the reward box (collect, watch a video).</summary>
        static CompleteDialog Complete(Transform gemText)
        {
            // CompleteCanvas is its own root canvas outside DialogPanel, so DialogPanel's group
            // neither hides nor blocks the complete dialog.
            GameObject canvas = Ui.Node("CompleteCanvas");
            canvas.AddComponent<Canvas>();
            CompleteDialog dialog = DialogObject<CompleteDialog>(canvas.transform, "completeDialog", Utils.DIALOG_TYPE.COMPLETE);
            Transform t = dialog.transform;
            Ui.Set(dialog, "dialogBackground", Ui.Group(Ui.Image(t, "dialogBackground").gameObject, 0));
            GameObject box = Ui.Image(t, "messageBox").gameObject;
            CanvasGroup boxGroup = Ui.Group(box, 1);
            // Selectable.IsInteractable honours a parent group's interactable flag. Replay and
            // Next are therefore marked "not now" and refused by GameHost until this group is made
            // interactable.
            boxGroup.interactable = false;
            Ui.Set(dialog, "messageBox", boxGroup);
            // The title uses the instant text writer and the content the typed one.
            Ui.Set(dialog, "titleText", Prefabs.TextWriter(box.transform, "titleText", Prefabs.InstantText));
            Ui.Set(dialog, "contentText", Prefabs.TextWriter(box.transform, "contentText", Prefabs.TypedText));
            Ui.Localized(Ui.Button(box.transform, "replayButton", dialog.resetChapterBtn).transform, "Text", "gameplay_complete_replayBtn");
            Ui.Localized(Ui.Button(box.transform, "nextButton", dialog.nextChapterBtn).transform, "Text", "gameplay_complete_nextBtn");
            dialog.animationDuration = 0.3f;

            GameObject rewardObject = Ui.Node("rewardDialog", canvas.transform);
            // While this source plays, Display's screen lists it as music, like any other playing
            // source under an active root.
            rewardObject.AddComponent<AudioSource>();
            RewardDialogHandler reward = rewardObject.AddComponent<RewardDialogHandler>();
            reward.CanvasGroup = Ui.Group(rewardObject, 1);
            reward.RewardIconPrefab = Resources.Load<GameObject>("Prefabs/UI/RewardIcon");
            reward.tweenTarget = gemText;
            Ui.Localized(rewardObject.transform, "title", "gameplay_reward_title");
            Ui.Localized(Ui.Button(rewardObject.transform, "collectButton", reward.collectRewardBtn).transform, "Text", "common_collectBtn");
            Ui.Localized(Ui.Button(rewardObject.transform, "watchButton", reward.extraRewardBtn).transform, "Text", "gameplay_reward_extraBtn");
            // The complete dialog reaches the reward dialog only through this field.
            Ui.Set(dialog, "RewardDialogHandler", reward);
            return dialog;
        }
    }
}
