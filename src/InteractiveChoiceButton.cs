/// <summary>
/// A ChoiceButton with a public interactable flag that starts false.
/// </summary>
public class InteractiveChoiceButton : ChoiceButton
{
    public bool interactable = false;

    public InteractiveChoiceButton() {}
}
