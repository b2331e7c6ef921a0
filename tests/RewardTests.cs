// Rewards, offers and shop: daily reward, hearts popup, shortage offer, shop purchase, ads and the
// back-press reaction on the shelf.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RewardTests
    {
        /// <summary>
        /// Path prefixes. Tests append child names to them.
        /// </summary>
        const string Bar = "Canvas/GamePlayCurrencyBar/";
        const string Gift = "Canvas/DailyRewardButton/giftButton";
        const string Confirm = "Canvas/ConfirmAdsDialog/";
        const string Reward = "Canvas/DailyRewardDialog/";

        [Fact]
        public void DailyRewardGivesHeartsAfterTheAdAndNothingWhenTheAdIsClosed()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // On the shelf the gift button is shown with its intro animation.
                Assert.Contains(Gift + "  [button] anim=present_intro", world.Screen);
                world.Tap(Gift);
                world.WaitFor(() => world.CanTap(Confirm + "WatchButton"), "the watch-an-ad popup");
                // noRemindToggle is tapped before Watch. On the third gift tap below, the watch
                // popup no longer appears and the ad plays directly.
                world.Tap(Confirm + "noRemindToggle");
                world.Tap(Confirm + "WatchButton");
                world.WaitFor(() => world.CanTap(Reward + "CollectButton"), "the reward popup");
                // The watched ad offers 2 hearts.
                Assert.Equal("x 2", world.Text(Reward + "amountLabel"));
                string server = GameData.GAME_SERVER_URL;
                // The collect call goes to port 1 on the local machine and gets the network
                // warning. No loading image is left on screen.
                GameData.GAME_SERVER_URL = "http://127.0.0.1:1";
                world.Tap(Reward + "CollectButton");
                world.WaitFor(() => world.CanTap("DialogCanvas/WarningDialog/warningDialogOKButton"), "the network warning");
                Assert.Null(world.Find("LoadingCanvas/loadingObj/loadingImage"));
                // The real address is restored before OK, so the retry succeeds: the bar goes from
                // 5 to 7 and the account records DailyRewardTimes as 2.
                GameData.GAME_SERVER_URL = server;
                world.Tap("DialogCanvas/WarningDialog/warningDialogOKButton");
                world.WaitFor(() => world.Text(Bar + "keyText") == "7", "the hearts on the bar");
                Assert.Equal(7, world.Account.KeyCount);
                Assert.Equal(2, world.Account.DailyRewardTimes);
                world.WaitFor(() => !world.Shows(Reward + "CollectButton"), "the reward popup to close");

                // The ad now closes without a reward. No reward popup shows, and
                // update_daily_reward has still been requested only once in the whole test.
                GoogleMobileAds.Api.RewardBasedVideoAd.StandInGrantsReward = false;
                world.TapWhenReady(Gift);
                world.WaitFor(() => world.CanTap(Confirm + "WatchButton"), "the watch-an-ad popup again");
                world.Tap(Confirm + "noRemindToggle");
                world.Tap(Confirm + "WatchButton");
                world.Wait(2);
                Assert.False(world.Shows(Reward + "CollectButton"));
                Assert.Equal(1, world.Server.Requests.Count(r => r.Endpoint == "update_daily_reward_api.php"));

                world.TapWhenReady(Gift);
                world.Wait(1);
                Assert.False(world.Shows(Confirm + "WatchButton"));
                // Splitting on the log text gives one more part than there are matches, so 3 parts
                // mean the ad without a reward was shown twice: here and on the second gift tap.
                Assert.Equal(2, world.Log.Split("rewarded video Show (no reward)").Length - 1);
            }
        }

        [Fact]
        public void FirstLoginHeartsAndHeartsRecoveredWhileAwayShowTheHeartsPopup()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // A first-login account shows the hearts popup on relaunch. Collecting raises the
                // bar from 5 to 7 and clears IsFirstLogin on the account.
                world.Account.IsFirstLogin = true;
                world.RelaunchToShelf();
                world.WaitFor(() => world.CanTap("Canvas/HeartRecoverDialog/CollectButton"), "the hearts popup");
                world.Tap("Canvas/HeartRecoverDialog/CollectButton");
                world.WaitFor(() => world.Text(Bar + "keyText") == "7", "the hearts on the bar");
                Assert.False(world.Account.IsFirstLogin);
                world.WaitFor(() => !world.Shows("Canvas/HeartRecoverDialog/CollectButton"), "the popup to close");

                // With 3 keys and a free key due during the pause, the bar shows 4 before and
                // after collecting, so collecting here only closes the popup.
                world.Account.KeyCount = 3;
                world.RelaunchToShelf();
                Host_PauseAndResumeAfterAFreeKey(world);
                world.WaitFor(() => world.CanTap("Canvas/HeartRecoverDialog/CollectButton"), "the hearts recovered popup");
                Assert.Equal("4", world.Text(Bar + "keyText"));
                world.Tap("Canvas/HeartRecoverDialog/CollectButton");
                world.WaitFor(() => !world.Shows("Canvas/HeartRecoverDialog/CollectButton"), "the popup to close");
                Assert.Equal("4", world.Text(Bar + "keyText"));
            }
        }

        /// <summary>
        /// Pauses the host, then sets the next free key time to one second ago both in GameData and
        /// on the server account before resuming. This way the key is due when the game comes back.
        /// </summary>
        static void Host_PauseAndResumeAfterAFreeKey(World world)
        {
            world.Host.Run("pause");
            GameData.nextFreeKeyTime = DateTime.UtcNow.AddSeconds(-1);
            world.Account.FreeKeyDate = GameData.nextFreeKeyTime;
            world.Host.Run("resume");
        }

        [Fact]
        public void ShortageOfferShowsTheComboUntilItEndsThenSingleOffers()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // With zero keys, Play opens the shortage offer instead of the chapter. The scene
                // stays MainScene and no row is saved for book 1 chapter 1.
                world.Account.KeyCount = 0;
                world.TapWhenReady("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_1");
                world.TapWhenReady("Canvas/BookSystemDialog/PlayButton");
                world.WaitFor(() => world.Shows("Canvas/OfferPopup/noKeyText"), "the shortage offer");
                world.Wait(0.1f);
                Assert.Equal("MainScene", world.Scene);
                Assert.Equal("", PlayerPrefs.GetString("book_1_chapter_1_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, ""));
                // The pattern accepts any seconds from 50 to 59, so a few seconds between opening
                // the offer and reading the timer do not fail the check.
                Assert.Matches("^6d23h59m5[0-9]s left$", world.Text("Canvas/OfferPopup/ComboOffer/timerText"));
                Assert.True(world.Shows("Canvas/OfferPopup/ComboOffer/comboOffer"));
                world.Tap("Canvas/OfferPopup/CloseButton");
                world.WaitFor(() => !world.Shows("Canvas/OfferPopup/noKeyText"), "the offer to close");

                // An expiry one second in the past ends the combo. The next shortage shows the
                // single key offer without it.
                PlayerPrefs.SetString(GameData.GAME_DATA_FIRST_TIME_COMBO_EXPIRETIME_KEY, DateTime.UtcNow.AddSeconds(-1).ToString());
                world.TapWhenReady("Canvas/BookSystemDialog/PlayButton");
                world.WaitFor(() => world.Shows("Canvas/OfferPopup/KeyOffer"), "the single key offer");
                Assert.False(world.Shows("Canvas/OfferPopup/ComboOffer"));
                world.Tap("Canvas/OfferPopup/MoreOffersButton");
                world.WaitFor(() => world.CanTap("Canvas/IAPDialog/offers/bookmarkBtnPrefab_1"), "the shop");
            }
        }

        [Fact]
        public void ShopPurchaseIsUnpaidUntilTheStoreSaysPaidThenTheReceiptAddsKeys()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                world.TapWhenReady(Bar + "shopBtn");
                world.WaitFor(() => world.CanTap("Canvas/IAPDialog/offers/bookmarkBtnPrefab_1"), "the shop");
                // The shelf banner is hidden while the shop is open.
                Assert.False(world.Shows("Canvas/BookShelf/Banner/bannerImage"));
                Assert.Equal("$0.99", world.Text("Canvas/IAPDialog/offers/bookmarkBtnPrefab_1/priceBG/TextMeshPro Text"));
                // Before the store is set to answer paid, the purchase fails, the log records
                // OnPurchaseFailed, and the keys stay at 5.
                world.Tap("Canvas/IAPDialog/offers/bookmarkBtnPrefab_1");
                world.Wait(1);
                Assert.Contains("OnPurchaseFailed", world.Log);
                Assert.Equal("5", world.Text(Bar + "keyText"));

                // Once the store answers paid, the purchase adds keys, from 5 to 10. The account
                // records exactly one receipt and a success dialog shows.
                UnityEngine.Purchasing.UnityPurchasing.StandInAnswersPaid = true;
                world.Tap("Canvas/IAPDialog/offers/bookmarkBtnPrefab_1");
                world.WaitFor(() => world.Text(Bar + "keyText") == "10", "the bought keys");
                Assert.Single(world.Account.Receipts);
                Assert.Equal("Payment Success!", world.Text("DialogCanvas/WarningDialog/warningMessageBox/titleMessage"));

                world.TapWhenReady("DialogCanvas/WarningDialog/warningDialogOKButton");
                world.Wait(1);
                // After the dialog closes, home goes back to the shelf, where the banner can be
                // tapped again.
                world.Tap(Bar + "homeBtn");
                world.WaitFor(() => world.CanTap("Canvas/BookShelf/Banner/bannerImage"), "the shelf after back");
            }
        }

        [Fact]
        public void GiftBoxAppearsAfterAFinishedFirstChapterAndOpensTheShop()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                Assert.False(world.Shows("Canvas/GiftBox/giftboxButton"));
                // After book 1 chapter 1 is completed once on the server, the relaunch shows the
                // gift box, and tapping it opens the shop.
                world.Account.GetOrAddStatus(1, 1).complete_count = 1;
                world.RelaunchToShelf();
                world.TapWhenReady("Canvas/GiftBox/giftboxButton");
                world.WaitFor(() => world.CanTap("Canvas/IAPDialog/offers/keyBtnPrefab_1"), "the shop");
            }
        }

        [Fact]
        public void BannerHidesWhileTheGameIsPaused()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // Opening settings logs the banner as hidden, and closing them logs it shown
                // again.
                world.TapWhenReady(Bar + "settingBtn");
                world.Wait(0.5f);
                Assert.Contains("[GoogleMobileAds] banner Hide", world.Log);
                world.TapWhenReady("Canvas/SettingDialog/CloseButton");
                world.Wait(0.5f);
                Assert.Contains("[GoogleMobileAds] banner Show", world.Log);
            }
        }

        [Fact]
        public void EachPaidChapterStartShowsAnInterstitial()
        {
            string books = "Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/";
            // The book list is rewritten so that the book matching "released_chapter": 0 with 2
            // total chapters has one released chapter.
            using (World world = new World(data => File.WriteAllText(Path.Combine(data, "book_list.json"),
                File.ReadAllText(Path.Combine(data, "book_list.json")).Replace("\"released_chapter\": 0, \"total_chapter\": 2", "\"released_chapter\": 1, \"total_chapter\": 2"))))
            {
                world.ReturningPlayerToShelf();
                world.TapWhenReady(books + "bk_1_chp_1");
                world.TapWhenReady("Canvas/BookSystemDialog/PlayButton");
                // Leaving chapter play through home needs the confirm dialog's positive button
                // before the shelf is reached.
                world.TapWhenReady("GameCanvas/GamePlayCurrencyBar/homeBtn", 60);
                world.TapWhenReady("DialogCanvas/functionDialogObj(Clone)/functionDialogPositiveButton");
                world.TapWhenReady(books + "bk_2_chp_1", 60);
                world.TapWhenReady("Canvas/BookSystemDialog/PlayButton");
                // Two book_start actions are awaited, and the log must then hold two interstitial
                // shows: one for each chapter start.
                world.WaitFor(() => world.Server.Requests.Count(r => r.Field("action_type") == "book_start") == 2, "book 2 started");
                world.Wait(1);
                Assert.Equal(2, world.Log.Split("[GoogleMobileAds] interstitial Show ca-app").Length - 1);
            }
        }

        [Fact]
        public void TenBackPressesOnTheShelfMakeLeoSpeakHisLinesInTurn()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // Nine home presses on the shelf show no message.
                for (int i = 0; i < 9; i++)
                {
                    world.Tap(Bar + "homeBtn");
                }
                Assert.False(world.Shows("Canvas/leo/message/contentText"));
                // The tenth press makes the character show its first line with emotion_2 active.
                // Three seconds later the next line replaces it.
                world.Tap(Bar + "homeBtn");
                world.Wait(1);
                Assert.Equal("If you are curious,", world.Text("Canvas/leo/message/contentText"));
                Assert.True(world.Find("Canvas/leo/leoCharacter/emotion/emotion_2").activeSelf);
                world.Wait(3);
                Assert.Equal("Let me tell you this:", world.Text("Canvas/leo/message/contentText"));
            }
        }
    }
}
