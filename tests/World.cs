// Test harness: one game world per test, started like a fresh process over its own copy of the
// example data, with the server stand-in in-process. Tests drive it the way a player would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Example;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class World : IDisposable
    {
        public readonly string DataFolder;
        public readonly string PlayerPrefsFile;
        public GameHost Host { get; private set; }
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter originalOut;

        /// <summary>What the game wrote to its log (the engine's Debug output) so far.</summary>
        public string Log => log.ToString();

        public GameServerHost Server => Host.Server;

        /// <param name="editData">changes to the copied data folder before the server starts</param>
        public World(Action<string> editData = null)
        {
            string root = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            DataFolder = Path.Combine(root, "data");
            copyFolder(Path.Combine(AppContext.BaseDirectory, "data"), DataFolder);
            editData?.Invoke(DataFolder);
            PlayerPrefsFile = Path.Combine(root, "playerprefs.json");
            Host = new GameHost(DataFolder, PlayerPrefsFile);
            Facebook.Unity.FB.StandInLoggedInUserId = null;
            UnityEngine.Purchasing.UnityPurchasing.StandInAnswersPaid = false;
            GoogleMobileAds.Api.RewardBasedVideoAd.StandInGrantsReward = true;
            originalOut = Console.Out;
            Console.SetOut(TextWriter.Synchronized(log));
            Launch();
        }

        /// <summary>Starts the game as a new process would; PlayerPrefs and the server's accounts stay.</summary>
        public void Launch()
        {
            EngineHost.Reset();
            resetStatics();
            typeof(CompleteProject.Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(CompleteProject.Purchaser).GetField("m_StoreExtensionProvider", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Host.Launch();
        }

        /// <summary>Quits, then starts a new process with the same PlayerPrefs file (and so the same server accounts).</summary>
        public void Restart()
        {
            Host.Quit();
            Host.Dispose();
            Host = new GameHost(DataFolder, PlayerPrefsFile);
            Launch();
        }

        /// <summary>GameData's state back to what a new process starts with.</summary>
        static void resetStatics()
        {
            GameData.GameLanguageCode = "en";
            GameData.myToken = string.Empty;
            GameData.forceUpgradeData = null;
            GameData.accountData = null;
            GameData.gameConfig = null;
            GameData.userBookListData = new List<BookListData>();
            GameData.bookMasterData = null;
            GameData.selectedChapterID = 0;
            GameData.isCompleteChapter = false;
            GameData.chapterCompleteReward = 0;
            GameData.chapterCompleteExtraReward = 0;
            GameData.nextFreeKeyTime = default(DateTime);
            GameData.keyCountDownTimeInSecond = 0;
        }

        public string Scene => SceneManager.GetActiveScene().name;
        public string Screen => Display.Screen();

        public void Tap(string path)
        {
            Assert.True(Host.Tap(path), "cannot tap " + path + "\n" + Screen);
        }

        public bool CanTap(string path) => GameHost.CanTap(path);

        public void Type(string path, string text)
        {
            Assert.True(Host.Type(path, text), "cannot type into " + path + "\n" + Screen);
        }

        public void Wait(float seconds) => Host.Wait(seconds);

        /// <summary>Runs frames until the condition holds; fails with the screen after gameSeconds of game time.</summary>
        public void WaitFor(Func<bool> condition, string what, float gameSeconds = 30)
        {
            float end = Time.time + gameSeconds;
            while (!condition())
            {
                Assert.True(Time.time < end, "waited for " + what + "\n" + Screen);
                EngineHost.Step();
            }
        }

        /// <summary>Waits until a tap on path is possible, then taps it.</summary>
        public void TapWhenReady(string path, float gameSeconds = 30)
        {
            WaitFor(() => CanTap(path), path, gameSeconds);
            Tap(path);
        }

        public GameObject Find(string path) => GameHost.Find(path);

        public string Text(string path)
        {
            GameObject target = GameHost.Find(path);
            Assert.True(target != null, path + " is not on screen\n" + Screen);
            TMPro.TMP_Text tmp = target.GetComponent<TMPro.TMP_Text>();
            return tmp != null ? tmp.text : target.GetComponent<UnityEngine.UI.Text>().text;
        }

        public bool Shows(string path) => CanTap(path) || (Find(path) != null && Display.Reachable(Find(path).transform));

        /// <summary>First launch: language, EULA and "later" up to where the game goes on by itself.</summary>
        public void PassFirstLaunchDialogs()
        {
            TapWhenReady("Canvas/LanguageSelect/EnglishButton");
            TapWhenReady("DialogCanvas/eulaDialog/eulaDialogAcceptButton");
            TapWhenReady("DialogCanvas/loginDialog/loginDialogLaterButton");
        }

        /// <summary>A second launch that ends on the book shelf.</summary>
        public void RelaunchToShelf()
        {
            Launch();
            WaitFor(() => Scene == "MainScene" && Find("Canvas/BookShelf/Content") != null && Find("Canvas/BookShelf/Content").transform.childCount > 0, "the book shelf");
        }

        /// <summary>
        /// A player who has played before (language, EULA and login asked, first-login hearts
        /// collected), launching to the shelf.
        /// </summary>
        public void ReturningPlayerToShelf()
        {
            PlayerPrefs.SetString(GameData.GAME_DATA_USER_ID_KEY, "returning-player");
            PlayerPrefs.SetString(GameData.GAME_DATA_LANGUAGE_KEY, "en");
            PlayerPrefs.SetString(GameData.GAME_DATA_ACCEPT_EULA_KEY, "true");
            PlayerPrefs.SetString(GameData.GAME_DATA_FIRSY_TIME_FACEBOOK_LOGIN_KEY, "true");
            RelaunchToShelf();
            Account.IsFirstLogin = false;
            RelaunchToShelf();
        }

        /// <summary>From a fresh world to the book shelf: first launch (which opens book 1 chapter 1), then a second launch.</summary>
        public void FirstLaunchThenShelf()
        {
            PassFirstLaunchDialogs();
            WaitFor(() => Scene == "GamePlayScene", "the first chapter");
            Wait(1);
            RelaunchToShelf();
        }

        public Account Account => Server.FindAccount(PlayerPrefs.GetString(GameData.GAME_DATA_USER_ID_KEY, ""));

        public void Dispose()
        {
            EngineHost.Reset();
            Host.Dispose();
            Console.SetOut(originalOut);
        }

        static void copyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                copyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }
    }
}
