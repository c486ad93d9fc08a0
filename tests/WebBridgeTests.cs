/*
 * Checks the bridge between the logged-in web page and the phone: actions invoked from the page,
 * link navigation and the back button. The constructor logs in, keeps every script the page asks
 * the web view to run and counts go-back requests, then clears Forms.Printed. xUnit builds a new
 * instance for each test, so each test starts with an empty script list and a zero count. Phone
 * location and scan results come in through the PHONE_GPS and PHONE_SCAN environment variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomRenderer;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class WebBridgeTests : AppTest
    {
        readonly List<string> scripts = new List<string>();
        int goBacks;
        HybridWebViewPage page;
        HybridWebView web;

        public WebBridgeTests()
        {
            // Logging in with the sample account must land on HybridWebViewPage.
            page = Assert.IsType<HybridWebViewPage>(LogIn(Start(), 0, "同城示例商行", "王客户", "123456"));
            web = page.Descendants().OfType<HybridWebView>().First();
            web.EvalRequested += (sender, e) => scripts.Add(e.Script);
            web.GoBackRequested += (sender, e) => goBacks++;
            // Drops the output from login, so assertions see only what the test itself causes.
            Forms.Printed.Clear();
        }

        [Fact]
        public void GpsAsksTheServerForTheMapPoint()
        {
            // With no location available, no script is sent back.
            web.InvokeAction("gpsxy");
            Assert.Empty(scripts);

            Environment.SetEnvironmentVariable("PHONE_GPS", "39.909,116.397");
            web.InvokeAction("gpsxy");
            // The reading is given as latitude,longitude, but the script receives a
            // longitude,latitude point returned by the server, so its values differ from the raw
            // reading.
            Assert.Equal(new[] { "SetLonLat(\"116.403244,39.910403\")" }, scripts);
        }

        [Fact]
        public void QrCodeSendsTheScannedText()
        {
            web.InvokeAction("qrcode");
            Assert.Empty(scripts);

            // Surrounding spaces in the scanned text are trimmed before it reaches SetQRCode; this
            // second call also uses a different casing of the action name.
            Environment.SetEnvironmentVariable("PHONE_SCAN", " 6901234567892 ");
            web.InvokeAction("QRCode");
            Assert.Equal(new[] { "SetQRCode(\"6901234567892\")" }, scripts);
        }

        [Fact]
        public void PageAsksToCallTextOrOpen()
        {
            web.InvokeAction("tel:13900000001");
            web.InvokeAction("sms:13900000002");
            // A number with letters and a too-short SMS number produce no output, so only four
            // lines are expected; the SMS line ends with a space, and the map link gains a slash
            // after its host.
            web.InvokeAction("tel:1390000abcd");
            web.InvokeAction("sms:139000");
            web.InvokeAction("OpenUri:https://shop.example/item?id=1");
            web.InvokeAction("androidamap://navi?lat=39.9&lon=116.4");
            Assert.Equal(new[]
            {
                "dial: 13900000001",
                "sms: 13900000002 ",
                "open: https://shop.example/item?id=1",
                "open: androidamap://navi/?lat=39.9&lon=116.4"
            }, Forms.Printed);
        }

        [Fact]
        public void CallAndMapLinksLeaveThePage()
        {
            IWebViewController controller = web;
            // Each tel, sms or map navigation is handed off and the web view is sent back; tel:110
            // prints nothing yet still counts, which is why four go-backs go with three printed
            // lines.
            controller.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "tel:13900000001"));
            controller.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "sms:13900000002"));
            controller.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "tel:110"));
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, "https://m.amap.com/navi/?dest=116.4,39.9&destName=WestGate", WebNavigationResult.Success));
            Assert.Equal(new[] { "dial: 13900000001", "sms: 13900000002 ", "open: https://m.amap.com/navi/?dest=116.4,39.9&destName=WestGate" }, Forms.Printed);
            Assert.Equal(4, goBacks);
        }

        [Fact]
        public void BackGoesBackInThePageThenAsksToQuit()
        {
            ((IWebViewController)web).CanGoBack = true;
            // While the web view can go back, the back button steps back inside it and shows no
            // alert.
            Assert.True(page.SendBackButtonPressed());
            Assert.Equal(1, goBacks);
            Assert.Empty(Forms.Printed);

            ((IWebViewController)web).CanGoBack = false;
            Forms.AlertAnswer = false;
            // Once it cannot go back, a quit confirmation appears instead; with cancel preset, no
            // go-back is added.
            page.SendBackButtonPressed();
            Assert.Equal(1, goBacks);
            Assert.Equal(new[] { "alert: 提示 | 确定退出程序吗? | 确定/取消 -> 取消" }, Forms.Printed);
        }

        [Fact]
        public void UserGpsIsReportedToTheServer()
        {
            Environment.SetEnvironmentVariable("PHONE_GPS", "39.909,116.397");
            page.GetUserGpsXY();
            // The position is stored as longitude,latitude under the shop and user names joined by
            // a slash.
            Assert.Equal("116.397,39.909", Store.Positions["同城示例商行/王客户"]);
        }
    }
}
