using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChapterResourcesLoader : MonoBehaviour
{
    private static ChapterResourcesLoader instance = null;
    public static ChapterResourcesLoader Instance
    { 
        get 
        { 
            if(instance == null) 
            {
                GameObject go = new GameObject();
                go.name = "ChapterResourcesManager";
                instance = go.AddComponent<ChapterResourcesLoader>();
            }

            return instance; 
        } 
    }
    public Dictionary<ChapterResourceType, List<ChapterResource>> Resources = new Dictionary<ChapterResourceType, List<ChapterResource>>();
    public List<Dialog> DialogObjects;

    #region AssetBundle
    public AssetBundle ResourcesBundle;
    #endregion

    private void Awake(){
        if(instance == null){
            instance = this;
        }
        else{
            Destroy(this);
        }
    }

    public void LoadRequiredResources(ChapterScript script)
    {
        if (script == null) { return; }

        int bookID = script.Script.book_id;
        int chapterID = script.Script.chapter_id;

        List<ActionList> allDialogs = script.Script.actionList;

        Dictionary<int, List<ActionList>> dialogsByType = new Dictionary<int, List<ActionList>>(); 
        for(int i = 0; i < allDialogs.Count; i++)
        {
            int type = allDialogs[i].action.dialog[0].type_id;

            if(!dialogsByType.ContainsKey(type))
            {
                dialogsByType.Add(type, new List<ActionList>());
            }

            dialogsByType[type].Add(allDialogs[i]);
        }

        List<ChapterResource> allRequiredResources = GetGeneralResource(allDialogs, bookID, chapterID);

        foreach(var d in dialogsByType)
        {
            Utils.DIALOG_TYPE type = (Utils.DIALOG_TYPE)d.Key;
            Dialog target = null;
            for(int i = 0; i < DialogObjects.Count; i++)
            {
                if(DialogObjects[i].RespondingDialogType == type)
                {
                    target = DialogObjects[i];
                    break;
                }
            }

            if(target == null)
            {
#if UNITY_EDITOR
                Debug.LogError("Dialog Not found!" + type);
#endif
                continue;
            }

            List<ChapterResource> required = target.GetRequiredResource(d.Value);
            if(required != null)
            {
                required.RemoveAll(x => string.IsNullOrEmpty(x.Name));
                allRequiredResources = allRequiredResources.Union(required).ToList();
            }
        }

        for(int i = 0; i < allRequiredResources.Count; i++)
        {
            if(!Resources.ContainsKey(allRequiredResources[i].Type))
            {
                Resources.Add(allRequiredResources[i].Type, new List<ChapterResource>());
            }
           
            ChapterResource existing = Resources[allRequiredResources[i].Type].Find(x => x.Name.Equals(allRequiredResources[i].Name));

            if(existing == null)
            {
                Resources[allRequiredResources[i].Type].Add(allRequiredResources[i]);
            }
        }

        foreach(var r in Resources)
        {
            switch(r.Key)
            {
                // Reference
                case ChapterResourceType.Character:
                case ChapterResourceType.ButtonPrefab:
                {
                    for(int i = 0; i < r.Value.Count; i++)
                    {
                        if(r.Value[i].Content != null)
                        {
                            continue;
                        }

                        GameObject prefab = null;
                        if(ResourcesBundle != null)
                        {
                            prefab = ResourcesBundle.LoadAsset(r.Value[i].Name, typeof(GameObject)) as GameObject;
                        }
                        if(prefab == null)
                        {
                            Debug.LogError("Object not found! ObjectName : " + r.Value[i].Name);
                            continue;
                        }

                        r.Value[i].Content = Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);
                        (r.Value[i].Content as GameObject).SetActive(false);
                    }

                    break;
                }

                // Direct
                case ChapterResourceType.CharacterPart:
                {
                    for(int i = 0; i < r.Value.Count; i++)
                    {
                        if(r.Value[i].Content != null)
                        {
                            continue;
                        }

                        GameObject prefab = null;
                        if(ResourcesBundle != null)
                        {
                            prefab = ResourcesBundle.LoadAsset(r.Value[i].Name, typeof(GameObject)) as GameObject;
                        }
                        if(prefab == null)
                        {
                            Debug.LogError("Object not found! ObjectName : " + r.Value[i].Name);
                            continue;
                        }
                        r.Value[i].Content = prefab;
                    }
                    break;
                }
                case ChapterResourceType.BackgroundImage:
                case ChapterResourceType.Dress:
                {
                    for(int i = 0; i < r.Value.Count; i++)
                    {
                        if(r.Value[i].Content != null)
                        {
                            continue;
                        }
                        if(ResourcesBundle != null)
                        {
                            r.Value[i].Content = ResourcesBundle.LoadAsset(r.Value[i].Name, typeof(Sprite)) as Sprite;
                        }
                        if(r.Value[i].Content == null)
                        {
                            Debug.LogError("Object not found! ObjectName : " + r.Value[i].Name);
                        }
                    }
                    break;
                }
            }
        }
    }

    public object GetResource(ChapterResourceType type, string name)
    {
        if(!Resources.ContainsKey(type))
        {
            return null;
        }

        ChapterResource target = Resources[type].Find(x => x.Name.Equals(name));
        if(target == null || !target.IsLoaded)
        {
            Debug.LogError("Resourse Not Found! Type:" + type.ToString() + "Name:" + name);
            return null;
        }

        return target.Content;
    }

    private List<ChapterResource> GetGeneralResource(List<ActionList> dialogs, int bookID, int chapterID)
    {
        List<ChapterResource> keys = new List<ChapterResource>();

        for (int i = 0; i < dialogs.Count; i++)
        {
            List<KeyDataActionType> key_data = dialogs[i].action.key_data;
            if (key_data.Count <= 0)
            {
                continue;
            }

            foreach (var key in key_data)
            {
                if (key.data_key.Contains(GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY))
                {
                    keys.Add(new ChapterResource(ChapterResourceType.Dress, key.data_value));
                }
                if (key.data_key.Contains(GameData.CHOOSE_CHAR_OUTFIT_KEY))
                {
                    keys.Add(new ChapterResource(ChapterResourceType.Dress, key.data_value));
                }
                if (key.data_key.Contains(GameData.CHOOSE_CHAR_HAIR_KEY))
                {
                    keys.Add(new ChapterResource(ChapterResourceType.Dress, key.data_value));
                    keys.Add(new ChapterResource(ChapterResourceType.Dress, key.data_value + "_back"));
                }
                if (key.data_key.Contains(GameData.CHOOSE_CHAR_HEADDRESS_KEY))
                {
                    keys.Add(new ChapterResource(ChapterResourceType.Dress, key.data_value));
                }
                if (key.data_key.Contains(GameData.CHOOSE_CHAR_NECKLACE_KEY))
                {
                    keys.Add(new ChapterResource(ChapterResourceType.Dress, key.data_value));
                }
                if (key.data_key.Contains(GameData.CHOOSE_CHAR_FACE_KEY))
                {
                    keys.Add(new ChapterResource(ChapterResourceType.CharacterPart, key.data_value));
                }
            }
        }

        keys.RemoveAll(x => string.IsNullOrEmpty(x.Name));
        return keys;
    }
}
