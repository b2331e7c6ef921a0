/*
 * On Start, loads the assigned script's required resources through loader, then passes loader to
 * showcase to display them.
 */
using UnityEngine;

public class ChapterResourcesChecker : MonoBehaviour
{
    public ChapterResourcesLoader loader;
    public ChapterResourcesShowcase showcase;
    public ChapterScript script;

    private void Start()
    {
        CheckScript(script);
    }

    public void CheckScript(ChapterScript script)
    {
        loader.LoadRequiredResources(script);
        showcase.ShowAll(loader);
    }
}
