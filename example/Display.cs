// The example host's display: what a player would see on the screen, as text.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Produces the text that GameHost's screen command prints. Screen walks the scene roots
    /// through describe, and IsHidden and Reachable are shared with GameHost's tap and type checks.
    /// </summary>
    public static class Display
    {
        /// <summary>
        /// One line per visible object that shows something: its path, text, sprite, animator state,
        /// and a mark on what can be tapped or typed into. Hidden parts (a transparent canvas group,
        /// a zero scale, a dialog whose animator is not showing it) are left out. Then the music
        /// playing and the sound effects played since the last call.
        /// </summary>
        public static string Screen()
        {
            StringBuilder output = new StringBuilder("scene: " + SceneManager.GetActiveScene().name + "\n");
            foreach (GameObject root in EngineHost.Roots())
            {
                // Roots that are inactive, or whose name starts with "[", are skipped whole, music
                // included.
                if (root.activeSelf && !root.name.StartsWith("["))
                {
                    describe(root.transform, root.name, output);
                    // This search ignores IsHidden, so a playing source under a transparent or
                    // zero-scaled branch is still listed, as long as it is active.
                    foreach (AudioSource source in root.GetComponentsInChildren<AudioSource>())
                    {
                        if (source.isPlaying)
                        {
                            // The volume uses the invariant culture and at most two decimals, so
                            // 0.5 prints "0.5" and 1 prints "1".
                            output.Append("music: " + source.clip.name + " volume " + source.volume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "\n");
                        }
                    }
                }
            }
            List<string> sounds = EngineHost.TakeSoundEffectsPlayed();
            if (sounds.Count > 0)
            {
                output.Append("sound effects: " + string.Join(", ", sounds) + "\n");
            }
            // Only the final newline is cut, so the output never ends in a blank line.
            return output.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// Looks at t alone, never at its parents. describe inherits a parent's hiding by not
        /// descending, and Reachable by walking up. A scale of exactly 0 on x or y hides the
        /// object.
        /// </summary>
        public static bool IsHidden(Transform t)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0.01f)
            {
                return true;
            }
            if (t.localScale.x == 0 || t.localScale.y == 0)
            {
                return true;
            }
            Animator animator = t.GetComponent<Animator>();
            // The animator checks apply only to these two dialog kinds; any other animated object
            // is never hidden by its state.
            if (animator != null && t.GetComponent<WarningDialogHandler>() != null)
            {
                return EngineHost.AnimatorState(animator) != "ShowDialog";
            }
            if (animator != null && t.GetComponent<IAPPromotionalDialog>() != null)
            {
                return !animator.GetBool("isShowDialog");
            }
            return false;
        }

        /// <summary>True when a touch can reach the object: it is shown, and no canvas group above it blocks rays.</summary>
        public static bool Reachable(Transform t)
        {
            // Walks from t up to the root and fails at the first level that is inactive, hidden,
            // or has a group that lets rays through. A button under a Backdrop, for example, fails
            // at the backdrop.
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (!t.gameObject.activeSelf || IsHidden(t) || (group != null && !group.blocksRaycasts))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A hidden t ends the walk for its whole subtree. Otherwise t gets a line only when it
        /// shows something, and its active children are visited in order.
        /// </summary>
        static void describe(Transform t, string path, StringBuilder output)
        {
            if (IsHidden(t))
            {
                return;
            }
            List<string> parts = new List<string>();
            TMP_Text tmp = t.GetComponent<TMP_Text>();
            if (tmp != null && tmp.enabled && !string.IsNullOrEmpty(tmp.text))
            {
                // Tags are stripped before the cut, so maxVisibleCharacters counts only visible
                // characters: "<b>Hello</b>" with 3 visible prints "Hel".
                string visible = Regex.Replace(tmp.text, "<[^>]*>", "");
                if (tmp.maxVisibleCharacters < visible.Length)
                {
                    visible = visible.Substring(0, tmp.maxVisibleCharacters);
                }
                // Newlines are escaped so each object stays on one output line.
                parts.Add("\"" + visible.Replace("\n", "\\n") + "\"");
            }
            Text text = t.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            {
                parts.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
            }
            InputField input = t.GetComponent<InputField>();
            if (input != null)
            {
                parts.Add("[input \"" + input.text + "\"]");
            }
            Button button = t.GetComponent<Button>();
            if (button != null)
            {
                // "not now" marks a button that GameHost.CanTap would refuse at this moment.
                parts.Add(GameHost.CanTap(t.gameObject) ? "[button]" : "[button, not now]");
            }
            Toggle toggle = t.GetComponent<Toggle>();
            if (toggle != null)
            {
                parts.Add(toggle.isOn ? "[toggle on]" : "[toggle off]");
            }
            if (t.GetComponent<Collider2D>() != null)
            {
                parts.Add("[hotspot]");
            }
            Image image = t.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null)
            {
                parts.Add("sprite=" + image.sprite.name);
            }
            SpriteRenderer spriteRenderer = t.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null && spriteRenderer.sprite != null)
            {
                parts.Add("sprite=" + spriteRenderer.sprite.name);
            }
            Animator animator = t.GetComponent<Animator>();
            if (animator != null && EngineHost.AnimatorState(animator) != "")
            {
                parts.Add("anim=" + EngineHost.AnimatorState(animator));
            }
            if (parts.Count > 0)
            {
                output.Append(path).Append("  ").Append(string.Join(" ", parts)).Append('\n');
            }
            // The count is kept per parent, so the numbering restarts under each object.
            Dictionary<string, int> seen = new Dictionary<string, int>();
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf)
                {
                    // The second of same-named siblings is written "name#2", as taps address it.
                    seen[child.name] = seen.TryGetValue(child.name, out int count) ? count + 1 : 1;
                    // Siblings A, A, A print as A, A#2, A#3. Only active siblings are counted,
                    // matching GameHost.Find, which also skips inactive ones.
                    describe(child, path + "/" + child.name + (seen[child.name] > 1 ? "#" + seen[child.name] : ""), output);
                }
            }
        }
    }
}
