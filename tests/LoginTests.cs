using System;
using System.Linq;
using System.Text.RegularExpressions;
using CustomRenderer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class LoginTests : AppTest
    {
        const string Company = "同城示例商行";
        const string Md5Of123456 = "e10adc3949ba59abbe56e057f20f883e";

        [Fact]
        public void NewerServerVersionOffersTheDownload()
        {
            // With the server at V1.1 the app asks to update; AlertAnswer is true, so the first
            // button, 立即下载, is taken and the APK under the server's URL is opened.
            StartServer("--AppVersion", "V1.1");
            Start();
            Assert.Contains("alert: 提示 | 软件有升级更新，是否下载新版本 | 立即下载/暂不升级 -> 立即下载", Forms.Printed);
            Assert.Contains("open: " + Url + "/tckx.apk", Forms.Printed);

            // At V1.0 neither an alert nor an open is printed.
            StartServer("--AppVersion", "V1.0");
            Forms.Printed.Clear();
            Start();
            Assert.DoesNotContain(Forms.Printed, line => line.StartsWith("alert:") || line.StartsWith("open:"));
        }

        [Fact]
        public void CustomerLoginOpensTheShopAndIsRemembered()
        {
            Page shop = LogIn(Start(), 0, Company, "王客户", "123456");
            Assert.IsType<HybridWebViewPage>(shop);
            Assert.Equal(Url + "/Wap/Home.aspx?CoName=" + Uri.EscapeDataString(Company) + "&UserName=" + Uri.EscapeDataString("王客户") + "&UserPass=" + Md5Of123456, Source(shop));

            // A second start on the same preferences shows the saved company, user, plain password
            // and role 0, while no key_PassWrod preference exists.
            Page login = Shown(Start());
            Assert.Equal(Company, login.FindByName<Entry>("entryCoName").Text);
            Assert.Equal("王客户", login.FindByName<Entry>("entryUser").Text);
            Assert.Equal("123456", login.FindByName<Entry>("entryPass").Text);
            Assert.Null(Preferences.Get("key_PassWrod", null));
            Assert.Equal(0, login.FindByName<Picker>("picker").SelectedIndex);
        }

        /// <summary>
        /// Each row is one refusal: index -1 means no role picked, a blank company name counts as
        /// empty, and a customer may give a phone number for the name; the staff rows cover an
        /// unknown name, a wrong password, a role other than the account's, and the unpaid company.
        /// </summary>
        [Theory]
        [InlineData(-1, Company, "王客户", "123456", "请选择角色")]
        [InlineData(0, " ", "王客户", "123456", "单位名不能为空")]
        [InlineData(0, Company, "", "123456", "用户名不能为空")]
        [InlineData(0, Company, "王客户", "", "密码不能为空")]
        [InlineData(0, "无此单位", "王客户", "123456", "单位名不存在")]
        [InlineData(0, Company, "13900000009", "123456", "用户名或手机号错误")]
        [InlineData(0, Company, "13900000001", "654321", "密码错误")]
        [InlineData(1, "无此单位", "管理员", "123456", "单位名不存在")]
        [InlineData(1, Company, "赵某", "123456", "用户名错误")]
        [InlineData(2, Company, "张送货", "654321", "密码错误")]
        [InlineData(1, Company, "张送货", "123456", "员工权限不正确，")]
        [InlineData(3, Company, "李仓管", "123456", "你的系统已到期，请续费使用")]
        public void LoginRefusalsGiveTheirAlert(int role, string coName, string userName, string userPass, string alert)
        {
            App app = Start();
            // Each refusal leaves the login page on top, with a one-button alert as the last line
            // printed.
            Assert.IsType<Login>(LogIn(app, role, coName, userName, userPass));
            Assert.Equal("alert: 提示 | " + alert + " | 确定", Forms.Printed.Last());
        }

        [Fact]
        public void UnreachableServerGivesTheCustomerLoginError()
        {
            App app = Start();
            // Nothing listens on port 1, so the request fails and the app shows its customer-login
            // error.
            app.Properties["JxcURL"] = "http://127.0.0.1:1";
            LogIn(app, 0, Company, "王客户", "123456");
            Assert.Equal("alert: 提示 | 订货登录异常 | 确定", Forms.Printed.Last());
        }

        [Theory]
        [InlineData(1, "管理员", "/WapUser/Home.aspx")]
        [InlineData(2, "张送货", "/WapShy/Home.aspx")]
        [InlineData(3, "李仓管", "/WapCk/Home.aspx")]
        public void PaidStaffLoginOpensTheRolesHome(int role, string userName, string home)
        {
            Store.MarkPaid(Company);
            App app = Start();
            MasterDetailPage1 page = Assert.IsType<MasterDetailPage1>(LogIn(app, role, Company, userName, "123456"));
            // Each role has its own home folder; the query carries the escaped names and the MD5
            // password.
            string homeUrl = Url + home + "?CoName=" + Uri.EscapeDataString(Company) + "&UserName=" + Uri.EscapeDataString(userName) + "&UserPass=" + Md5Of123456;
            Assert.Equal(homeUrl, app.Properties["AppHomeUrl"]);
            Assert.Equal(Company, app.Properties["AppCoName"]);
            Assert.Equal(homeUrl, Source(page.Detail));
            Assert.Contains(page.Flyout.Descendants().OfType<Label>(), l => l.Text == Company);
        }

        // The code in the last SMS the server sent.
        string SentCode() => Regex.Match(Store.Sms.Last(), "[0-9]{4}$").Value;

        /// <summary>
        /// Taps the register link, checks the registration page is on top, and fills in company and
        /// phone.
        /// </summary>
        static UserReg OpenUserReg(App app, string coName, string tel)
        {
            Tap(Shown(app), "未注册？立即注册");
            UserReg page = Assert.IsType<UserReg>(Shown(app));
            page.FindByName<Entry>("edCoName").Text = coName;
            page.FindByName<Entry>("edTel").Text = tel;
            return page;
        }

        [Fact]
        public void RegistrationSendsTheCodeAndSignsInTheNewAdministrator()
        {
            App app = Start();
            UserReg page = OpenUserReg(app, "新开商行", "13700000000");
            Click(page, "发送验证码");
            Button sms = page.FindByName<Button>("buttSms");
            // Once the code is sent, the button reads 已发送 and is disabled.
            Assert.Equal("已发送", sms.Text);
            Assert.False(sms.IsEnabled);

            page.FindByName<Entry>("edCode").Text = SentCode();
            page.FindByName<CheckBox>("cbBox").IsChecked = true;
            Click(page, "立即免费注册");

            // Back on login, the form holds the new company, the 管理员 account and 123456, the
            // password the server gives new administrators.
            Page login = Shown(app);
            Assert.IsType<Login>(login);
            Assert.Equal("新开商行", login.FindByName<Entry>("entryCoName").Text);
            Assert.Equal("管理员", login.FindByName<Entry>("entryUser").Text);
            Assert.Equal("123456", login.FindByName<Entry>("entryPass").Text);
            // A new company is unpaid, so its administrator is still refused.
            LogIn(app, 1, "新开商行", "管理员", "123456");
            Assert.Equal("alert: 提示 | 你的系统已到期，请续费使用 | 确定", Forms.Printed.Last());
        }

        /// <summary>
        /// Refused before any SMS: a taken company name, a phone already registered, and a number
        /// that is not 11 digits; this page's alerts use ok, not 确定.
        /// </summary>
        [Theory]
        [InlineData(Company, "13700000000", "该单位名已被注册")]
        [InlineData("新开商行", "13800000001", "此手机号已注册过")]
        [InlineData("新开商行", "1370000", "请填写11位手机号码")]
        public void SendingTheCodeIsRefused(string coName, string tel, string alert)
        {
            UserReg page = OpenUserReg(Start(), coName, tel);
            Click(page, "发送验证码");
            Assert.Equal("alert: 提示 | " + alert + " | ok", Forms.Printed.Last());
            Assert.Empty(Store.Sms);
        }

        [Theory]
        [InlineData(false, true, "验证码错误")]
        [InlineData(true, false, "未选择同意用户协议")]
        public void RegistrationIsRefused(bool rightCode, bool agreed, string alert)
        {
            App app = Start();
            UserReg page = OpenUserReg(app, "新开商行", "13700000000");
            Click(page, "发送验证码");
            string code = SentCode();
            page.FindByName<Entry>("edCode").Text = rightCode ? code : "0000";
            page.FindByName<CheckBox>("cbBox").IsChecked = agreed;
            Click(page, "立即免费注册");
            Assert.Equal("alert: 提示 | " + alert + " | 确定", Forms.Printed.Last());
            // After a refusal the registration page stays on top and the server has no such
            // company.
            Assert.Same(page, Shown(app));
            Assert.Equal("单位名称不存在", Store.HyLogin("新开商行", "管理员", Md5Of123456));
        }
    }
}
