/*
 * Popup page built from compiled XAML that dismisses itself through the popup plugin's navigation
 * when its button is clicked.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomRenderer.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageContact : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PageContact()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Pops the topmost popup, which is this page only if nothing was pushed after it.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
