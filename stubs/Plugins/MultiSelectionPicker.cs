// Stands in for MultiSelectionPickerLibrary: the app imports the namespace and uses none of its types.
namespace MultiSelectionPickerLibrary
{
    internal static class Unused { }
}
