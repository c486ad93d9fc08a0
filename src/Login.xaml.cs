/*
 * Runs the login screen. At construction it asks the server for the current app version and offers
 * to download a newer APK. On login it checks the inputs, saves them on the device, and calls one
 * of two server login endpoints depending on the selected role. It then reads the reply text to
 * navigate or show an error. It reads the base address from
 * Application.Current.Properties["JxcURL"] and the installed version from "AppVersion", and writes
 * "AppCoName" and, for staff roles, "AppHomeUrl". OnAppearing refills the fields from the values
 * saved by the last login attempt.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using CustomRenderer.Models;
using Newtonsoft.Json;
using CustomRenderer.Views;

namespace CustomRenderer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
            // UpdateApp is async void, so the constructor returns without waiting for the version
            // alert or the user's answer.
            UpdateApp();//检测版本
        }
        private async void UpdateApp()
        {
            FunClass myFun = new FunClass();
            // The JxcURL key must already exist in Properties; the ?. only covers a null value,
            // and the same base address prefixes every server call on this page.
            string url = Application.Current.Properties["JxcURL"]?.ToString() + "/api.asmx/AppVersion";
            string s = myFun.Get(url);
            // Only a reply containing a closing string tag is parsed as XML; any other reply skips
            // the version check without telling the user.
            if (s.IndexOf("</string>")>-1)
            {
                System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                // The root's first child is its text node. For example, "V1.5" loses its "V",
                // becomes 1.5, and is compared with an AppVersion of 1.4, so the prompt appears.
                xd.LoadXml(s);
                //判断是否有新版本
                if (Convert.ToSingle(xd.DocumentElement.ChildNodes[0].Value.Replace("V", "")) > Convert.ToSingle(Application.Current.Properties["AppVersion"]))
                {
                    bool answer = await DisplayAlert("提示", "软件有升级更新，是否下载新版本", "立即下载", "暂不升级");//从服务器下载新版本
                    if (answer)
                    {
                        // The new APK is opened outside the app, from the same base address as the
                        // API.
                        Device.OpenUri(new Uri(Application.Current.Properties["JxcURL"]?.ToString() + "/tckx.apk"));
                    }
                }
            }
        }
        private async void OnClick_Login(object sender, EventArgs e)
        {
            // Checks run in the order role, company, user, password; the first empty one shows an
            // alert and stops the login.
            if (picker.SelectedIndex < 0)
            {
                DisplayAlert("提示", "请选择角色", "确定");
                return;
            }
            if (string.IsNullOrWhiteSpace(entryCoName.Text))
            {
                DisplayAlert("提示", "单位名不能为空", "确定");
                return;
            }
            if (string.IsNullOrWhiteSpace(entryUser.Text))
            {
                DisplayAlert("提示", "用户名不能为空", "确定");
                return;
            }
            else if (string.IsNullOrWhiteSpace(entryPass.Text))
            {
                DisplayAlert("提示", "密码不能为空", "确定");
                return;
            }
            // The fields are saved before the server call, so OnAppearing restores them even after
            // a failed login. The password goes to SecureStorage, the rest to Preferences, and the
            // role is kept as its picker index.
            Xamarin.Essentials.Preferences.Set("key_CoName", entryCoName.Text.Trim());
            Xamarin.Essentials.Preferences.Set("key_UserName", entryUser.Text.Trim());
            await Xamarin.Essentials.SecureStorage.SetAsync("key_PassWrod", entryPass.Text.Trim());
            Xamarin.Essentials.Preferences.Set("key_JiaoSe", picker.SelectedIndex);
            FunClass myFun = new FunClass();
            string url;
            string s;
            string homeUrl = "";
            // Index 0 is the ordering customer and uses GetHyLogin; every other index uses
            // GetLogin with JiaoSe set to that index.
            if (picker.SelectedIndex == 0) //选择的客户端，用订货登录
            {
                myActivity.IsRunning = true;
                // The company and user names are URL-escaped, and the password is sent as the
                // lowercased result of GetMD5 over the trimmed text.
                url = Application.Current.Properties["JxcURL"]?.ToString() + "/api.asmx/GetHyLogin?CoName=" + Uri.EscapeDataString(entryCoName.Text.Trim()) + "&UserName=" + Uri.EscapeDataString(entryUser.Text.Trim()) + "&UserPass=" + myFun.GetMD5(entryPass.Text.Trim()).ToLower();
                s = myFun.Get(url);
                // Success and failure are told apart only by marker substrings in the reply text.
                if (s.IndexOf("登录成功") > -1)
                {
                    Application.Current.Properties["AppCoName"] = entryCoName.Text.Trim();
                    homeUrl = Application.Current.Properties["JxcURL"]?.ToString() + "/Wap/Home.aspx?CoName=" + Uri.EscapeDataString(entryCoName.Text.Trim()) + "&UserName=" + Uri.EscapeDataString(entryUser.Text.Trim()) + "&UserPass=" + myFun.GetMD5(entryPass.Text.Trim()).ToLower();
                    // The customer home address goes straight into the page constructor;
                    // AppHomeUrl is not set on this path.
                    Navigation.PushAsync(new HybridWebViewPage(homeUrl));//订货页面
                    return;
                }
                else
                {
                    // The spinner is stopped only on failure; after a successful login it keeps
                    // running while the next page is pushed.
                    myActivity.IsRunning = false;
                    // Markers are tested in order and the first match decides the message; a reply
                    // with none of them gets the generic ordering-login error.
                    if (s.IndexOf("单位名称不存在") > -1)
                    {
                        DisplayAlert("提示", "单位名不存在", "确定");
                        return;
                    }
                    else if (s.IndexOf("用户名或手机号错误") > -1)
                    {
                        DisplayAlert("提示", "用户名或手机号错误", "确定");
                        return;
                    }
                    else if (s.IndexOf("密码错误") > -1)
                    {
                        DisplayAlert("提示", "密码错误", "确定");
                        return;
                    }
                    else
                    {
                        DisplayAlert("提示", "订货登录异常", "确定");
                        return;
                    }
                }
            }
            else //选择的管理人员或仓管、送货，要用进销存登录
            {
                myActivity.IsRunning = true;
                url = Application.Current.Properties["JxcURL"]?.ToString() + "/api.asmx/GetLogin?CoName=" + Uri.EscapeDataString(entryCoName.Text.Trim()) + "&UserName=" + Uri.EscapeDataString(entryUser.Text.Trim()) + "&UserPass=" + myFun.GetMD5(entryPass.Text.Trim()).ToLower() + "&JiaoSe=" + picker.SelectedIndex.ToString();
                s = myFun.Get(url);
                if (s.IndexOf("登录成功") > -1)
                {
                    // The home path is chosen by the displayed item text, not the index. If the
                    // text matches none of the three cases, homeUrl stays empty and is still
                    // stored.
                    if (picker.Items[picker.SelectedIndex] != null)
                    {
                        switch (picker.Items[picker.SelectedIndex])
                        {
                            case ("管理人员"):
                                // This case adds the property object without ToString; string
                                // concatenation converts it, so the resulting URL is the same.
                                homeUrl = Application.Current.Properties["JxcURL"] + "/WapUser/Home.aspx?CoName=" + Uri.EscapeDataString(entryCoName.Text.Trim()) + "&UserName=" + Uri.EscapeDataString(entryUser.Text.Trim()) + "&UserPass=" + myFun.GetMD5(entryPass.Text.Trim()).ToLower();
                                break;
                            case ("配送人员"):
                                homeUrl = Application.Current.Properties["JxcURL"]?.ToString() + "/WapShy/Home.aspx?CoName=" + Uri.EscapeDataString(entryCoName.Text.Trim()) + "&UserName=" + Uri.EscapeDataString(entryUser.Text.Trim()) + "&UserPass=" + myFun.GetMD5(entryPass.Text.Trim()).ToLower();//订货销售页面
                                break;
                            case ("仓库人员"):
                                homeUrl = Application.Current.Properties["JxcURL"]?.ToString() + "/WapCk/Home.aspx?CoName=" + Uri.EscapeDataString(entryCoName.Text.Trim()) + "&UserName=" + Uri.EscapeDataString(entryUser.Text.Trim()) + "&UserPass=" + myFun.GetMD5(entryPass.Text.Trim()).ToLower();
                                break;
                        }
                    }
                    // Unlike the customer path, the staff home address goes into application
                    // properties, and MasterDetailPage1 is created without it.
                    Application.Current.Properties["AppHomeUrl"] = homeUrl;//App打开的主页面
                    Application.Current.Properties["AppCoName"] = entryCoName.Text.Trim();
                    Navigation.PushAsync(new MasterDetailPage1());//订货销售页面
                    return;
                }
                else
                {
                    myActivity.IsRunning = false;
                    if (s.IndexOf("单位名称不存在") > -1)
                    {
                        DisplayAlert("提示", "单位名不存在", "确定");
                        return;
                    }
                    else if (s.IndexOf("用户名错误") > -1)
                    {
                        DisplayAlert("提示", "用户名错误", "确定");
                        return;
                    }
                    else if (s.IndexOf("密码错误") > -1)
                    {
                        DisplayAlert("提示", "密码错误", "确定");
                        return;
                    }
                    else if (s.IndexOf("角色权限不正确") > -1)
                    {
                        DisplayAlert("提示", "员工权限不正确，", "确定");
                        return;
                    }
                    else if (s.IndexOf("已到期") > -1)
                    {
                        DisplayAlert("提示", "你的系统已到期，请续费使用", "确定");
                        return;
                    }
                    else
                    {
                        // A reply over 100 characters with no known marker is reported as a
                        // network problem; a shorter one is shown as wrong credentials.
                        if (s.Length > 100)
                        {
                            DisplayAlert("提示", "网络异常，请稍后登录", "确定");
                            return;
                        }
                        DisplayAlert("提示", "用户名或密码错误", "确定");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the registration page, the same target as OnTapped_UserReg.
        /// </summary>
        private void OnClick_Reg(object sender, EventArgs e)
        {
            Navigation.PushAsync(new UserReg());
        }
        protected override async void OnAppearing()
        {
            // Missing preferences fall back to empty text, and a missing stored password becomes
            // "" through ??.
            entryCoName.Text = Xamarin.Essentials.Preferences.Get("key_CoName", "");
            entryUser.Text = Xamarin.Essentials.Preferences.Get("key_UserName", "");
            entryPass.Text = await Xamarin.Essentials.SecureStorage.GetAsync("key_PassWrod") ?? "";
            // Before any login has been saved the picker starts at index 1, so a first-time user
            // is on a staff role rather than the customer one.
            picker.SelectedIndex = Xamarin.Essentials.Preferences.Get("key_JiaoSe", 1);
        }

        private void OnTapped_UserReg(object sender, EventArgs e)
        {
            Navigation.PushAsync(new UserReg());
        }

        private async void OnTapped_ZhPass(object sender, EventArgs e)
        {
            // Password recovery is only a message; no server call is made.
            await DisplayAlert("提示", "请联系商家客服人工找回密码", "确定");
        }

        /// <summary>
        /// The service agreement and privacy links both open PagePrivacy.
        /// </summary>
        private void OnTapped_ServiceAgreement(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PagePrivacy());
        }

        private void OnTapped_Privacy(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PagePrivacy());
        }

        private void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // The sender is cast to Picker, so this handler should only be attached to a Picker.
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            if (selectedIndex != -1) { string title = picker.Items[selectedIndex]; }
        }

        private void OnTapped_Web(object sender, EventArgs e)
        {
            // Opens a fixed web address in the device browser instead of inside the app.
            Device.OpenUri(new System.Uri("http://www.vendor.example"));
        }
    }
}
