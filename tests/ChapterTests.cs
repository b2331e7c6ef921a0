// Reading a chapter and ending one, played through the example's
// GamePlayScene over book 1's bundle: a first launch opens chapter 1 at its first row; a test
// then moves to the row it needs the way ScriptSkipper does (DialogController.GoToActionByID).
using System.IO;
using System.Linq;
using Example;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test builds its own World inside a using block, so disposing it ends that run before
    /// the next test starts. Open plays the first launch up to chapter 1's first line, and GoTo
    /// jumps to a row. The assertions then read the current row (Row), the text dump of the screen,
    /// the requests the server recorded and the server-side account.
    /// </summary>
    public class ChapterTests
    {
        /// <summary>
        /// Prefix of every dialog under the game canvas. TapOn appends a dialog name and "/tapArea"
        /// to it, so TapOn(world, "ChatDialogSystem") taps Panel + "ChatDialogSystem/tapArea".
        /// </summary>
        const string Panel = "GameCanvas/DialogPanel/";
        /// <summary>
        /// Open and the replay test wait for this text in quotes on the screen, so it must match
        /// chapter 1's first row word for word.
        /// </summary>
        const string FirstLine = "Summer. A new town, and tomorrow a new school.";

        [Fact]
        public void FirstLaunchOpensChapterOneAtItsFirstRow()
        {
            using (World world = new World())
            {
                // Open returns only once the scene has loaded and the first line shows, so the
                // assertions below can read the screen at once.
                Open(world);
                Assert.Equal("GamePlayScene", world.Scene);
                // The chapter's script must come through the server: some recorded request has to
                // name book 1's bundle endpoint.
                Assert.Contains(world.Server.Requests, r => r.Endpoint == "bundles/book_1.en");
                // The screen dump writes an object's name, two spaces, then a property, as in
                // "Background  sprite=bg_bedroom".
                Assert.Contains("Background  sprite=bg_bedroom", world.Screen);
                Assert.Equal("Ch 1", world.Text("GameCanvas/GamePlayCurrencyBar/chapterText"));
                // Faded in, with the characters and dress parts of the chapter loaded.
                world.WaitFor(() => Cutoff == 0, "the fade-in");
                // These lookups go through the loader's cache by type and name, so a non-null
                // result shows the chapter's characters and dress parts were loaded, not just
                // referenced.
                Assert.NotNull(ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.Character, "char_2"));
                Assert.NotNull(ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.Dress, "hair_2_back"));
            }
        }

        [Fact]
        public void RowsFadeWaitMoveTheCameraAndChangeBackgroundAndMusic()
        {
            using (World world = new World())
            {
                Open(world);
                // Row 4 is a plain line; tapping past it leads into the fade rows that the next
                // waits trace.
                GoTo(world, 4);
                TapOn(world, "ChatDialogSystem");
                // Row 5 covers the screen, with the transition cutoff at 1. The wait below expects
                // the story to reach row 7 with the cutoff back at 0.
                world.WaitFor(() => Row == 5 && Cutoff == 1, "the screen covered");
                world.WaitFor(() => Row == 7 && Cutoff == 0, "the fade-out to the next row", 5);
                Assert.Contains("Background  sprite=bg_school", world.Screen);
                // The camera moves over time, so the check is polled rather than asserted once.
                // The size uses Mathf.Approximately because it is a float quotient.
                world.WaitFor(() => Camera.main.transform.position == new Vector3(1.88f, 0.88f, -10) && Mathf.Approximately(Camera.main.orthographicSize, 5.12f / 1.5f), "the camera pan and zoom");
                // BGMusicHandler may hold several AudioSources. The row's music counts as started
                // when any one of them plays a clip named bg_music_1.
                Assert.Contains(BGMusicHandler.Instance.gameObject.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name == "bg_music_1");
                // TapOn returns as soon as the row changes. Row 8 is a wait row, so the story
                // holds there until its wait ends.
                TapOn(world, "BackgroundDialog");
                Assert.Equal(8, Row);
                world.WaitFor(() => Row == 9, "the wait row to end", 1.2f);
                // The cast to Vector2 drops z, so the camera's -10 depth does not affect the
                // centre check.
                Assert.True((Vector2)Camera.main.transform.position == Vector2.zero, "the camera back at the centre");
            }
        }

        [Fact]
        public void LinesShowTheirSpeakerAndAdvanceOnTapOrTimer()
        {
            // Rows 10 and 15 get a timer of their own, and the narration a typing speed of 0 for a word.
            using (World world = new World(ChapterOne(
                "\"Want me to show you around?\"", "\"Want me to show you around?\", \"timer\": 3",
                "\"Anyone cute there?\"", "\"Anyone cute there?\", \"timer\": 3",
                "\"My phone buzzes.\"", "\"My <type=0>phone</> buzzes.\"")))
            {
                // The ChapterOne pairs above add a timer of 3 to rows 10 and 15 and wrap "phone"
                // in a zero-speed typing tag. The screen then still shows plain "My phone
                // buzzes.".
                Open(world);
                GoTo(world, 9);
                // A single tap right after the jump leaves the story at row 9. TapOn, which keeps
                // tapping until the row changes, is what moves it on later.
                world.Tap(Panel + "ChatDialogSystem/tapArea");
                Assert.Equal(9, Row);
                // Path to Ethan's character instance inside the chat dialog. His emotion and
                // background child objects are looked up under its characterGroup.
                string ethan = Panel + "ChatDialogSystem/char_2(Clone)/characterGroup/";
                world.WaitFor(() => world.Screen.Contains("? Welcome to Maple High!") && world.Find(ethan + "emotion/emotion_4") != null, "Ethan's line");
                Assert.Contains("GenericMessageBox(Clone)/titleText  \"Ethan\"", world.Screen);
                Assert.NotNull(world.Find(ethan + "char_background/char_bg_2"));
                // A negative x scale mirrors the character; the test reads that as him standing on
                // the right.
                Assert.True(world.Find(Panel + "ChatDialogSystem/char_2(Clone)").transform.localScale.x < 0, "Ethan stands on the right");
                TapOn(world, "ChatDialogSystem");
                Assert.Equal(10, Row);

                // Row 13 is the narration, and its own timer moves it to row 14 within the 2.2
                // allowed below.
                GoTo(world, 13);
                world.WaitFor(() => world.Screen.Contains("\"My phone buzzes.\""), "the narration");
                world.WaitFor(() => Row == 14, "the narration's timer", 2.2f);
                world.WaitFor(() => world.Screen.Contains("How is the new school?\""), "Mia's first message");
                TapOn(world, "IMDialogSystem");
                world.WaitFor(() => world.Screen.Contains("\"Anyone cute there?\""), "Mia's second message");
                // Both IM messages stay as separate IMMessageBox objects under the IM dialog.
                Assert.Equal(2, world.Find(Panel + "IMDialogSystem").GetComponentsInChildren<IMMessageBox>().Length);
                // Two messages show but only one "Mia" title line, so the title is shown once for
                // the run of messages.
                Assert.Single(world.Screen.Split('\n'), l => l.EndsWith("titleText  \"Mia\""));
                // Hide is called directly on the first box, and the title line must leave the
                // screen with it.
                world.Find(Panel + "IMDialogSystem/IMMessageBox(Clone)").GetComponent<IMMessageBox>().Hide();
                Assert.DoesNotContain(world.Screen.Split('\n'), l => l.EndsWith("titleText  \"Mia\""));

                // A timed line left by a choice, or hidden (row 10 by the narration above), does not
                // move the story on later.
                Press(world, WaitForChoice(world, "Maybe..."));
                // Four seconds is longer than row 15's timer of 3, yet the row stays at 16, which
                // the chosen branch led to. The timer of the line left by the choice has no
                // effect.
                world.Wait(4);
                Assert.Equal(16, Row);
                // Row 10 has a timer of 3 too. After its choice leads to row 12 and the timer has
                // had time to run out, the row must still be 12.
                GoTo(world, 10);
                Press(world, WaitForChoice(world, "Thanks, I'll manage."));
                world.Wait(4);
                Assert.Equal(12, Row);
            }
        }

        [Fact]
        public void TextChoiceShowsSharesStoresItsRowAndGoesOn()
        {
            using (World world = new World(ChapterOne(
                "\"Maybe...\",", "\"Maybe...\", \"percentage\": 0,",
                "\"gem\": 10,", "\"gem\": 10, \"percentage\": 0,")))
            {
                // The edits give "Maybe..." and the paid photo choice a weight of 0, which the
                // last assertion checks.
                Open(world);
                GoTo(world, 18);
                // Before any choice is stored, row 18 shows its own line.
                world.WaitFor(() => world.Screen.Contains("\"Here's our classroom.\""), "the row's own line, nothing stored yet");
                GoTo(world, 10);
                TextChoiceButton sure = WaitForChoice(world, "Sure, lead the way.");
                TextChoiceButton alone = WaitForChoice(world, "Thanks, I'll manage.");
                // Shares are percentages of the weights. The two shown here must add up to 100,
                // and Assert.Equal with precision 0 compares them rounded to whole numbers.
                Assert.InRange(sure.Percentage, 69, 75);
                Assert.Equal(100, sure.Percentage + alone.Percentage, 0);
                // The label is the share formatted with "##.#" plus "%"; for instance 72.5 gives
                // "72.5%".
                Assert.Equal(sure.Percentage.ToString("##.#") + "%", world.Find(Panel + "ChatDialogSystem/choiceButtons/TextChoiceButton_Percentage(Clone)/percentageText").GetComponent<TMPro.TMP_Text>().text);
                Press(world, alone);
                // The choice leads to row 12 and is also stored, which is why the later jump to
                // row 18 lands elsewhere.
                world.WaitFor(() => world.Screen.Contains("\"Thanks, but I'll manage on my own.\""), "the choice's row");
                Assert.Equal(12, Row);
                GoTo(world, 18);
                // With the choice stored, row 18 shows the stored row's line and the story ends up
                // at row 20 instead of staying on row 18.
                world.WaitFor(() => world.Screen.Contains("\"You found the classroom on your own? Impressive.\""), "the stored row");
                Assert.Equal(20, Row);
                // Weights of 0 give shares of 0.
                GoTo(world, 15);
                // Both shares are read as one tuple, so a single assertion checks that each weight
                // of 0 gives 0.
                Assert.Equal((0f, 0f), (WaitForChoice(world, "Maybe...").Percentage, WaitForChoice(world, "Send her a photo of Ethan").Percentage));
            }
        }

        [Fact]
        public void TimedChoiceExpiresToTheDefaultBranch()
        {
            using (World world = new World())
            {
                Open(world);
                GoTo(world, 21);
                // The choice must show and be interactable before the expiry is timed; otherwise
                // the wait below could pass simply because nothing had appeared yet.
                WaitForChoice(world, "Sure!");
                // Both buttons of the timed choice must be gone within the 6 allowed, with nothing
                // pressed.
                world.WaitFor(() => FindChoice(world, "Sure!") == null && FindChoice(world, "Not today.") == null, "the choices to expire", 6);
                TapOn(world, "ChatDialogSystem");
                // Once the choice expires, a tap leads to the default branch's line, and that
                // branch ends up at row 24.
                world.WaitFor(() => world.Screen.Contains("\"I hesitated, and the teacher walked in.\""), "the default branch");
                Assert.Equal(24, Row);
            }
        }

        [Fact]
        public void ImageChoicePreviewsEachLookAndThePlayerWearsTheChosenOne()
        {
            // The edit puts a new row 31 before row 4's entry. Row 31 has no choices, one dialog
            // entry reading "Ready?", and row 4 as its next row; the last part of the test uses
            // it.
            using (World world = new World(ChapterOne("{ \"des_id\": 4,", "{ \"des_id\": 31, \"next_des_id\": 4, \"action\": { \"dialog\": [{ \"type_id\": 4, \"content\": \"Ready?\" }] } },\n{ \"des_id\": 4,")))
            {
                Open(world);
                GoTo(world, 3);
                // The preview objects' names carry "(Clone)" twice, and the paths must match them
                // exactly.
                string second = Panel + "ImageChoiceDialog/myChar_2(Clone)(Clone)";
                world.WaitFor(() => world.CanTap(second), "the previews");
                // Each preview wears its own look: the first shows hair_1, the second hair_2 with
                // outfit_1.
                Assert.Equal("hair_1", Sprite(world, Panel + "ImageChoiceDialog/myChar_1(Clone)(Clone)/characterGroup/hairFrontLayout/hair"));
                Assert.Equal("hair_2", Sprite(world, second + "/characterGroup/hairFrontLayout/hair"));
                Assert.Equal("outfit_1", Sprite(world, second + "/characterGroup/outfitMask/body"));
                world.TapWhenReady(second);
                // Switched off and on while enlarged, the choice grows back to its rest scale.
                world.Wait(0.5f);
                GameObject chosen = world.Find(second);
                chosen.SetActive(false);
                chosen.SetActive(true);
                world.Wait(0.5f);
                Assert.True(chosen.transform.localScale == new Vector3(0.7f, 0.7f, 1f), "rest scale " + chosen.transform.localScale);
                world.TapWhenReady(Panel + "ImageChoiceDialog/submitButton");
                // After submit, the story reaches row 4 and the player's character shows in the
                // chat dialog.
                world.WaitFor(() => Row == 4 && world.Shows(Panel + "ChatDialogSystem/myChar_1(Clone)"), "the player's line");
                // The player now wears the chosen preview's hair: the front layer shows hair_2 and
                // the back layer hair_2_back.
                Assert.Equal("hair_2", Sprite(world, Panel + "ChatDialogSystem/myChar_1(Clone)/characterGroup/hairFrontLayout/hair"));
                Assert.Equal("hair_2_back", Sprite(world, Panel + "ChatDialogSystem/myChar_1(Clone)/characterGroup/hairBackLayer/hair"));

                // A question without choices, shown after the dialog has hidden, shows its text;
                // shown again while the dialog still hides, it keeps text and backdrop; the next
                // line hides both.
                world.Wait(1);
                // Row 31 is reached after the image dialog has had a second to hide, so its
                // question text must show.
                GoTo(world, 31);
                world.WaitFor(() => world.Screen.Contains("ImageChoiceDialog/contentText  \"Ready?\""), "the question");
                // Jumping to row 26 and straight back to row 31 re-shows the question while the
                // dialog is still hiding. After a second, both text and backdrop must still be
                // there.
                GoTo(world, 26);
                GoTo(world, 31);
                world.Wait(1);
                Assert.Contains("ImageChoiceDialog/contentText  \"Ready?\"", world.Screen);
                Assert.NotNull(world.Find(Panel + "ImageChoiceDialog/dialogBackground"));
                // A normal line at row 26 hides the dialog: after a second, neither the backdrop
                // nor the question text may remain.
                GoTo(world, 26);
                world.Wait(1);
                Assert.Null(world.Find(Panel + "ImageChoiceDialog/dialogBackground"));
                Assert.DoesNotContain("Ready?", world.Screen);
            }
        }

        [Fact]
        public void PaidChoiceSpendsGemsThroughTheServer()
        {
            using (World world = new World())
            {
                Open(world);
                // PaidChoice jumps to row 15 and returns the paid photo choice once it can be
                // pressed.
                TextChoiceButton photo = PaidChoice(world);
                Assert.Equal("10", photo.transform.Find("gemPrice/gemLabel").GetComponent<TMPro.TMP_Text>().text);
                Press(world, photo);
                world.WaitFor(() => world.Screen.Contains("\"He IS cute! Good luck!\""), "the paid branch");
                RecordedRequest paid = world.Server.Requests.Last(r => r.Endpoint == "update_user_action_api.php");
                // The spend goes through update_user_action_api.php with the action type, the
                // choice's own key and the price as form fields.
                Assert.Equal(("text_choice", "row_15_choice_2", "10"), (paid.Field("action_type"), paid.Field("action_content"), paid.Field("price")));
                Assert.Contains("\"200\"", paid.Answer);
                // 10 gems remain after a price of 10, both on the bar and on the server account.
                // The first launch therefore starts with 20, the figure
                // ChoicePaidOnAnotherDeviceIsFree expects to stay untouched.
                Assert.Equal("10", world.Text("GameCanvas/GamePlayCurrencyBar/gemText"));
                Assert.Equal(10, world.Account.GemCount);
            }
        }

        [Fact]
        public void ChoiceAlreadyPaidShowsAsPaidAndCostsNothing()
        {
            using (World world = new World())
            {
                Open(world);
                Press(world, PaidChoice(world));
                world.WaitFor(() => Row == 17, "the paid branch");
                // The number of spend requests after the first purchase is kept, so the second
                // press can be shown to send none.
                int requests = world.Server.Requests.Count(r => r.Endpoint == "update_user_action_api.php");
                TextChoiceButton again = PaidChoice(world);
                // A choice already bought shows a price label of "0".
                Assert.Equal("0", again.transform.Find("gemPrice/gemLabel").GetComponent<TMPro.TMP_Text>().text);
                Press(world, again);
                world.WaitFor(() => Row == 17, "the paid branch again");
                // The second press adds no spend request and the gem count stays at 10.
                Assert.Equal(requests, world.Server.Requests.Count(r => r.Endpoint == "update_user_action_api.php"));
                Assert.Equal("10", world.Text("GameCanvas/GamePlayCurrencyBar/gemText"));
            }
        }

        [Fact]
        public void ChoicePaidOnAnotherDeviceIsFree()
        {
            using (World world = new World())
            {
                Open(world);
                // The purchase is added to the server account only, as if made elsewhere. The
                // app's own state does not know about it.
                world.Account.Actions.Add(new ActionRow { user_id = world.Account.UserId, action_type = "text_choice", action_content = "row_15_choice_2", book_id = 1, chapter_id = 1, price = 10 });
                Press(world, PaidChoice(world));
                world.WaitFor(() => Row == 17, "the paid branch");
                // The server answers "201" to the spend instead of "200", and the gem count stays
                // at the starting 20 on both sides.
                Assert.Contains("\"201\"", world.Server.Requests.Last(r => r.Endpoint == "update_user_action_api.php").Answer);
                Assert.Equal("20", world.Text("GameCanvas/GamePlayCurrencyBar/gemText"));
                Assert.Equal(20, world.Account.GemCount);
            }
        }

        [Fact]
        public void ChoiceWithoutEnoughGemsOpensTheShortageOffer()
        {
            using (World world = new World())
            {
                Open(world);
                // The gems are zeroed on the server account after launch, so the shortage comes
                // from the server's answer to the spend.
                world.Account.GemCount = 0;
                Press(world, PaidChoice(world));
                world.WaitFor(() => world.Screen.Contains("\"Not enough diamonds\""), "the shortage offer");
                // The story stays at row 15 and the photo choice stays on screen, so the player
                // can press it again after the offer.
                Assert.Equal(15, Row);
                Assert.NotNull(FindChoice(world, "Send her a photo of Ethan"));
            }
        }

        [Fact]
        public void NameInputKeepsAllowedLettersAndLaterBubblesUseTheName()
        {
            using (World world = new World())
            {
                Open(world);
                // Tapping past the aside line opens the name box.
                TapOn(world, "AsideDialog");
                string box = Panel + "TextfieldDialog/messageBox/";
                world.WaitFor(() => world.CanTap(box + "randomButton"), "the name box");
                Assert.Equal("What is your name?", world.Text(box + "title"));
                // The random button fills the field with a name from the female English names
                // list.
                world.Tap(box + "randomButton");
                string random = world.Find(box + "nameField").GetComponent<InputField>().text;
                Assert.Contains(random, Resources.Load<TextAsset>("Language/names_female_en").text);
                // Typing "an na!" leaves "anna": the space and the "!" are dropped.
                world.Type(box + "nameField", "an na!");
                Assert.Equal("anna", world.Find(box + "nameField").GetComponent<InputField>().text);
                // Submitting the name moves the story to row 3 at once.
                world.Tap(box + "submitButton");
                Assert.Equal(3, Row);
                GoTo(world, 4);
                // Later bubbles show the name capitalised, "Anna", both in the title and inside
                // the line text.
                world.WaitFor(() => world.Screen.Contains("titleText  \"Anna\"") && world.Screen.Contains("\"I'm Anna. New school, new me... I hope.\""), "the player's line");
                // Quitting sends the progress, and the name goes with it as game_name.
                world.Host.Quit();
                world.WaitFor(() => world.Server.Requests.Any(r => r.Endpoint == "update_book_status_api.php" && r.Field("game_name") == "Anna"), "the name sent with the progress");
            }
        }

        [Fact]
        public void HotspotsOfTheCGLeadToTheirRows()
        {
            using (World world = new World())
            {
                Open(world);
                GoTo(world, 27);
                // The hotspot objects are named after the rows they lead to. Row 29's must also be
                // interactable before it is tapped.
                world.WaitFor(() => world.Find("28") != null && world.Find("29") != null && world.Find("29").GetComponent<InteractiveChoiceButton>().interactable, "the hotspots");
                world.Tap("29");
                world.WaitFor(() => world.Screen.Contains("\"A flower... is it from Ethan?\""), "the flower's row");
                Assert.Equal(29, Row);
                // Once a hotspot is chosen, both hotspots are removed.
                world.WaitFor(() => world.Find("28") == null && world.Find("29") == null, "the hotspots to go");
            }
        }

        [Fact]
        public void RelationshipBannerShowsWhileTheStoryGoesOn()
        {
            using (World world = new World())
            {
                Open(world);
                GoTo(world, 25);
                // Row 25 shows the relationship banner but does not stop: right after GoTo, the
                // story is already at row 26.
                Assert.Equal(26, Row);
                world.WaitFor(() => world.Screen.Contains("\"Ethan will remember that.\"") && world.Screen.Contains("\"After class, Ethan left something on my desk.\""), "the banner over the next line");
                // After 6.5 seconds the banner is gone and the story is still at row 26, since the
                // banner never held it.
                world.Wait(6.5f);
                Assert.Null(world.Find(Panel + "RelationshipDialog/banner"));
                Assert.Equal(26, Row);
                // A notice that comes while the last one slides away stays up.
                GoTo(world, 25);
                world.Wait(6.1f);
                GoTo(world, 25);
                world.Wait(1);
                Assert.NotNull(world.Find(Panel + "RelationshipDialog/banner"));
            }
        }

        [Fact]
        public void FirstCompletionRewardsAndTheShelfOpensTheNextChapter()
        {
            using (World world = new World())
            {
                Open(world);
                GoTo(world, 27);
                world.WaitFor(() => world.Find("28") != null && world.Find("28").GetComponent<InteractiveChoiceButton>().interactable, "the hotspots");
                world.Tap("28");
                // Row 28 holds the note; tapping past it ends the chapter and opens the complete
                // dialog.
                world.WaitFor(() => Row == 28, "the note's row");
                TapOn(world, "ChatDialogSystem");
                world.WaitFor(() => world.Screen.Contains("\"Chapter 1 complete!\""), "the complete dialog");
                world.TapWhenReady("CompleteCanvas/completeDialog/messageBox/nextButton");
                // Next shows an interstitial ad before the reward dialog, and the test checks this
                // through the log line the ad call writes.
                Assert.Contains("[GoogleMobileAds] interstitial Show ca-app", world.Log);
                world.TapWhenReady("CompleteCanvas/rewardDialog/collectButton");
                OnShelf(world);
                // Exactly one book_complete request is sent. It carries the book, the chapter and
                // a reward of 10.
                RecordedRequest complete = world.Server.Requests.Single(r => r.Field("action_type") == "book_complete");
                Assert.Equal(("1", "1", "10"), (complete.Field("book_id"), complete.Field("chapter_id"), complete.Field("price")));
                Assert.Equal(1, world.Account.FindStatus(1, 1).is_completed_chapter);
                // The shelf shows 30 gems: the starting 20 plus the reward of 10.
                Assert.Equal("30", world.Text("Canvas/GamePlayCurrencyBar/gemText"));
                world.TapWhenReady("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_2");
                world.WaitFor(() => world.Screen.Contains("chapterNumber  \"Chapter 2 of 3\""), "the book at chapter 2");
                world.TapWhenReady("Canvas/BookSystemDialog/PlayButton");
                // Chapter 2 opens at the row the note's SAVE_ key stored.
                world.WaitFor(() => world.Scene == "GamePlayScene" && world.Screen.Contains("You found my note? The festival is next week.\""), "chapter 2", 60);
                Assert.Equal(20, Row);

                // Chapter 2 resumed on the next start and finished: the book goes on to chapter 3.
                world.Restart();
                // After Restart, the app reopens chapter 2 at its saved row by itself.
                world.WaitFor(() => world.Scene == "GamePlayScene" && world.Screen.Contains("You found my note? The festival is next week.\""), "chapter 2 resumed", 60);
                // Row 7 of chapter 2 ends the chapter, so the complete dialog follows.
                GoTo(world, 7);
                world.TapWhenReady("CompleteCanvas/completeDialog/messageBox/nextButton");
                world.TapWhenReady("CompleteCanvas/rewardDialog/collectButton");
                OnShelf(world);
                // Single here requires the recorded requests to hold one book_complete after
                // Restart, so chapter 1's completion from before the restart is not in the list.
                Assert.Equal("2", world.Server.Requests.Single(r => r.Field("action_type") == "book_complete").Field("chapter_id"));
                world.TapWhenReady("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_3");
                world.WaitFor(() => world.Screen.Contains("chapterNumber  \"Chapter 3 of 3\""), "the book at chapter 3");
            }
        }

        [Fact]
        public void WatchingTheVideoSendsTheExtraReward()
        {
            using (World world = new World())
            {
                Open(world);
                OpenReward(world);
                world.TapWhenReady("CompleteCanvas/rewardDialog/watchButton");
                OnShelf(world);
                // The video sends one spend request, carrying the extra reward of 20.
                RecordedRequest extra = world.Server.Requests.Single(r => r.Endpoint == "update_user_action_api.php");
                Assert.Equal(("book_complete_extra_reward", "20"), (extra.Field("action_type"), extra.Field("price")));
                // 40 gems on the shelf: the starting 20 plus the extra 20.
                Assert.Equal("40", world.Text("Canvas/GamePlayCurrencyBar/gemText"));
            }
        }

        [Fact]
        public void CompletionFailingAtTheServerWarnsAndOkRetries()
        {
            using (World world = new World())
            {
                Open(world);
                OpenReward(world);
                // The server URL is saved so it can be put back once the failure has been seen.
                string server = GameData.GAME_SERVER_URL;
                // A loopback address on port 1 makes the completion request fail before it reaches
                // the server, which is why it is not in the recorded list.
                GameData.GAME_SERVER_URL = "http://127.0.0.1:1";
                world.TapWhenReady("CompleteCanvas/rewardDialog/collectButton");
                world.WaitFor(() => world.CanTap("DialogCanvas/WarningDialog/warningDialogOKButton"), "the network warning");
                // The network warning must not be left under a loading spinner.
                Assert.Null(world.Find("LoadingCanvas/loadingObj/loadingImage"));
                GameData.GAME_SERVER_URL = server;
                string userId = PlayerPrefs.GetString(GameData.GAME_DATA_USER_ID_KEY);
                // The URL is back but the user id is not known to the server, so the retry reaches
                // it and gets an answer other than "200". The test counts any such answer as
                // "102".
                PlayerPrefs.SetString(GameData.GAME_DATA_USER_ID_KEY, "unknown");
                world.Tap("DialogCanvas/WarningDialog/warningDialogOKButton");
                // The failed answer brings the warning back, and the player stays in the chapter
                // scene.
                world.WaitFor(() => world.Server.Requests.Any(r => r.Field("action_type") == "book_complete") && world.CanTap("DialogCanvas/WarningDialog/warningDialogOKButton"), "the warning");
                Assert.Equal("GamePlayScene", world.Scene);
                PlayerPrefs.SetString(GameData.GAME_DATA_USER_ID_KEY, userId);
                world.TapWhenReady("DialogCanvas/WarningDialog/warningDialogOKButton");
                OnShelf(world);
                // Only the two requests that reached the server are recorded, in order: the
                // refused one, then the accepted one.
                Assert.Equal(new[] { "102", "200" }, world.Server.Requests.Where(r => r.Field("action_type") == "book_complete").Select(r => r.Answer.Contains("\"200\"") ? "200" : "102"));
                // The server counts one completion even though the request was sent twice.
                Assert.Equal(1, world.Account.FindStatus(1, 1).complete_count);
            }
        }

        [Fact]
        public void ReplaySpendsAKeyAndRestartsFromTheFirstRow()
        {
            using (World world = new World())
            {
                Open(world);
                GoTo(world, 30);
                // Row 30 ends the chapter, and replay is pressed on the complete dialog.
                world.TapWhenReady("CompleteCanvas/completeDialog/messageBox/replayButton");
                world.WaitFor(() => Row == 1 && world.Screen.Contains("\"" + FirstLine + "\""), "the first row again");
                Assert.Contains("\"200\"", world.Server.Requests.Single(r => r.Field("action_type") == "chapter_reset").Answer);
                // One key is spent by chapter_reset, leaving 4 on both the bar and the server
                // account.
                Assert.Equal("4", world.Text("GameCanvas/GamePlayCurrencyBar/keyText"));
                Assert.Equal(4, world.Account.KeyCount);
            }
        }

        [Fact]
        public void ReplayWithoutKeysOpensTheShortageOffer()
        {
            using (World world = new World())
            {
                Open(world);
                GoTo(world, 30);
                // The keys are zeroed on the server account, so the refusal comes from the
                // server's answer.
                world.Account.KeyCount = 0;
                world.TapWhenReady("CompleteCanvas/completeDialog/messageBox/replayButton");
                world.WaitFor(() => world.Screen.Contains("\"Not enough hearts\""), "the shortage offer");
                // The story stays at row 30 with the complete dialog still open behind the offer.
                Assert.Equal(30, Row);
                Assert.Contains("\"Chapter 1 complete!\"", world.Screen);
            }
        }

        [Fact]
        public void BackAsksFirstSavesTheRowAndPlayResumesThere()
        {
            using (World world = new World())
            {
                Open(world);
                GoTo(world, 9);
                string home = "GameCanvas/GamePlayCurrencyBar/homeBtn";
                world.TapWhenReady(home);
                // The negative button of the confirm dialog keeps the player in the chapter. Two
                // seconds later, neither the scene nor the row has changed.
                world.TapWhenReady("DialogCanvas/functionDialogObj(Clone)/functionDialogNegativeButton");
                world.Wait(2);
                Assert.Equal(("GamePlayScene", 9), (world.Scene, Row));
                world.TapWhenReady(home);
                world.TapWhenReady("DialogCanvas/functionDialogObj(Clone)/functionDialogPositiveButton");
                OnShelf(world);
                // Leaving sends the current row, 9, as chapter_index.
                world.WaitFor(() => world.Server.Requests.Any(r => r.Endpoint == "update_book_status_api.php" && r.Field("chapter_index") == "9"), "the row sent to the server");
                world.TapWhenReady("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_1");
                world.WaitFor(() => world.Screen.Contains("\"Resume story\""), "the book dialog");
                world.TapWhenReady("Canvas/BookSystemDialog/PlayButton");
                world.WaitFor(() => world.Scene == "GamePlayScene" && world.Screen.Contains("? Welcome to Maple High!\""), "the saved row", 60);
                Assert.Equal(9, Row);
                // Resuming does not send book_start.
                Assert.DoesNotContain(world.Server.Requests, r => r.Field("action_type") == "book_start");
            }
        }

        [Fact]
        public void ChapterLeftMidwayResumesAtItsRowOnTheNextStart()
        {
            using (World world = new World())
            {
                Open(world);
                GoTo(world, 9);
                // Restart with no tap on home: the row must be saved anyway, and the next start
                // resumes at it.
                world.Restart();
                world.WaitFor(() => world.Scene == "GamePlayScene" && world.Screen.Contains("? Welcome to Maple High!\""), "the saved row", 60);
                Assert.Equal(9, Row);
            }
        }

        [Fact]
        public void SettingsMusicToggleFadesTheChapterMusicOutAndBack()
        {
            using (World world = new World())
            {
                Open(world);
                // Row 7 starts the chapter music. The 4.5 second waits give each fade time to
                // finish.
                GoTo(world, 7);
                world.Wait(4.5f);
                // Single requires exactly one playing source, which the volume checks then follow.
                AudioSource music = BGMusicHandler.Instance.gameObject.GetComponentsInChildren<AudioSource>().Single(s => s.isPlaying);
                Assert.Equal(1f, music.volume);
                world.TapWhenReady("GameCanvas/GamePlayCurrencyBar/settingBtn");
                // The first tap turns music off and the volume fades to 0; the second tap brings
                // it back to 1.
                world.TapWhenReady("GameCanvas/SettingDialog/BGMButton");
                world.Wait(4.5f);
                Assert.Equal(0f, music.volume);
                world.Tap("GameCanvas/SettingDialog/BGMButton");
                world.Wait(4.5f);
                Assert.Equal(1f, music.volume);
                // The music setting is stored in PlayerPrefs as the string "true".
                Assert.Equal("true", PlayerPrefs.GetString(GameData.GAME_DATA_PLAY_MUSIC_KEY, ""));
            }
        }

        // ---- helpers ----------------------------------------------------------------------------

        static int Row => DialogController.Instance.GetCurrectDesID();

        /// <summary>Edits chapter 1's script in the copied data: each pair replaces a piece of its text.</summary>
        static System.Action<string> ChapterOne(params string[] replacements) => data =>
        {
            // The script file lives in the copy of the data handed to the action, so the edit
            // affects only the World it is passed to.
            string path = Path.Combine(data, "bundles/book_1.en/Chapter 1.json");
            string script = File.ReadAllText(path);
            // The strings are read in pairs, each text followed by its replacement. With an odd
            // count, the last read runs past the end of the array.
            for (int i = 0; i < replacements.Length; i += 2)
            {
                // The guard makes a pattern that no longer matches fail the test, instead of
                // leaving the script unchanged.
                Assert.Contains(replacements[i], script);
                // Replace edits every occurrence, and later pairs see the text earlier pairs
                // produced.
                script = script.Replace(replacements[i], replacements[i + 1]);
            }
            File.WriteAllText(path, script);
        };

        /// <summary>
        /// The transition material's _Cutoff is read straight from the shader. The tests treat 1 as
        /// a covered screen and 0 as a clear one.
        /// </summary>
        static float Cutoff => DialogController.Instance.Effect.TransitionMaterial.GetFloat("_Cutoff");

        /// <summary>A first launch, up to chapter 1's first line.</summary>
        static void Open(World world)
        {
            // The first launch runs through its opening dialogs, then waits up to 60 for the scene
            // and the first line.
            world.PassFirstLaunchDialogs();
            world.WaitFor(() => world.Scene == "GamePlayScene" && world.Screen.Contains("\"" + FirstLine + "\""), "chapter 1", 60);
        }

        static void GoTo(World world, int desId)
        {
            // GoToActionByID starts the jump. The single Step lets its first effects happen, so a
            // row that does not stop is already passed when GoTo returns, as with 25 becoming 26.
            DialogController.Instance.GoToActionByID(desId);
            EngineHost.Step();
        }

        /// <summary>Taps the dialog's tap area until the story moves to another row.</summary>
        static void TapOn(World world, string dialog)
        {
            // The row is read before tapping. Each poll taps once and stops as soon as the row
            // differs, so taps made while a line is still showing are simply repeated.
            int row = Row;
            world.WaitFor(() => { world.Host.Tap(Panel + dialog + "/tapArea"); return Row != row; }, "a tap on " + dialog + " to go on");
        }

        static TextChoiceButton FindChoice(World world, string text)
        {
            // All root objects are searched, and the first button whose content text matches is
            // returned; null means none is showing.
            return EngineHost.Roots().SelectMany(r => r.GetComponentsInChildren<TextChoiceButton>()).FirstOrDefault(b => b.contentText.text == text);
        }

        static TextChoiceButton WaitForChoice(World world, string text)
        {
            // A button counts as ready only when Selectable.IsInteractable is true: its own flag
            // is on and no enabled CanvasGroup on it or above it has interactable off.
            world.WaitFor(() => FindChoice(world, text) != null && FindChoice(world, text).GetComponent<Button>().IsInteractable(), "the choice " + text);
            return FindChoice(world, text);
        }

        static TextChoiceButton PaidChoice(World world)
        {
            // Row 15 holds the paid photo choice; the jump re-shows it even after it has been
            // bought.
            GoTo(world, 15);
            return WaitForChoice(world, "Send her a photo of Ethan");
        }

        /// <summary>A tap on a choice button (several share a name, so it is pressed directly).</summary>
        static void Press(World world, ChoiceButton choice)
        {
            // Before the press, the button must be interactable and reachable on screen; otherwise
            // the failure message includes the whole screen dump.
            Button button = choice.GetComponent<Button>();
            Assert.True(button.IsInteractable() && Display.Reachable(button.transform), "cannot press " + choice.name + "\n" + world.Screen);
            // Invoke calls the listeners present when it starts, in the order they were added. The
            // Step after it lets their results happen before the caller asserts.
            button.onClick.Invoke();
            EngineHost.Step();
        }

        /// <summary>
        /// Returns the name of the image's sprite, or null when it has none.
        /// </summary>
        static string Sprite(World world, string path) => world.Find(path).GetComponent<Image>().sprite?.name;

        static void OpenReward(World world)
        {
            // Row 30 ends chapter 1. Next opens the reward dialog, and the helper returns once
            // collect can be tapped.
            GoTo(world, 30);
            world.TapWhenReady("CompleteCanvas/completeDialog/messageBox/nextButton");
            world.WaitFor(() => world.CanTap("CompleteCanvas/rewardDialog/collectButton"), "the reward dialog");
        }

        static void OnShelf(World world)
        {
            // The shelf counts as shown only in MainScene, with its content object present and
            // holding at least one child, so a shelf still filling does not pass.
            world.WaitFor(() => world.Scene == "MainScene" && world.Find("Canvas/BookShelf/Content") != null && world.Find("Canvas/BookShelf/Content").transform.childCount > 0, "the book shelf", 60);
        }
    }
}
