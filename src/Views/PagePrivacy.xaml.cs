/*
 * Privacy-consent page: accepting stores the "key_Privacy" preference and returns to the previous
 * page, the two links open the agreement and policy pages under the "JxcURL" app property, and
 * declining or confirming back exits the app.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomRenderer.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagePrivacy : ContentPage
    {
        public PagePrivacy()
        {
            InitializeComponent();
        }

        void OnClick(object sender, EventArgs e)
        {
            // Saved before popping so the consent value persists across launches.
            Preferences.Set("key_Privacy", "ok");
            Navigation.PopAsync();
        }

        void OnTapped_ServiceAgreement(object sender, EventArgs e)
        {
            // A null "JxcURL" value leaves a relative path; an absent key makes the indexer throw.
            Navigation.PushAsync(new PageWeb(Application.Current.Properties["JxcURL"]?.ToString() + "/ServiceAgreement.html", "用户协议"));
        }

        void OnTapped_Privacy(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PageWeb(Application.Current.Properties["JxcURL"]?.ToString() + "/Privacy.html", "隐私政策"));
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool answer = await DisplayAlert("提示", "确定退出程序吗?", "确定", "取消");
                if (answer)
                {
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }
            });
            // Returning true at once cancels the default back navigation, while the dialog runs
            // later on the UI thread.
            return true;
        }
        void OnClick2(object sender, EventArgs e)
        {
            // Ends the Android process at once, with no confirmation, unlike the back button.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
