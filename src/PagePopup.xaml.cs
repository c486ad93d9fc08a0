/*
 * Popup page whose button closes the topmost popup on the shared popup navigation stack.
 */
using Plugin.Messaging;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;

namespace CustomRenderer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PagePopup()
        {
            InitializeComponent();
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // True asks for an animated close; the returned task is not awaited.
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
