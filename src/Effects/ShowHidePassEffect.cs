/*
 * Routing effect that is resolved to its platform implementation by the registered effect name
 * passed to the base, and that carries an EntryText string.
 */
using Xamarin.Forms;

namespace ZalriTix.Effects
{
    public class ShowHidePassEffect : RoutingEffect
    {
        public string EntryText { get; set; }

        public ShowHidePassEffect() : base("Welbevik.ShowHidePassEffect") { }
    }
}
