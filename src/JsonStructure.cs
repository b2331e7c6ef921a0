/*
 * Serializable data classes for one story action and its parts. StoryAction's constructor gives
 * every field an empty or default instance. It also puts exactly one default DialogActionType in
 * dialog, so code that reads dialog[0] finds an entry on a new action.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class StoryAction
{
    [SerializeField] public List<DialogActionType> dialog;
    [SerializeField] public List<CardActionType> card;
    [SerializeField] public List<AnimationActionType> animation;
    [SerializeField] public AudioActionType audio;
    [SerializeField] public MusicActionType music;    
    [SerializeField] public List<EffectActionType> effect;
    [SerializeField] public CameraActionType camera;
    [SerializeField] public SceneActionType scene;
    [SerializeField] public BackgroundActionType background;
    [SerializeField] public List<KeyDataActionType> key_data;
    
    public StoryAction()
    {
        dialog = new List<DialogActionType>();
        dialog.Add(new DialogActionType());
        card = new List<CardActionType>(); 
        animation = new List<AnimationActionType>();   
        audio = new AudioActionType(); 
        music = new MusicActionType();
        effect = new List<EffectActionType>();     
        camera = new CameraActionType(); 
        scene = new SceneActionType();
        background = new BackgroundActionType();
        key_data = new List<KeyDataActionType>();
    }
}

[System.Serializable]
public class DialogActionType
{
    /// <summary>
    /// Compared against Utils.DIALOG_TYPE values to sort dialogs into player, NPC and aside groups.
    /// </summary>
    public int type_id;
    public int char_id;
	public bool is_my_char;
    public int start_emotion_id;
    public int end_emotion_id;
    public int start_char_bg_id;
    public int end_char_bg_id;
    public int dialog_effect_id;       
    public int text_effect_id;
    public int text_effect_start_index; 
    public int text_effect_end_index;    
    public string title= "name";
    public string content = "content";
    public float timer = -1f;
    public int choiceType = -1;
    /// <summary>
    /// The collections start empty rather than null, so a new entry can be iterated at once.
    /// </summary>
    public List<TextChoice> text_choice = new List<TextChoice>();
    public List<ImageChoice> image_choice = new List<ImageChoice>();
    public List<DependentText> dependent_text = new List<DependentText>();
}

[System.Serializable]
public class BackgroundActionType
{   
    /// <summary>
    /// If left unchanged, this default string is treated as a background name by code that gathers
    /// backgrounds.
    /// </summary>
    public string bg_image = "bg_image";
    public List<BGEffect> bgEffect = new List<BGEffect>();
}
