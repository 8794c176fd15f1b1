namespace ZalriTix.Constants
{
    /// <summary>Field types of the form definitions ("MS-DropDownList" is no identifier).</summary>
    public enum WelbevikControlTypes
    {
        Hidden, TextBox, TextBoxMultiline, LargeTextBox, DropDownList, CheckBox, CheckBoxList,
        RadioButtonList, URL, Date, Time, File, Image, Signature, HTMLEditor
    }

    /// <summary>Class names of the form's field controls, compared lower-cased.</summary>
    public enum ControlName
    {
        ExtendedMaterialTextField, ExtendedMaterialLabel, ExtendedDatePicker, ExtendedTimePicker,
        ExtendedPicker, ExtendedEditor, ExtendedButton, ExtendedMaterialSwitch, BindableRadioGroup,
        TEditorHtmlView
    }
}
