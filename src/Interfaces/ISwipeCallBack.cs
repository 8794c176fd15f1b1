/*
 * Callback for swipes on a view: one method per direction, plus one for no swipe.
 */
using Xamarin.Forms;

namespace ZalriTix.Interfaces
{
    public interface ISwipeCallBack
    {
         void onLeftSwipe(View view);
         void onRightSwipe(View view);
         void onTopSwipe(View view);
         void onBottomSwipe(View view);
         void onNothingSwiped(View view);
    }
}
