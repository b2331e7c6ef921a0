// The rules the other tests rest on, through the game's own classes: event dispatch, per-book and
// per-chapter PlayerPrefs keys, a callback gated by a tween, and GameData's bookkeeping.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameRulesTests
    {
        [Fact]
        public void EventCenterFinishesARaiseOverTheObserversItStartedWith()
        {
            // A fresh GUID makes the event name unique, so no observer registered elsewhere under
            // the same name is triggered by the raises below.
            string name = "Test." + Guid.NewGuid();
            List<string> calls = new List<string>();
            object owner = new object();
            object otherSender = new object();
            Action<object, object> second = (s, e) => calls.Add("second");
            Action<object, object> added = (s, e) => calls.Add("added");
            // While a raise is running, this handler removes second and adds added. The two raises
            // below show that neither change applies until the next raise.
            Action<object, object> first = (s, e) =>
            {
                calls.Add("first");
                owner.RemoveObserver(second, name);
                owner.AddObserver(added, name);
            };
            // AddObserver is called with the name before the action and with the action before the
            // name. Both orders register for the same event.
            owner.AddObserver(name, first);
            owner.AddObserver(second, name);
            // The third argument, owner, limits this observer to raises sent by owner. It is
            // skipped when otherSender raises and runs when owner raises. In the second expected
            // list it comes before first.
            owner.AddObserver(name, (s, e) => calls.Add("from owner only"), owner);

            // First raise: second still runs although first removed it during this raise, and
            // added does not run yet. So the raise goes over the observers it started with.
            otherSender.RaiseEvent(name);
            Assert.Equal(new[] { "first", "second" }, calls);
            calls.Clear();
            // Second raise: second is gone, and added, which was registered during the first
            // raise, now runs. It appears only once, although first adds it again during this
            // raise.
            owner.RaiseEvent(name);
            Assert.Equal(new[] { "from owner only", "first", "added" }, calls);
        }

        [Fact]
        public void RowKeysAreKeptPerChapterAndOtherKeysPerBook()
        {
            using (World world = new World())
            {
                // Both row keys are saved with book 3 and chapter 2. The raw PlayerPrefs reads
                // below show that they are stored under the prefix "book_3_chapter_2_".
                GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "12", 3, 2);
                GamePlayerPrefs.savePlayerData(GameData.ACTION_LOAD_ROW_BY_KEY, "40", 3, 2);
                GamePlayerPrefs.savePlayerData(GameData.GET_PLAYER_NAME_KEY, "Ann", 3, 2);
                Assert.Equal("12", PlayerPrefs.GetString("book_3_chapter_2_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, ""));
                Assert.Equal("40", PlayerPrefs.GetString("book_3_chapter_2_" + GameData.ACTION_LOAD_ROW_BY_KEY, ""));
                // The player name saved with chapter 2 reads back with chapter 9, so that key is
                // shared by every chapter of the book. The current-row key for chapter 9 reads
                // empty because it is kept per chapter.
                Assert.Equal("Ann", GamePlayerPrefs.loadPlayerData(GameData.GET_PLAYER_NAME_KEY, 3, 9));
                Assert.Equal("", GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, 3, 9));
            }
        }

        [Fact]
        public void LanguageIsStoredOnlyAfterThePanelHasFadedOut()
        {
            using (World world = new World())
            {
                // The tap starts the panel's fade-out. The language is still unset at the tap and
                // 0.3 s later, and is "en" by 0.5 s, so it is written only once the fade has
                // finished.
                world.TapWhenReady("Canvas/LanguageSelect/EnglishButton");
                Assert.Equal("", PlayerPrefs.GetString(GameData.GAME_DATA_LANGUAGE_KEY, ""));
                world.Wait(0.3f);
                Assert.Equal("", PlayerPrefs.GetString(GameData.GAME_DATA_LANGUAGE_KEY, ""));
                world.Wait(0.2f);
                Assert.Equal("en", PlayerPrefs.GetString(GameData.GAME_DATA_LANGUAGE_KEY, ""));
            }
        }

        [Fact]
        public void GameDataKeepsPaidActionsCurrencyAndProgress()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                GameData data = GameData.getInstance();
                // Paid actions are looked up under the book and chapter set here.
                GameData.bookMasterData = new BookShelfData.Book { book_id = 1 };
                GameData.selectedChapterID = 2;
                Assert.False(data.getPaidActionByKey("text_choice", "row_5_choice_1"));
                // Recording the choice under chapter 2 makes it paid there. After switching to
                // chapter 1, the same type and key read unpaid, so paid actions are kept per
                // chapter.
                data.addNewActionToAccountData("text_choice", "row_5_choice_1", 3);
                Assert.True(data.getPaidActionByKey("text_choice", "row_5_choice_1"));
                GameData.selectedChapterID = 1;
                Assert.False(data.getPaidActionByKey("text_choice", "row_5_choice_1"));

                // Removing 6 keys from a balance of 5 fails and leaves the balance at 5. Removing
                // 2 succeeds, and the currency bar then shows 3.
                Assert.False(data.removeUserKeyData(6));
                Assert.Equal(5, data.getUserKey());
                Assert.True(data.removeUserKeyData(2));
                Assert.Equal("3", world.Text("Canvas/GamePlayCurrencyBar/keyText"));

                Assert.False(data.NeedToResume());
                // SaveCurrentProgress(1, 2, 14) writes row 14 under book 1 chapter 2 and sets the
                // current book and chapter keys. MarkForResume and UnmarkForResume turn
                // NeedToResume on and off.
                data.SaveCurrentProgress(1, 2, 14);
                data.MarkForResume();
                Assert.True(data.NeedToResume());
                Assert.Equal("14", GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, 1, 2));
                Assert.Equal("1", PlayerPrefs.GetString(GameData.GAME_DATA_CURRENT_BOOK_KEY, ""));
                Assert.Equal("2", PlayerPrefs.GetString(GameData.GAME_DATA_CURRENT_CHAPTER_KEY, ""));
                // The short wait gives the progress time to reach the server's account record,
                // whose chapter_index then reads 14.
                world.Wait(0.1f);
                Assert.Equal(14, world.Account.FindStatus(1, 2).chapter_index);
                data.UnmarkForResume();
                Assert.False(data.NeedToResume());
            }
        }
    }
}
