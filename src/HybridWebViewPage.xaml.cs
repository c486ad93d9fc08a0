/*
 * Hosts the hybrid web view and turns text commands from the page script into native actions:
 * dialing, texting, opening links, scanning a QR code or reading the GPS position. Results go back
 * into the page as evaluated script calls. Navigation events also intercept tel:, sms: and map
 * links, and a page named default.aspx clears the saved password setting and ends the process.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml;
using CustomRenderer.Models;
using ZXing.Mobile;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Diagnostics;
using Plugin.Messaging;
using Xamarin.Essentials;

namespace CustomRenderer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HybridWebViewPage : ContentPage
    {
        public interface ICloseAppService
        {
            //关闭应用
            void CloseApp();
        }

        /// <summary>
        /// Helper whose IsNumber check gates dialing and texting and whose Get result is read as
        /// the server response.
        /// </summary>
        private FunClass Fun = new FunClass();

        public HybridWebViewPage(string Str)
        {
            InitializeComponent();

            hybridWebView.Source = Str;

            // Every string the web view passes to InvokeAction lands in Show.
            hybridWebView.RegisterAction(data => Show(data));
        }

        /// <summary>
        /// The prefix checks are separate ifs, not else-ifs, so each one is tested, and prefixes
        /// compare case-insensitively. Example: "tel:0123456789" is 14 characters, passes the
        /// length check, and Substring(4) gives "0123456789" to dial.
        /// </summary>
        public void Show(string Str)
        {
            if (Str.StartsWith("gpsxy", StringComparison.InvariantCultureIgnoreCase))
            {
                Device.BeginInvokeOnMainThread( ()=> GetGpsXY());
            }
            if(Str.StartsWith("tel:", StringComparison.InvariantCultureIgnoreCase) && Str.Length > 10)
            {
                string s1 = Str.Substring(4);
                if (Fun.IsNumber(s1))
                {
                    PhoneDialer.Open(s1);
                }
            }
            if (Str.StartsWith("sms:", StringComparison.InvariantCultureIgnoreCase) && Str.Length > 10)
            {
                string s1 = Str.Substring(4);
                if (Fun.IsNumber(s1))
                {
                    var messenger = CrossMessaging.Current.SmsMessenger;
                    if (messenger.CanSendSms)
                        messenger.SendSms(s1, "");
                }
            }
            if (Str.StartsWith("OpenUri:", StringComparison.InvariantCultureIgnoreCase))
            {
                Device.OpenUri(new Uri(Str.Replace("OpenUri:", "")));
            }
            if (Str.StartsWith("androidamap://", StringComparison.InvariantCultureIgnoreCase))
            {
                Device.OpenUri(new Uri(Str));
            }
            // Matches only the whole command "qrcode", in any letter case.
            switch(Str.ToLower())
            {
                case "qrcode":
                    Device.BeginInvokeOnMainThread( ()=> GetQRCode());
                    break;
            }
        }
        private async void GetQRCode()
        {
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            var result = await scanner.Scan();

            if (result != null)
            {
                // JSON serialization turns the trimmed text into a quoted, escaped JavaScript
                // string literal, so quotes in the scan cannot break the SetQRCode call.
                hybridWebView.Eval("SetQRCode(" + Newtonsoft.Json.JsonConvert.SerializeObject(result.Text.Trim()) + ")");
                Console.WriteLine($"Scanned Barcode: {result.Text}");
            }
        }
        public async void GetGpsXY()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;

                var position = await locator.GetPositionAsync();

                // The base address comes from the JxcURL application property; if that key is
                // missing the lookup throws and the catch below swallows it.
                string webURL = Application.Current.Properties["JxcURL"] + "/api.asmx/GetGpsToXY?Lng=" + position.Longitude.ToString() + "&Lat=" + position.Latitude.ToString();

                string Str = Fun.Get(webURL);

                // Only a response containing a closing string element is parsed; anything else is
                // dropped silently.
                if (Str.IndexOf("</string>") > -1)
                {
                    XmlDocument xd = new XmlDocument();
                    // A null resolver keeps LoadXml from fetching external DTDs or entities.
                    xd.XmlResolver = null;
                    xd.LoadXml(Str);
                    string LonLatStr = xd.DocumentElement.ChildNodes[0].Value;

                    hybridWebView.Eval("SetLonLat(" + Newtonsoft.Json.JsonConvert.SerializeObject(LonLatStr) + ")");
                }
            }
            catch (Exception)
            {
            }

        }
        public async void GetUserGpsXY()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;

                var position = await locator.GetPositionAsync();

                // Company and user names come from preferences, empty by default, and are escaped
                // so they survive as query values.
                string webURL = Application.Current.Properties["JxcURL"] + "/api.asmx/SetUserGpsXY?CoName=" + Uri.EscapeDataString(Preferences.Get("key_CoName", "")) + "&UserName=" + Uri.EscapeDataString(Preferences.Get("key_UserName", "")) + "&Lng=" + position.Longitude.ToString() + "&Lat=" + position.Latitude.ToString();

                Fun.Get(webURL);
            }
            catch (Exception)
            {
            }

        }
        private void OnGoPage(object sender, EventArgs e)
        {
            hybridWebView.GoBack();
        }


        private void hybridWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            string LowerUrl = e.Url.ToLower();

            // Map pages are handed to the system, and the web view steps back so it does not stay
            // on them.
            if (LowerUrl.StartsWith("https://m.amap.com", StringComparison.InvariantCultureIgnoreCase))
            {
                // The filter catches only the case where no app can handle the intent; other
                // exceptions propagate.
                try
                {
                    Device.OpenUri(new Uri(e.Url));
                    hybridWebView.GoBack();
                }
                catch (Exception ex) when (ex.Message.StartsWith("No Activity found to handle Intent", StringComparison.InvariantCulture))
                {
                    // fine, just ignore    
                    Console.WriteLine(ex);
                }
            }

            // Reaching default.aspx forgets the saved password and ends the process.
            if (LowerUrl.IndexOf("default.aspx") > -1)
            {
                SecureStorage.Remove("key_PassWrod");
                Preferences.Set("key_SavePass", "false");

                System.Environment.Exit(0);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The dialog has to be awaited, so the decision runs asynchronously while true is
            // returned at once, which keeps the default back action from running.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (hybridWebView.CanGoBack)
                {
                    hybridWebView.GoBack();
                }
                else
                {
                    if (await DisplayAlert("提示", "确定退出程序吗?", "确定", "取消"))
                    {
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    }
                }
            });
            return true;
        }

        private void hybridWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            string LowerUrl = e.Url.ToLower();

            if (LowerUrl.StartsWith("tel:", StringComparison.InvariantCultureIgnoreCase))
            {
                string telStr = LowerUrl.Substring(4);
                // Checks the part after the prefix; numbers of eight characters or fewer are not
                // dialed, yet the step back below still happens.
                if (telStr.Length > 8 && Fun.IsNumber(telStr))
                {
                    PhoneDialer.Open(telStr);
                }
                // Queued on the main thread so the web view returns to the page it came from after
                // following the tel: link.
                Device.BeginInvokeOnMainThread(() => SetGoBack());
            }

            if (LowerUrl.StartsWith("sms:", StringComparison.InvariantCultureIgnoreCase))
            {
                string telStr = LowerUrl.Substring(4);
                if (telStr.Length > 8 && Fun.IsNumber(telStr))
                {
                    var messenger = CrossMessaging.Current.SmsMessenger;
                    if (messenger.CanSendSms)
                        messenger.SendSms(telStr, "");
                }
                Device.BeginInvokeOnMainThread(() => SetGoBack());
            }

            // Same sign-out handling as in Navigated, but here the process is killed before the
            // navigation proceeds.
            if (LowerUrl.IndexOf("default.aspx") > -1)
            {
                SecureStorage.Remove("key_PassWrod");
                Preferences.Set("key_SavePass", "false");
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
        }

        private void SetGoBack()
        {
            hybridWebView.GoBack();
        }
    }
}
