/// <summary>
/// Overrides the click handler with an empty body, so clicks do nothing.
/// </summary>
public class PreviewContentSelectionBox : ContentSelectionBox
{
    public override void OnClick()
    {
    }
}
