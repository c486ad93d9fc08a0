/*
 * Loads the XAML, then sets the page title and points its web view at the given URL.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomRenderer.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageWeb : ContentPage
    {
        public PageWeb(string url, string title)
        {
            InitializeComponent();
            Title = title;
            webView.Source = url;
        }
    }
}
