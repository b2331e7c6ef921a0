// The book shelf: shelf, book dialog, play, reset, currency bar, settings, back and pause.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShelfTests
    {
        /// <summary>
        /// These are scene paths that World.Find, Tap and Text resolve. Books points into the
        /// cloned shelf category, so Book1 only exists once the shelf content has children, which
        /// RelaunchToShelf waits for.
        /// </summary>
        const string Books = "Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/";
        const string Book1 = Books + "bk_1_chp_1";
        const string Dialog = "Canvas/BookSystemDialog/";
        const string Bar = "Canvas/GamePlayCurrencyBar/";
        /// <summary>
        /// The bar in the chapter scene sits under GameCanvas, while Bar is the shelf's copy under
        /// Canvas. Key counts after a chapter starts are read from this one.
        /// </summary>
        const string ChapterBar = "GameCanvas/GamePlayCurrencyBar/";

        [Fact]
        public void BannerShowsTheNextBannerEachPeriodAndATapOpensItsBook()
        {
            using (World world = new World())
            {
                // ReturningPlayerToShelf launches twice, clearing the account's first-login flag
                // between launches, so the shelf under test is a plain returning launch.
                world.ReturningPlayerToShelf();
                Assert.Contains("Canvas/BookShelf/Banner/bannerImage  [button] sprite=banner_book_1", world.Screen);
                // Waiting 5.1 seconds of game time steps just past one rotation period, so the
                // second banner's sprite is the one showing.
                world.Wait(5.1f);
                Assert.Contains("Canvas/BookShelf/Banner/bannerImage  [button] sprite=banner_book_2", world.Screen);
                world.Tap("Canvas/BookShelf/Banner/bannerImage");
                world.WaitFor(() => world.CanTap(Dialog + "CloseButton"), "the book dialog");
                // Book 1 has three chapters, so "of 2" shows that the tap opened the bannered book
                // rather than book 1.
                Assert.Equal("Chapter 1 of 2", world.Text(Dialog + "chapterNumber"));
            }
            // Before the server starts, this World rewrites its own copy of book_list.json,
            // replacing the banner_list array with an empty one. The shelf must still build and
            // offer book 1 with no banners.
            using (World world = new World(data => File.WriteAllText(Path.Combine(data, "book_list.json"),
                Regex.Replace(File.ReadAllText(Path.Combine(data, "book_list.json")), "\"banner_list\": \\[[^\\]]*\\]", "\"banner_list\": []"))))
            {
                world.ReturningPlayerToShelf();
                Assert.True(world.CanTap(Book1));
            }
        }

        [Fact]
        public void RightArrowStopsAtTheLastPageOfAFinishedBook()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // All three chapters of book 1 are marked complete on the server account. The
                // client only sees this after RelaunchToShelf reloads the account.
                for (int chapter = 1; chapter <= 3; chapter++) world.Account.GetOrAddStatus(1, chapter).is_completed_chapter = 1;
                world.RelaunchToShelf();
                world.TapWhenReady(Book1);
                world.WaitFor(() => world.CanTap(Dialog + "CloseButton"), "the book dialog");
                // For a finished book the dialog opens on a book-completed page past the chapters.
                // One Previous lands on chapter 3, and Next stays disabled there too.
                Assert.True(world.Shows(Dialog + "BookCompleted"));
                Assert.False(world.CanTap(Dialog + "NextChapterButton"));
                world.Tap(Dialog + "PreviousChapterButton");
                Assert.Equal("Chapter 3 of 3", world.Text(Dialog + "chapterNumber"));
                Assert.False(world.CanTap(Dialog + "NextChapterButton"));
            }
        }

        [Fact]
        public void BookDialogOpensAtTheFirstUnfinishedChapterAndPages()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // With only chapter 1 finished, the first unfinished chapter is 2, so the dialog
                // opens there and shows its play price.
                world.Account.GetOrAddStatus(1, 1).is_completed_chapter = 1;
                world.RelaunchToShelf();
                world.TapWhenReady(Book1);
                world.WaitFor(() => world.CanTap(Dialog + "PlayButton"), "the book dialog");
                Assert.Equal("Chapter 2 of 3", world.Text(Dialog + "chapterNumber"));
                Assert.Equal("The festival is coming, and someone wants you as their partner.", world.Text(Dialog + "description"));
                Assert.True(world.Shows(Dialog + "PlayPrice"));

                world.Tap(Dialog + "NextChapterButton");
                Assert.Equal("Chapter 3 of 3", world.Text(Dialog + "chapterNumber"));
                // Chapter 3 is shown as coming soon, so it can neither be played nor paged past.
                Assert.True(world.Shows(Dialog + "ComingSoon"));
                Assert.False(world.CanTap(Dialog + "PlayButton"));
                Assert.False(world.CanTap(Dialog + "NextChapterButton"));
                world.Tap(Dialog + "PreviousChapterButton");
                world.Tap(Dialog + "PreviousChapterButton");
                // Two Previous taps go from chapter 3 to 2 to 1, and chapter 1 carries the
                // completed mark.
                Assert.True(world.Shows(Dialog + "ChapterCompleted"));

                world.Tap(Dialog + "CloseButton");
                // Closing is detected by chapterNumber no longer being reachable, not by the close
                // button disappearing.
                world.WaitFor(() => !world.Shows(Dialog + "chapterNumber"), "the dialog to close");
            }
        }

        [Fact]
        public void PlayPaysTheChapterStartThenResumesFree()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                world.TapWhenReady(Book1);
                world.TapWhenReady(Dialog + "PlayButton");
                world.WaitFor(() => world.Scene == "GamePlayScene", "the chapter");
                // A returning player starts with 5 keys, and starting chapter 1 costs one. Both
                // the server account and the chapter's own bar must read 4.
                Assert.Equal(4, world.Account.KeyCount);
                Assert.Equal("4", world.Text(ChapterBar + "keyText"));
                Assert.Contains(world.Account.Actions, a => a.action_type == "book_start" && a.book_id == 1 && a.chapter_id == 1);
                // Starting a chapter stores its current row as "0" in PlayerPrefs, under a key
                // built from book, chapter and the row key.
                Assert.Equal("0", PlayerPrefs.GetString("book_1_chapter_1_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, ""));
                Assert.Contains("[GoogleMobileAds] interstitial Show", world.Log);

                // After a relaunch the saved row makes the dialog offer ResumeStory. Playing again
                // must send no second book_start request, so no second key is spent.
                world.RelaunchToShelf();
                world.TapWhenReady(Book1);
                world.WaitFor(() => world.Shows(Dialog + "ResumeStory"), "resume");
                world.TapWhenReady(Dialog + "PlayButton");
                world.WaitFor(() => world.Scene == "GamePlayScene", "the chapter");
                Assert.Equal(1, world.Server.Requests.Count(r => r.Field("action_type") == "book_start"));
            }
        }

        [Fact]
        public void ResetChapterAndResetBookArePaidThenPlay()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                world.Account.GetOrAddStatus(1, 1).is_completed_chapter = 1;
                // Chapter 1 is completed and has a saved row of 7, so both reset options have
                // progress to clear.
                PlayerPrefs.SetString("book_1_chapter_1_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "7");
                world.RelaunchToShelf();
                world.TapWhenReady(Book1);
                world.TapWhenReady(Dialog + "ResetButton");
                world.TapWhenReady("Canvas/ResetProgressDialog/ResetBookButton");
                world.WaitFor(() => world.Scene == "GamePlayScene", "the replayed book");
                // Resetting the book sends play back to chapter 1, puts the saved row back to "0"
                // and records book_reset as the only action. Keys drop from 5 to 4.
                Assert.Equal(1, GameData.selectedChapterID);
                Assert.Equal("0", PlayerPrefs.GetString("book_1_chapter_1_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, ""));
                Assert.Equal(new[] { "book_reset" }, world.Account.Actions.Select(a => a.action_type).ToArray());
                Assert.Equal(4, world.Account.KeyCount);
                Assert.Equal("4", world.Text(ChapterBar + "keyText"));

                world.RelaunchToShelf();
                world.TapWhenReady(Book1);
                world.TapWhenReady(Dialog + "ResetButton");
                world.TapWhenReady("Canvas/ResetProgressDialog/ResetChapterButton");
                world.WaitFor(() => world.Scene == "GamePlayScene", "the replayed chapter");
                Assert.Equal("chapter_reset", world.Account.Actions.Last().action_type);
                // The chapter reset costs another key, taking the count from 4 to 3, and is logged
                // as chapter_reset.
                Assert.Equal(3, world.Account.KeyCount);
                Assert.Equal("3", world.Text(ChapterBar + "keyText"));
            }
        }

        [Fact]
        public void CurrencyBarCountsDownAndCreditsAFreeKey()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                Assert.Equal("5", world.Text(Bar + "keyText"));
                Assert.Equal("20", world.Text(Bar + "gemText"));
                // At 5 keys no countdown is shown.
                Assert.False(world.Shows(Bar + "keyTimerText"));

                world.Account.KeyCount = 3;
                world.RelaunchToShelf();
                world.Wait(1.1f);
                Assert.Equal("3", world.Text(Bar + "keyText"));
                // At 3 keys, one second after the relaunch, the timer reads just under an hour.
                // The pattern accepts 0h59m50s through 0h59m59s.
                Assert.Matches("^0h59m5[0-9]s$", world.Text(Bar + "keyTimerText"));
                // Moving the next free key time one second into the past makes the next timer tick
                // credit a key, taking 3 to 4.
                GameData.nextFreeKeyTime = DateTime.UtcNow.AddSeconds(-1);
                world.Wait(1.1f);
                Assert.Equal("4", world.Text(Bar + "keyText"));
            }
        }

        [Fact]
        public void SettingsShowTheUserStoreTogglesAndLogIn()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                world.TapWhenReady(Bar + "settingBtn");
                world.WaitFor(() => world.CanTap("Canvas/SettingDialog/CloseButton"), "the settings");
                Assert.Equal(world.Account.UserId, world.Text("Canvas/SettingDialog/userIDText"));
                world.Tap("Canvas/SettingDialog/SFXButton");
                world.Tap("Canvas/SettingDialog/BGMButton");
                // Each toggle stores its new state as the string "false" under its own PlayerPrefs
                // key.
                Assert.Equal("false", PlayerPrefs.GetString(GameData.GAME_DATA_PLAY_SOUND_KEY, ""));
                Assert.Equal("false", PlayerPrefs.GetString(GameData.GAME_DATA_PLAY_MUSIC_KEY, ""));
                world.Tap("Canvas/SettingDialog/HelpButton");
                Assert.Contains("OpenURL: https://help.game-studio.example/", world.Log);

                // This sets the user id the Facebook login will report. The World constructor
                // clears it to null for every test.
                Facebook.Unity.FB.StandInLoggedInUserId = "fb-77";
                world.Tap("Canvas/SettingDialog/FacebookButton");
                // Logging in restarts through SplashScene after saving the id locally. The account
                // only holds it once MainScene is reached again.
                world.WaitFor(() => world.Scene == "SplashScene", "the splash after logging in");
                Assert.Equal("fb-77", PlayerPrefs.GetString(GameData.GAME_DATA_FACEBOOK_ID_KEY, ""));
                world.WaitFor(() => world.Scene == "MainScene", "the shelf again");
                Assert.Equal("fb-77", world.Account.FacebookId);
            }
        }

        [Fact]
        public void BackClosesTheOpenDialogAndASystemDialogPausesTheShelf()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                world.TapWhenReady(Book1);
                // Opening the dialog raises PauseBG. Half a second later the bar's home button has
                // switched to the back sprite.
                world.WaitFor(() => world.Shows("Canvas/PauseBG"), "the pause backdrop");
                world.Wait(0.5f);
                Assert.Contains(Bar + "homeBtn  [button] sprite=btn_back", world.Screen);

                world.TapWhenReady(Dialog + "ResetButton");
                world.WaitFor(() => world.CanTap("Canvas/ResetProgressDialog/CloseButton"), "the reset popup");
                // The bar's button closes only the topmost popup, the reset dialog, and leaves the
                // book dialog open.
                world.Tap(Bar + "homeBtn");
                world.WaitFor(() => !world.Shows("Canvas/ResetProgressDialog/title"), "the popup to close");
                Assert.True(world.Shows(Dialog + "chapterNumber"));

                // The observer counts ClosedPopup events while the host's back command runs. The
                // command closes both the dialog and the backdrop, yet no ClosedPopup is raised.
                // The observer is removed before the check so nothing after the command is
                // counted.
                int closedPopups = 0;
                Action<object, object> countClosed = (sender, e) => closedPopups++;
                EventCenter.instance.AddObserver(EventNames.ClosedPopup, countClosed);
                world.Host.Run("back");
                world.WaitFor(() => !world.Shows(Dialog + "chapterNumber") && !world.Shows("Canvas/PauseBG"), "the dialog to close");
                EventCenter.instance.RemoveObserver(EventNames.ClosedPopup, countClosed);
                Assert.Equal(0, closedPopups);
                world.Wait(0.5f);
                // With no dialog open, the button has returned to the home sprite.
                Assert.Contains(Bar + "homeBtn  [button] sprite=btn_home", world.Screen);

                // A newer bar wakes before the older one goes; the backdrop still reaches the bar in use.
                GameObject older = world.Find("Canvas/GamePlayCurrencyBar");
                // The clone takes the old name so the Canvas path still resolves. Unity defers
                // Destroy to the end of the frame, so for one frame both bars exist.
                UnityEngine.Object.Instantiate(older, older.transform.parent).name = older.name;
                UnityEngine.Object.Destroy(older);
                world.TapWhenReady(Book1);
                // Tapping the backdrop of the newer bar must still close the dialog.
                world.TapWhenReady("Canvas/PauseBG");
                world.WaitFor(() => !world.Shows(Dialog + "chapterNumber"), "the dialog to close from the backdrop");
            }
        }
    }
}
