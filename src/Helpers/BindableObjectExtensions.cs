/*
 * Adds a typed GetValue overload that casts a BindableObject's stored property value to T.
 */
using Xamarin.Forms;

namespace ZalriTix.Helpers
{
    public static class BindableObjectExtensions
    {
        public static T GetValue<T>(
        this BindableObject bindableObject, BindableProperty property)
        {
            return (T)bindableObject.GetValue(property);
        }
    }
}
