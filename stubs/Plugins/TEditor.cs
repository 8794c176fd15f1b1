// Stands in for TEditor, the rich-text editor screen: the HTML is asked of the user in a prompt
// that starts with the current HTML; a cancelled prompt is an unsaved edit.
using System.Threading.Tasks;
using PluginStandIns;
using TEditor.Abstractions;

namespace TEditor.Abstractions
{
    public class TEditorResponse
    {
        public bool IsSave { get; set; }
        public string HTML { get; set; }
    }

    public interface ITEditor
    {
        Task<TEditorResponse> ShowTEditor(string html, object toolbar = null);
    }
}

namespace TEditor
{
    public class TEditorStandIn : ITEditor
    {
        public async Task<TEditorResponse> ShowTEditor(string html, object toolbar = null)
        {
            var answer = await Screen.Ask("HTML editor", "HTML text", html);
            return new TEditorResponse { IsSave = answer != null, HTML = answer };
        }
    }

    public static class CrossTEditor
    {
        public static ITEditor Current { get; } = new TEditorStandIn();
    }
}
