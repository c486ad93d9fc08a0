/*
 * Registers a company by phone number through a web API whose base address comes from the app's
 * "JxcURL" property. OnClick_Sms checks the name and phone, makes a four-digit code, shows it in
 * lbCode and asks the server to text it. OnClick_Reg then requires the typed code to match lbCode
 * and the agreement box to be ticked before calling the registration endpoint. The two handlers
 * share state only through the page's controls, so the SMS step must run first.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using CustomRenderer.Models;

namespace CustomRenderer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserReg : ContentPage
    {
        public UserReg()
        {
            InitializeComponent();
        }

        private async void OnClick_Reg(object sender, EventArgs e)
        {
            //注册
            if (edCoName.Text == null)
            {
                DisplayAlert("提示", "单位名不能为空", "确定");
                return;
            }

            if (edTel.Text==null)
            {
                DisplayAlert("提示", "手机号不能为空", "确定");
                return;
            }

            if (edTel.Text.Length != 11)
            {
                DisplayAlert("提示", "请填写11位手机号码", "确定");
                return;
            }

            if (edCode.Text == null)
            {
                DisplayAlert("提示", "验证码不能为空", "确定");
                return;
            }


            // A mismatch re-enables the SMS button so a fresh code can be requested, since a
            // successful send disables it.
            if (lbCode.Text!= edCode.Text)
            {
                buttSms.IsEnabled = true;
                buttSms.Text = "发送验证码";
                DisplayAlert("提示", "验证码错误", "确定");
                return;
            }
            if (cbBox.IsChecked==false)
            {
                DisplayAlert("提示", "未选择同意用户协议", "确定");
                return;
            }

            FunClass cls_fun = new FunClass();
            // Only the company name is URL-escaped; Man and Address are sent empty.
            string sV = Application.Current.Properties["JxcURL"] + "/api.asmx/UserReg?CoName=" + Uri.EscapeDataString(edCoName.Text.Trim()) + "&Man=&Tel=" + edTel.Text.Trim() + "&Address=";
            string Str=cls_fun.Get(sV);
            // Success is detected by finding the success phrase anywhere in the returned text; any
            // other reply leaves the page open with no message.
            if (Str.IndexOf("注册成功")>-1)
            {
                //注册成功，跳入登录页
                Preferences.Set("key_CoName", edCoName.Text.Trim());
                Preferences.Set("key_UserName", "管理员");
                // The save is awaited so the password is stored before the page pops back.
                await SecureStorage.SetAsync("key_PassWrod", "123456");
                this.Navigation.PopAsync();
            }
        }

        private void OnClick_Sms(object sender, EventArgs e)
        {
            //发送验证码
            if (edCoName.Text == null)
            {
                DisplayAlert("提示", "单位名不能为空", "确定");
                return;
            }

            if (edTel.Text == null)
            {
                DisplayAlert("提示", "手机号不能为空", "确定");
                return;
            }

            // The two-character minimum is enforced only here, before a code is sent.
            if (edCoName.Text.Length < 2)
            {
                DisplayAlert("提示", "单位名称不少于2个字", "ok");
                return;
            }

            if (edTel.Text.Length != 11)
            {
                DisplayAlert("提示", "请填写11位手机号码", "ok");
                return;
            }

            byte[] rd = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(rd);
            // Four random bytes read as an unsigned integer, taken mod 8888, give 0 to 8887, so
            // the code spans 1000 to 9887 and is always four digits; for example 20000 % 8888 =
            // 2224, giving 3224.
            int iCode = 1000 + (int)(BitConverter.ToUInt32(rd, 0) % 8888);
            lbCode.Text = iCode.ToString();
            FunClass cls_fun = new FunClass();
            string sV = Application.Current.Properties["JxcURL"] + "/api.asmx/SendMsg?CoName=" + Uri.EscapeDataString(edCoName.Text.Trim()) + "&Tel=" + edTel.Text.Trim() + "&Code=" + iCode.ToString();
            string Str = cls_fun.Get(sV);
            if (Str.IndexOf("发送成功") > -1)
            {
                // Disabling the button blocks a second code while this one is pending.
                buttSms.Text = "已发送";
                buttSms.IsEnabled = false;
            }
            else
            {
                buttSms.IsEnabled = true;
                // The known rejection phrases are checked before falling back to the generic
                // failure alert.
                if(Str.IndexOf("该单位名已被注册")>-1)
                {
                    DisplayAlert("提示", "该单位名已被注册", "ok");
                    return;
                }
                if (Str.IndexOf("此手机号已注册过") > -1)
                {
                    DisplayAlert("提示", "此手机号已注册过", "ok");
                    return;
                }
                DisplayAlert("提示", "短信发送失败", "ok");
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Shows a fixed alert when the label is tapped.
            DisplayAlert("提示", "点击Lable", "ok");
        }

        /// <summary>
        /// Opens the agreement page from the same server base address in PageWeb with its title.
        /// </summary>
        private void OnTapped_ServiceAgreement(object sender, EventArgs e)
        {
            //用户协议；
            Navigation.PushAsync(new Views.PageWeb(Application.Current.Properties["JxcURL"] + "/ServiceAgreement.html", "用户协议"));
        }

        /// <summary>
        /// Opens the privacy page the same way as the agreement page.
        /// </summary>
        private void OnTapped_Privacy(object sender, EventArgs e)
        {
            //隐私政策
            Navigation.PushAsync(new Views.PageWeb(Application.Current.Properties["JxcURL"] + "/Privacy.html", "隐私政策"));
        }

        private void OnClick_Web(object sender, EventArgs e)
        {
            // Opens a fixed website outside the app.
            Device.OpenUri(new Uri("http://www.vendor.example"));
        }
    }
}
