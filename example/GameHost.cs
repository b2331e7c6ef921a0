// The example host: what Unity and the device would do around the game. It starts the game
// server stand-in, registers the scenes and the prefab source with the engine stand-in, loads
// SplashScene and carries out the user's commands (tap, type, wait, back, screen, pause, resume,
// quit).
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public class GameHost : IDisposable
    {
        public readonly GameServerHost Server;
        private readonly string playerPrefsFile;

        /// <summary>
        /// Starts the server over dataFolder; PlayerPrefs live in playerPrefsFile and the server's
        /// accounts in a file beside it (null: both in memory only).
        /// </summary>
        public GameHost(string dataFolder, string playerPrefsFile)
        {
            this.playerPrefsFile = playerPrefsFile;
            Server = new GameServerHost(dataFolder, playerPrefsFile == null ? null : System.IO.Path.ChangeExtension(playerPrefsFile, ".accounts.json"));
            Server.Start();
        }

        /// <summary>Starts the game as a fresh process would: a new world, then SplashScene.</summary>
        public void Launch()
        {
            EngineHost.Reset();
            GameData.GAME_SERVER_URL = Server.GameServerUrl;
            GameData.ASSETBUNDLE_SERVER_URL = Server.AssetBundleServerUrl;
            EngineHost.SetPlayerPrefsFile(playerPrefsFile);
            Scenes.Register();
            EngineHost.SetPrefabSource(Prefabs.Create);
            SceneManager.LoadScene("SplashScene");
            EngineHost.Step();
        }

        /// <summary>Runs one command line and returns what it prints.</summary>
        public string Run(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "tap":
                    return Tap(argument) ? string.Empty : "cannot tap " + argument;
                case "type":
                    int split = argument.IndexOf(' ');
                    string path = split < 0 ? argument : argument.Substring(0, split);
                    return Type(path, split < 0 ? string.Empty : argument.Substring(split + 1)) ? string.Empty : "cannot type into " + path;
                case "wait":
                    float seconds;
                    if (!float.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)) return "wait needs seconds";
                    Wait(seconds);
                    return string.Empty;
                case "back":
                    EngineHost.PressKey(KeyCode.Escape);
                    EngineHost.Step();
                    return string.Empty;
                case "screen":
                    return Display.Screen();
                case "pause":
                    EngineHost.SendApplicationPause(true);
                    return string.Empty;
                case "resume":
                    EngineHost.SendApplicationPause(false);
                    EngineHost.Step();
                    return string.Empty;
                case "quit":
                    Quit();
                    return string.Empty;
                case "":
                    return string.Empty;
                default:
                    return "commands: tap <path>, type <path> <text>, wait <seconds>, back, screen, pause, resume, quit";
            }
        }

        public void Wait(float seconds) => EngineHost.RunFor(seconds);

        /// <summary>
        /// Presses the button or toggle at path, or clicks the hotspot collider there. Like a real
        /// touch, it reaches only an active, interactable control whose canvas groups let rays
        /// through. One frame runs after it.
        /// </summary>
        public bool Tap(string path)
        {
            GameObject target = Find(path);
            if (!CanTap(target))
            {
                return false;
            }
            Button button = target.GetComponent<Button>();
            Toggle toggle = target.GetComponent<Toggle>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
            else if (toggle != null)
            {
                toggle.isOn = !toggle.isOn;
            }
            else
            {
                Vector3 offset = target.transform.position - Camera.main.transform.position;
                EngineHost.Click(new Vector2(offset.x * 100 + 512, offset.y * 100 + 512));
            }
            EngineHost.Step();
            return true;
        }

        /// <summary>True when a tap at path would reach an enabled button, toggle or hotspot.</summary>
        public static bool CanTap(string path) => CanTap(Find(path));

        /// <summary>
        /// The object at path. A name may end in "#N" for the N-th of same-named siblings, as the
        /// display writes them (a path with such a suffix is followed from the scene roots).
        /// </summary>
        public static GameObject Find(string path)
        {
            if (!path.Contains("#"))
            {
                return GameObject.Find(path);
            }
            IEnumerable<Transform> level = EngineHost.Roots().Select(root => root.transform);
            Transform found = null;
            foreach (string segment in path.Split('/'))
            {
                int mark = segment.LastIndexOf('#');
                string name = mark < 0 ? segment : segment.Substring(0, mark);
                int index = mark < 0 ? 1 : int.Parse(segment.Substring(mark + 1));
                found = level.Where(t => t.gameObject.activeSelf && t.name == name).Skip(index - 1).FirstOrDefault();
                if (found == null)
                {
                    return null;
                }
                level = found.Cast<Transform>();
            }
            return found.gameObject;
        }

        public static bool CanTap(GameObject target)
        {
            if (target == null || !Display.Reachable(target.transform) || !inFront(target.transform))
            {
                return false;
            }
            Selectable control = (Selectable)target.GetComponent<Button>() ?? target.GetComponent<Toggle>();
            Collider2D hotspot = target.GetComponent<Collider2D>();
            return control != null ? control.isActiveAndEnabled && control.IsInteractable()
                : hotspot != null && hotspot.isActiveAndEnabled && Camera.main != null;
        }

        /// <summary>
        /// A story dialog's controls take taps only while it shows the current row (a ChatDialog's
        /// talk scene counts as it); what is in no story dialog always does.
        /// </summary>
        static bool inFront(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Dialog dialog = t.GetComponent<Dialog>();
                if (dialog != null && DialogController.Instance != null)
                {
                    Dialog active = DialogController.Instance.ActiveDialog;
                    return dialog == active || (active is ChatDialog chat && chat.chatSystem == dialog);
                }
            }
            return true;
        }

        public bool Type(string path, string text)
        {
            GameObject target = Find(path);
            InputField field = target == null ? null : target.GetComponent<InputField>();
            if (field == null || !field.isActiveAndEnabled || !field.IsInteractable() || !Display.Reachable(target.transform))
            {
                return false;
            }
            field.text = text;
            EngineHost.Step();
            return true;
        }

        /// <summary>Leaves the game: the app is told it quits and the requests it sent are answered.</summary>
        public void Quit()
        {
            EngineHost.SendApplicationQuit();
            EngineHost.Step();
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
