/*
 * Drives the app's pages through the shared test harness and checks navigation, alerts and link
 * handling by looking at the navigation stack, the page returned by Shown(app) and the last line
 * of Forms.Printed. Each test starts a fresh app with Start, in some cases without a stored
 * privacy agreement, then taps or clicks controls found by their text. Forms.AlertAnswer presets
 * the answer given to confirm dialogs, so quit prompts can be declined.
 */
using System.Linq;
using CustomRenderer;
using CustomRenderer.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class PagesTests : AppTest
    {
        [Fact]
        public void FirstStartShowsPrivacyOverLoginUntilAgreed()
        {
            // Without a stored agreement, the privacy page is expected on top of Login, which
            // stays at the root of the stack.
            App app = Start(agreed: false);
            Assert.IsType<Login>(app.MainPage.Navigation.NavigationStack[0]);
            Assert.IsType<PagePrivacy>(Shown(app));
            Assert.Equal("page: PagePrivacy", Forms.Printed.Last());

            // Agreeing stores "ok" under key_Privacy and drops back to Login.
            Click(Shown(app), "同 意");
            Assert.Equal("ok", Preferences.Get("key_Privacy", ""));
            Assert.IsType<Login>(Shown(app));
            Assert.Equal("page: Login", Forms.Printed.Last());

            // A second start, with that agreement still stored in Preferences, should leave only
            // Login on the stack.
            Assert.Single(Start(agreed: false).MainPage.Navigation.NavigationStack);
        }

        [Fact]
        public void PrivacyBackAsksBeforeQuitting()
        {
            App app = Start(agreed: false);
            // Presets the confirm dialog to answer cancel, so the app does not quit.
            Forms.AlertAnswer = false;
            // True means the page handled the back press itself; the printed alert records the
            // cancel choice and the privacy page stays shown.
            Assert.True(Shown(app).SendBackButtonPressed());
            Assert.Equal("alert: 提示 | 确定退出程序吗? | 确定/取消 -> 取消", Forms.Printed.Last());
            Assert.IsType<PagePrivacy>(Shown(app));
        }

        /// <summary>
        /// Both pages that show the agreement links are run with both links, and each must open
        /// PageWeb titled after the document and loaded from the base Url plus its path.
        /// </summary>
        [Theory]
        [InlineData(typeof(PagePrivacy), "《用户协议》", "/ServiceAgreement.html", "用户协议")]
        [InlineData(typeof(PagePrivacy), "《隐私政策》", "/Privacy.html", "隐私政策")]
        [InlineData(typeof(UserReg), "《用户协议》", "/ServiceAgreement.html", "用户协议")]
        [InlineData(typeof(UserReg), "《隐私政策》", "/Privacy.html", "隐私政策")]
        public void AgreementLinksOpenPageWeb(System.Type pageType, string link, string path, string title)
        {
            App app = Start();
            app.MainPage.Navigation.PushAsync((Page)System.Activator.CreateInstance(pageType));
            Tap(Shown(app), link);
            Assert.IsType<PageWeb>(Shown(app));
            Assert.Equal(title, Shown(app).Title);
            Assert.Equal(Url + path, Source(Shown(app)));
        }

        [Fact]
        public void LoginLinks()
        {
            App app = Start();
            Page login = Shown(app);
            Tap(login, "忘记密码？");
            Assert.Equal("alert: 提示 | 请联系商家客服人工找回密码 | 确定", Forms.Printed.Last());
            Tap(login, "Copyright © 版权所有 www.vendor.example");
            Assert.Equal("open: http://www.vendor.example/", Forms.Printed.Last());

            // Both agreement links on Login lead to PagePrivacy; popping after each returns to
            // Login, so the next tap starts from it.
            Tap(login, "用户协议");
            Assert.IsType<PagePrivacy>(Shown(app));
            app.MainPage.Navigation.PopAsync();
            Tap(login, "隐私政策");
            Assert.IsType<PagePrivacy>(Shown(app));
            app.MainPage.Navigation.PopAsync();

            Tap(login, "未注册？立即注册");
            Assert.IsType<UserReg>(Shown(app));
            Click(Shown(app), "同城快销APP系统介绍，点击了解。");
            Assert.Equal("open: http://www.vendor.example/", Forms.Printed.Last());
        }

        [Fact]
        public void OtherScreens()
        {
            App app = Start();
            app.MainPage.Navigation.PushAsync(new HybridWebViewPageCS());
            // Invoking the web view action with "World" should raise a greeting alert built from
            // that argument.
            Shown(app).Descendants().OfType<HybridWebView>().First().InvokeAction("World");
            Assert.Equal("alert: Alert | Hello World | OK", Forms.Printed.Last());

            // Page3 shows the text passed to its constructor, and its back button returns to the
            // page beneath it.
            app.MainPage.Navigation.PushAsync(new Page3("你好"));
            Assert.Contains(Shown(app).Descendants().OfType<Label>(), l => l.Text == "你好");
            Click(Shown(app), "返回");
            Assert.IsType<HybridWebViewPageCS>(Shown(app));

            app.MainPage.Navigation.PushAsync(new Page1());
            Assert.IsType<Page1>(Shown(app));

            // Two popups are stacked; clicking Login on the upper one is expected to close it and
            // leave PageContact on top of the popup stack.
            PopupNavigation.Instance.PushAsync(new PageContact());
            PagePopup popup = new PagePopup();
            PopupNavigation.Instance.PushAsync(popup);
            Click(popup, "Login");
            Assert.IsType<PageContact>(PopupNavigation.Instance.PopupStack.Last());
        }
    }
}
