using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using CustomRenderer.Views;

namespace CustomRenderer
{
    public class App : Application
    {
        public App()
        {
            // The company's server; the setting JXC_URL points it at another machine.
            Properties["JxcURL"] = Environment.GetEnvironmentVariable("JXC_URL");
            Properties["AppVersion"] = typeof(App).Assembly.GetName().Version.ToString(2);

            MainPage = new NavigationPage(new Login());
            // Login stays at the bottom of the stack, so leaving the privacy page returns to it.
            if (Preferences.Get("key_Privacy", "") != "ok")
            {
                MainPage.Navigation.PushAsync(new PagePrivacy());
            }
        }
    }
}
