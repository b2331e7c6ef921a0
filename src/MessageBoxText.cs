/*
 * Turns a message string with angle-bracket tags into segments, each tied to the tag processors
 * open at that point, then reveals the segments in order through a coroutine. ShowText substitutes
 * the player name, scans for tags, builds the segments and the tag-free text, and measures its
 * preferred height. It then clears the label and starts doShowText, stopping any earlier run. Each
 * segment is handled by its innermost open processor with that processor's argument, or by the
 * default processor when none is open, or is appended directly when neither exists. The callback
 * runs after the last segment.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;

public class MessageBoxText : MonoBehaviour
{
    [SerializeField]
    private TMP_Text messageText;

    private Coroutine showTextCoroutine;

    [ReadOnly]
    [SerializeField]
    private List<TextTag> textTags;
    [ReadOnly]
    [SerializeField]
    private List<TextSegment> textSegments;

    [SerializeField]
    private TextProcessor defaultProcessor;
    [SerializeField]
    private List<TextProcessor> textProcessors = new List<TextProcessor>();
    public TMP_Text TextLabel
    {
        get { return messageText; }
    }
    /// <summary>
    /// The height the tag-free text needs in the label. ShowText computes it before clearing the
    /// label, so it holds a value only after ShowText has run.
    /// </summary>
    public float PreferedHeight { get; private set; }

    private void Awake()
    {
        if (messageText == null)
        {
            messageText = GetComponent<TMP_Text>();
        }
    }

    public void ShowText(string content, Action callback = null)
    {
        if (DialogController.Instance != null)
        {
            int bookId = DialogController.Instance.BookID;
            int chapId = DialogController.Instance.ChapterID;
            // The replacement happens before tag scanning. Without a DialogController the
            // placeholder stays in the text and is parsed like any other tag.
            content = content.Replace("<myname>", GamePlayerPrefs.loadPlayerData(GameData.GET_PLAYER_NAME_KEY, bookId, chapId));
        }

        textTags = new List<TextTag>();

        for(int i = 0; i < content.Length; i++)
        {
            if(content[i] != '<')
            {
                continue;
            }

            // Scans forward from '<' to the next '>'. A nested '<' is logged but scanning goes on,
            // so "<a<b>" yields one tag with content "a<b". If the text ends first, the tag is
            // dropped.
            int startIndex = i;
            int endIndex = -1;

            do
            {
                ++i;

                if (i >= content.Length)
                {
                    break;
                }

                if(content[i] == '<')
                {
                    Debug.LogError("Syntax Error");
                }
                else if(content[i] == '>')
                {
                    endIndex = i;
                    break;
                }
            } while (i < content.Length);

            if (endIndex < 0)
            {
                Debug.LogError("Syntax Error");
                continue;
            }

            // For "<b>" starting at index 4, endIndex is 6, tagLen is 3 and tagContent is "b".
            int tagLen = endIndex - startIndex + 1;
            string tagContent = content.Substring(startIndex + 1, tagLen - 2);

            textTags.Add(new TextTag(startIndex, tagLen, tagContent));
        }

        textSegments = new List<TextSegment>();
        // Stack of open processors. Stack.ToArray lists them innermost first, which is why
        // doShowText reads element 0.
        Stack<TextProcess> activeProcessors = new Stack<TextProcess>();
        int processStartIndex = 0;
        string processedText = string.Empty;
        for (int i = 0; i < textTags.Count; i++)
        {
            string tagContent = textTags[i].TagContent;

            // A bare "/" or "\" closes the latest open tag. The text since the previous handled
            // tag is flushed under the processors still open, then the top processor is popped. A
            // closer with nothing open does not advance processStartIndex, so its characters stay
            // in the next segment.
            if(tagContent.Equals("/") || tagContent.Equals("\\"))
            {
                if(activeProcessors.Count > 0)
                {
                    // 직전에 선언된 TextProcess를 종료
                    int startIdx = processStartIndex;
                    int segLen = textTags[i].StartIndex - processStartIndex;

                    if (segLen > 0)
                    {
                        if (activeProcessors.Count > 0)
                        {
                            textSegments.Add(new TextSegment(startIdx, segLen, activeProcessors.ToArray()));
                        }
                        else
                        {
                            textSegments.Add(new TextSegment(startIdx, segLen));
                        }
                        processedText += content.Substring(startIdx, segLen);
                    }
                    processStartIndex = textTags[i].StartIndex + textTags[i].Length;

                    activeProcessors.Pop();
                }
            }
            else
            {
                bool autoExit = false;

                // A trailing slash marks a self-closing tag such as "<x=1/>". The slash is
                // stripped, and autoExit later emits a zero-length segment for that processor
                // before popping it.
                if(tagContent.Length > 0 && (tagContent[tagContent.Length - 1].Equals('/') || tagContent[tagContent.Length - 1].Equals('\\')))
                {
                    autoExit = true;
                    tagContent = tagContent.Remove(tagContent.Length - 1, 1);
                }

                string processArg = string.Empty;

                // Only the first two parts of the split are used: "x=1=2" gives name x and
                // argument 1.
                if(tagContent.IndexOf('=') != -1)
                {
                    var split = tagContent.Split('=');

                    processArg = split[1];
                    tagContent = split[0];
                }

                // A tag with no matching processor does not advance processStartIndex, so its
                // text, brackets included, stays inside the surrounding segment and is displayed.
                TextProcessor tagResponder = textProcessors.Find(x => x.RespondingTag == tagContent);

                if(tagResponder != null)
                {
                    int startIdx = processStartIndex;
                    int segLen = textTags[i].StartIndex - processStartIndex;

                    if (segLen > 0)
                    {
                        if (activeProcessors.Count > 0)
                        {
                            textSegments.Add(new TextSegment(startIdx, segLen, activeProcessors.ToArray()));
                        }
                        else
                        {
                            textSegments.Add(new TextSegment(startIdx, segLen));
                        }
                        processedText += content.Substring(startIdx, segLen);
                    }
                    processStartIndex = textTags[i].StartIndex + textTags[i].Length;

                    activeProcessors.Push(new TextProcess(tagResponder, processArg));

                    if (autoExit)
                    {
                        // A zero-length segment still gets a turn in doShowText, so the
                        // self-closing tag's processor runs once with empty text.
                        textSegments.Add(new TextSegment(processStartIndex, 0, activeProcessors.ToArray()));

                        activeProcessors.Pop();
                    }
                }
            }
        }

        // Flushes the text after the last handled tag. Any processors still open at the end of the
        // string apply to it.
        if(processStartIndex < content.Length)
        {
            int startIdx = processStartIndex;
            int segLen = content.Length - processStartIndex;

            if (activeProcessors.Count > 0)
            {
                textSegments.Add(new TextSegment(startIdx, segLen, activeProcessors.ToArray()));
            }
            else
            {
                textSegments.Add(new TextSegment(startIdx, segLen));
            }
            processedText += content.Substring(startIdx, segLen);
        }

        // The full tag-free text is set only to read preferredHeight, then the label is cleared so
        // the coroutine can reveal from empty.
        messageText.text = processedText;
        PreferedHeight = messageText.preferredHeight;
        messageText.text = string.Empty;

        // Stops a reveal already in progress so that two coroutines never append to the same
        // label.
        if(showTextCoroutine != null)
        {
            StopCoroutine(showTextCoroutine);
            showTextCoroutine = null;
        }
        showTextCoroutine = StartCoroutine(doShowText(content, callback));
    }

    private IEnumerator doShowText(string content, Action callback = null)
    {
        messageText.text = string.Empty;

        // Raises the visible-character limit so that no appended text is clipped by an earlier
        // limit, and rebuilds the mesh before the reveal starts.
        messageText.maxVisibleCharacters = 99999;
        messageText.ForceMeshUpdate();

        for(int textSegmentIndex = 0; textSegmentIndex < textSegments.Count; textSegmentIndex++)
        {
            int segmentStartIndex = textSegments[textSegmentIndex].StartIndex;
            int segmentLength = textSegments[textSegmentIndex].Length;

            // Segment indices point into the tagged string, which is why the original content is
            // passed in rather than the processed text.
            string segmentContent = content.Substring(segmentStartIndex, segmentLength);
            string processArg = string.Empty;

            TextProcessor processor;

            // Only the innermost processor is used; outer processors in the array are not
            // consulted for this segment.
            if(textSegments[textSegmentIndex].ActiveProcessors == null ||
                textSegments[textSegmentIndex].ActiveProcessors[0].Processor == null)
            {
                processor = defaultProcessor;
            }
            else
            {
                processor = textSegments[textSegmentIndex].ActiveProcessors[0].Processor;
                processArg = textSegments[textSegmentIndex].ActiveProcessors[0].Arg;
            }

            if (processor == null)
            {
                messageText.text += segmentContent;
            }
            else
            {
                // Yielding the processor's enumerator makes the reveal wait until this segment
                // finishes before the next one starts.
                yield return processor.doProcessText(messageText, segmentContent, processArg);
            }
        }

        if(callback != null)
        {
            callback.Invoke();
        }
    }

    /// <summary>
    /// Stopping the coroutine also skips its callback.
    /// </summary>
    public void HideText()
    {
        if(showTextCoroutine != null)
        {
            StopCoroutine(showTextCoroutine);
        }

        messageText.text = string.Empty;
    }

    /// <summary>
    /// Position and length of a tag in the tagged string, brackets included, together with its
    /// inner text.
    /// </summary>
    [Serializable]
    public struct TextTag
    {
        public int StartIndex;
        public int Length;
        public string TagContent;

        public TextTag(int start, int length, string content)
        {
            StartIndex = start;
            Length = length;
            TagContent = content;
        }
    }

    /// <summary>
    /// A range of the tagged string plus the processors open over it, innermost first. A null array
    /// means plain text.
    /// </summary>
    [Serializable]
    public struct TextSegment
    {
        public int StartIndex;
        public int Length;
        public TextProcess[] ActiveProcessors;

        public TextSegment(int start, int length, TextProcess[] processors = null)
        {
            StartIndex = start;
            Length = length;
            ActiveProcessors = processors;
        }
    }

    [Serializable]
    public struct TextProcess
    {
        public TextProcessor Processor;
        public string Arg;

        public TextProcess(TextProcessor processor, string arg = "")
        {
            Processor = processor;
            Arg = arg;
        }
    }
}
