/*
 * Property bag for one carousel tab, holding its title, scrolling content, background colour and
 * image source.
 */
using ZalriTix.Interfaces;
using Xamarin.Forms;

namespace ZalriTix.ViewModels
{
    public class CarouselViewModel : BaseViewModel, ITabProvider
    {

    public CarouselViewModel()
    {
    }

        public string Title { get; set; }

        public ScrollView ViewContent { get; set; }

        public Color Background { get; set; }

        public string ImageSource { get; set; }
    }
}
