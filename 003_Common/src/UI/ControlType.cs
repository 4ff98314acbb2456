namespace Common.UI
{
    /// <summary>
    /// The kinds of control a dialog holds; the style keeps its default elements per kind.
    /// </summary>
    public enum ControlType
    {
        Button,
        Label,
        CheckBox,
        RadioButton,
        ComboBox,
        EditBox,
        Slider,
        ListBox,
        Picture,
        ActionKey,
        ActionController
    }

    /// <summary>
    /// The look a control has at a moment; each element keeps one colour per state (BlendColor).
    /// </summary>
    public enum ControlState
    {
        Normal,
        Disabled,
        Hidden,
        Focus,
        MouseOver,
        Pressed
    }
}
