/*
 * Lists two menu item kinds, Browse and About, numbered 0 and 1 by default.
 */
namespace ZalriTix.Models
{
    public enum MenuItemType
    {
        Browse,
        About
    }

}
