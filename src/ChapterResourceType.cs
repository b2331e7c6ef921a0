/// <summary>
/// Lists the kinds of resource a chapter can reference, one member per kind.
/// </summary>
public enum ChapterResourceType {
  Character,
  BackgroundImage,
  ButtonPrefab,
  Dress,
  CharacterPart,
  Audio,
  MessageBox
}
