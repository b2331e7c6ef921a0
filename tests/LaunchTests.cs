// First launch and sign-in: language, EULA, login or later, server handshake, routing, session
// errors, and the start up to the shelf.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LaunchTests
    {
        const string LanguageButton = "Canvas/LanguageSelect/EnglishButton";
        const string EulaAccept = "DialogCanvas/eulaDialog/eulaDialogAcceptButton";
        const string LoginLater = "DialogCanvas/loginDialog/loginDialogLaterButton";
        const string LoginButton = "DialogCanvas/loginDialog/loginDialogLoginButton";
        /// <summary>
        /// This is a prefix. Tests append the OK button or message box path to it.
        /// </summary>
        const string Warning = "DialogCanvas/WarningDialog";

        [Fact]
        public void StartReachesTheShelfListingTheServersBooks()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                Assert.Equal("Popular", world.Text("Canvas/BookShelf/Content/BookShelfCategory(Clone)/categoryName"));
                Assert.Equal("Summer at Maple High", world.Text("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_1/bookName"));
                Assert.NotNull(world.Find("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_2_chp_1"));
                // world.Screen is a text listing of the visible UI. This line says the first
                // book's tile is a button drawn with the first book's cover sprite.
                Assert.Contains("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_1  [button] sprite=cover_book_1", world.Screen);
                // Leaving out update_book_status calls, the first six requests must come in this
                // order: the upgrade/maintenance check, token, account, config, book list, and
                // then the master bundle download.
                Assert.Equal(new[] { "force_upgrade_api.php", "get_token_api.php", "get_account_api.php", "game_config_api.php", "get_book_list_api.php", "bundles/master" },
                    world.Server.Requests.Select(r => r.Endpoint).Where(e => !e.StartsWith("update_book_status")).Take(6).ToArray());
            }
        }

        [Fact]
        public void LanguageIsAskedOnFirstOpenOnlyAndTextsMoveToTheBundle()
        {
            // Before launch, the setup callback rewrites the English language file in the master
            // bundle. This lets a book name taken from the bundle be told apart from the built-in
            // text.
            using (World world = new World(data => File.WriteAllText(Path.Combine(data, "bundles/master/language_en.json"),
                File.ReadAllText(Path.Combine(data, "bundles/master/language_en.json")).Replace("Summer at Maple High", "Maple High (bundle)"))))
            {
                // After a second with no input, the language button can be tapped and no language
                // is stored yet.
                world.Wait(1);
                Assert.True(world.CanTap(LanguageButton));
                Assert.Equal("", PlayerPrefs.GetString(GameData.GAME_DATA_LANGUAGE_KEY, ""));
                world.Tap(LanguageButton);
                // Choosing English stores "en" by the time the EULA can be accepted, and the EULA
                // title is already in English.
                world.WaitFor(() => world.CanTap(EulaAccept), "the EULA");
                Assert.Equal("en", PlayerPrefs.GetString(GameData.GAME_DATA_LANGUAGE_KEY, ""));
                Assert.Equal("Terms of Use", world.Text("DialogCanvas/eulaDialog/eulaMessageBox/titleMessage"));

                world.ReturningPlayerToShelf();
                // Once on the shelf, the language title is not shown, and the book name comes from
                // the rewritten bundle file.
                Assert.False(world.Shows("Canvas/LanguageSelect/title"));
                Assert.Equal("Maple High (bundle)", world.Text("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_1/bookName"));
            }
        }

        [Fact]
        public void EulaShowsUntilAcceptedAndReadOpensItsLink()
        {
            using (World world = new World())
            {
                world.TapWhenReady(LanguageButton);
                // Read only opens the EULA link, which the log records as an OpenURL call. It does
                // not accept the EULA.
                world.TapWhenReady("DialogCanvas/eulaDialog/eulaDialogReadButton");
                Assert.Contains("OpenURL: https://storygame.example/eula/", world.Log);

                // After the restart, the EULA accept button is tapped. This stores "true" under
                // the EULA key and leads on to the login dialog.
                world.Launch();
                world.TapWhenReady(LanguageButton);
                world.TapWhenReady(EulaAccept);
                Assert.Equal("true", PlayerPrefs.GetString(GameData.GAME_DATA_ACCEPT_EULA_KEY, ""));
                world.WaitFor(() => world.CanTap(LoginLater), "the login dialog");

                // On a launch after acceptance, the handshake starts and the EULA dialog is not
                // shown.
                world.Launch();
                world.TapWhenReady(LanguageButton);
                world.WaitFor(() => world.Server.Requests.Any(r => r.Endpoint == "get_token_api.php"), "the handshake");
                Assert.False(world.Shows("DialogCanvas/eulaDialog"));
            }
        }

        [Fact]
        public void LoginThatFailsAsksAgainAndALoggedInUserSendsTheirFacebookId()
        {
            using (World world = new World())
            {
                world.TapWhenReady(LanguageButton);
                world.TapWhenReady(EulaAccept);
                // No logged-in user id has been set for this first attempt, so it fails. After a
                // second the login button can be tapped again, and the handshake has not started.
                world.TapWhenReady(LoginButton);
                world.Wait(1);
                Assert.True(world.CanTap(LoginButton));
                Assert.DoesNotContain(world.Server.Requests, r => r.Endpoint == "force_upgrade_api.php");

                // With a user id set, login goes through, and the account request sends that id in
                // its facebook_id field.
                Facebook.Unity.FB.StandInLoggedInUserId = "fb-1234";
                world.Tap(LoginButton);
                world.WaitFor(() => world.Server.Requests.Any(r => r.Endpoint == "get_account_api.php"), "the account request");
                Assert.Equal("fb-1234", world.Server.Requests.First(r => r.Endpoint == "get_account_api.php").Field("facebook_id"));
            }
        }

        [Fact]
        public void LaterGoesThroughTheHandshakeWithTheLoadingBar()
        {
            using (World world = new World())
            {
                world.PassFirstLaunchDialogs();
                // After the first-launch dialogs, the handshake reaches the master bundle download
                // while the loading text is on screen.
                world.WaitFor(() => world.Server.Requests.Any(r => r.Endpoint == "bundles/master"), "the master bundle");
                world.Wait(0.5f);
                Assert.Contains("Loading", world.Text("LoadingCanvas/loadingObj/progressText"));
                // By then the server's user id is stored locally, the account's 5 keys and 20 gems
                // are loaded, and chapterCompleteReward is 10.
                Assert.Equal(world.Account.UserId, PlayerPrefs.GetString(GameData.GAME_DATA_USER_ID_KEY, ""));
                Assert.Equal(5, GameData.getInstance().getUserKey());
                Assert.Equal(20, GameData.getInstance().getUserGem());
                Assert.Equal(10, GameData.chapterCompleteReward);
            }
        }

        [Fact]
        public void HandshakeSendsLocalProgressOnceThenTakesTheServersRowsAndLook()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // Clearing the send-row key and storing book 1, chapter 2, row 6 as current
                // progress gives the next relaunch local progress to send.
                PlayerPrefs.SetString(GameData.GAME_DATA_SEND_ROW_DATA_TO_SERVER_KEY, "");
                PlayerPrefs.SetString(GameData.GAME_DATA_CURRENT_BOOK_KEY, "1");
                PlayerPrefs.SetString(GameData.GAME_DATA_CURRENT_CHAPTER_KEY, "2");
                PlayerPrefs.SetString("book_1_chapter_2_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "6");
                int before = world.Server.Requests.Count;
                world.RelaunchToShelf();
                string[] handshake = world.Server.Requests.Skip(before).Select(r => r.Endpoint).ToArray();
                // update_book_status must be requested before get_account, and the server then
                // holds row 6 for book 1 chapter 2.
                Assert.True(Array.IndexOf(handshake, "update_book_status_api.php") < Array.IndexOf(handshake, "get_account_api.php"));
                Assert.Equal(6, world.Account.FindStatus(1, 2).chapter_index);

                // Second round: the server now holds row 12 and a name. The relaunch sends no
                // progress again and copies the server's row and name into the local keys.
                world.Account.FindStatus(1, 2).chapter_index = 12;
                world.Account.FindStatus(1, 2).game_name = "Zoe";
                world.Account.GetOrAddStatus(1, 1).game_name = "Zoe";
                before = world.Server.Requests.Count;
                world.RelaunchToShelf();
                Assert.DoesNotContain(world.Server.Requests.Skip(before), r => r.Endpoint == "update_book_status_api.php");
                Assert.Equal("12", PlayerPrefs.GetString("book_1_chapter_2_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, ""));
                // The name set for chapter 1 is read per book, the same way GET_PLAYER_NAME_KEY is
                // stored.
                Assert.Equal("Zoe", GamePlayerPrefs.loadPlayerData(GameData.GET_PLAYER_NAME_KEY, 1, 1));
            }
        }

        [Fact]
        public void NewerStoreVersionShowsTheUpgradeDialog()
        {
            // Before launch, the version string in force_upgrade.json is changed from "1.0.0" to
            // "1.0.1".
            using (World world = new World(data => rewrite(data, "force_upgrade.json", "\"1.0.0\"", "\"1.0.1\"")))
            {
                world.PassFirstLaunchDialogs();
                world.WaitFor(() => world.CanTap(Warning + "/warningDialogOKButton"), "the upgrade dialog");
                Assert.Equal("Update available", world.Text(Warning + "/warningMessageBox/titleMessage"));
                // OK opens the store page, and the handshake stops there: no token request is
                // made.
                world.Tap(Warning + "/warningDialogOKButton");
                Assert.Contains("OpenURL: https://play.google.com/", world.Log);
                Assert.DoesNotContain(world.Server.Requests, r => r.Endpoint == "get_token_api.php");
            }
        }

        [Fact]
        public void MaintenanceShowsItsMessageAndOkReloadsTheSplash()
        {
            // Turns the maintenance flag on in the same file before launch.
            using (World world = new World(data => rewrite(data, "force_upgrade.json", "\"is_maintenance\": false", "\"is_maintenance\": true")))
            {
                world.PassFirstLaunchDialogs();
                world.WaitFor(() => world.CanTap(Warning + "/warningDialogOKButton"), "the maintenance dialog");
                Assert.Contains("maintenance", world.Text(Warning + "/warningMessageBox/descriptionMessage"));
                // The splash object is captured before OK. Afterwards the old one must compare
                // equal to null, meaning it was destroyed, and a new SplashController must exist,
                // so the scene was loaded again.
                GameObject splash = world.Find("SplashController");
                world.Tap(Warning + "/warningDialogOKButton");
                world.WaitFor(() => splash == null && world.Find("SplashController") != null, "SplashScene again");
                Assert.DoesNotContain(world.Server.Requests, r => r.Endpoint == "get_token_api.php");
            }
        }

        [Fact]
        public void AServerAddressWithoutSchemeIsOnlyAskedOverHttps()
        {
            using (World world = new World())
            {
                string address = GameData.GAME_SERVER_URL.Substring("http://".Length);
                GameData.GAME_SERVER_URL = "https://" + address;
                // With an https address, the daily reward call's URL is the address, then
                // "/LoveGame/", then the endpoint file.
                Assert.Equal("https://" + address + "/LoveGame/update_daily_login_reward_api.php", API_UpdateDailyLoginReward.CreateAPICall().APIURL);
                // With the bare address, launching shows a warning and no request reaches the
                // server.
                GameData.GAME_SERVER_URL = address;
                world.PassFirstLaunchDialogs();
                world.WaitFor(() => world.CanTap("DialogCanvas/warningDialogObj(Clone)/warningDialogOKButton"), "the warning");
                Assert.Empty(world.Server.Requests);
            }
        }

        [Fact]
        public void FailedRequestShowsTheWarningWhoseOkRetriesTheSameStep()
        {
            string bookList = null;
            // The setup callback keeps the real book list and replaces the file with an error
            // result, so the book list step fails the first time.
            using (World world = new World(data => { bookList = File.ReadAllText(Path.Combine(data, "book_list.json")); File.WriteAllText(Path.Combine(data, "book_list.json"), "{\"result\":\"server error\"}"); }))
            {
                world.PassFirstLaunchDialogs();
                string ok = "DialogCanvas/warningDialogObj(Clone)/warningDialogOKButton";
                world.WaitFor(() => world.CanTap(ok), "the warning");
                Assert.Equal("Notice", world.Text("DialogCanvas/warningDialogObj(Clone)/warningMessageBox/titleMessage"));
                // The real list is put back before OK. The counts then show that only the book
                // list step ran again: twice for the book list, once for the account.
                File.WriteAllText(Path.Combine(world.DataFolder, "book_list.json"), bookList);
                world.Tap(ok);
                world.WaitFor(() => world.Server.Requests.Any(r => r.Endpoint == "bundles/master"), "the retried step to go on");
                Assert.Equal(2, world.Server.Requests.Count(r => r.Endpoint == "get_book_list_api.php"));
                Assert.Equal(1, world.Server.Requests.Count(r => r.Endpoint == "get_account_api.php"));
            }
        }

        [Fact]
        public void FirstOpenPlaysChapterOneFreeAndAPausedChapterResumesOnTheNextLaunch()
        {
            using (World world = new World())
            {
                world.PassFirstLaunchDialogs();
                // After the first-launch dialogs, chapter 1 starts directly. Keys stay at 5 and no
                // book_start action is sent.
                world.WaitFor(() => world.Scene == "GamePlayScene" && world.Screen.Contains("Summer. A new town"), "chapter 1");
                Assert.Equal(5, world.Account.KeyCount);
                Assert.DoesNotContain(world.Server.Requests, r => r.Field("action_type") == "book_start");

                // After jumping to row 9 and pausing the host, the next launch reopens chapter 1
                // at row 9 and clears the resume mark. So the launch after that goes to the shelf.
                DialogController.Instance.GoToActionByID(9);
                world.Wait(1);
                world.Host.Run("pause");
                world.Wait(0.1f);
                world.Launch();
                world.WaitFor(() => world.Scene == "GamePlayScene" && DialogController.Instance != null && DialogController.Instance.GetCurrectDesID() == 9, "chapter 1 at row 9");
                Assert.False(GameData.getInstance().NeedToResume());

                world.Launch();
                world.WaitFor(() => world.Scene == "MainScene", "the shelf");
            }
        }

        [Fact]
        public void TokenErrorAndMaintenanceAnswersLeadBackToTheSplash()
        {
            using (World world = new World())
            {
                world.ReturningPlayerToShelf();
                // With this token, the request made on Play gets the "Session expired" warning,
                // and OK returns to the splash.
                GameData.myToken = "expired";
                world.TapWhenReady("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_1");
                world.TapWhenReady("Canvas/BookSystemDialog/PlayButton");
                world.WaitFor(() => world.CanTap(Warning + "/warningDialogOKButton"), "the session warning");
                Assert.Equal("Session expired", world.Text(Warning + "/warningMessageBox/titleMessage"));
                world.Tap(Warning + "/warningDialogOKButton");
                world.WaitFor(() => world.Scene == "SplashScene", "SplashScene");

                // The splash runs the handshake again and reaches the shelf. With maintenance then
                // switched on in the data folder, the next Play leads to the maintenance warning
                // and back to the splash.
                world.WaitFor(() => world.Scene == "MainScene" && world.CanTap("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_1"), "the shelf again");
                rewrite(world.DataFolder, "force_upgrade.json", "\"is_maintenance\": false", "\"is_maintenance\": true");
                world.Tap("Canvas/BookShelf/Content/BookShelfCategory(Clone)/books/bk_1_chp_1");
                world.TapWhenReady("Canvas/BookSystemDialog/PlayButton");
                world.WaitFor(() => world.CanTap(Warning + "/warningDialogOKButton"), "the maintenance warning");
                Assert.Contains("maintenance", world.Text(Warning + "/warningMessageBox/descriptionMessage"));
                world.Tap(Warning + "/warningDialogOKButton");
                world.WaitFor(() => world.Scene == "SplashScene", "SplashScene");
            }
        }

        /// <summary>
        /// Replaces text in a data file. Assert.Contains fails the test when the text to replace is
        /// absent, so an unchanged file cannot pass unnoticed.
        /// </summary>
        static void rewrite(string data, string file, string from, string to)
        {
            string path = Path.Combine(data, file);
            string text = File.ReadAllText(path);
            Assert.Contains(from, text);
            File.WriteAllText(path, text.Replace(from, to));
        }
    }
}
