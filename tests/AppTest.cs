using System;
using System.IO;
using System.Linq;
using CustomRenderer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test gets the phone's stand-ins with new preferences, and a server stand-in of its own.
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// A new file per test, so stored logins and agreements never carry over; Dispose deletes
        /// it and its .secure twin.
        /// </summary>
        readonly string preferences = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        WebApplication server;

        protected string Url { get; private set; }

        protected Store Store => server.Services.GetRequiredService<Store>();

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("PHONE_PREFERENCES", preferences);
            Environment.SetEnvironmentVariable("PHONE_GPS", null);
            Environment.SetEnvironmentVariable("PHONE_SCAN", null);
            Forms.Init();
            // Init subscribes to alerts only once per process, but the log is shared by every
            // test, so it is emptied here.
            Forms.Printed.Clear();
            Forms.AlertAnswer = true;
            StartServer();
        }

        protected void StartServer(params string[] args)
        {
            // A restart stops the old server first; tests call this again to change settings such
            // as --AppVersion.
            server?.StopAsync().Wait();
            server = Server.Create(args.Concat(new[] { "--urls", "http://127.0.0.1:0" }).ToArray());
            server.StartAsync().Wait();
            Url = server.Urls.First();
            // App reads JXC_URL when constructed, so apps started after a restart use the new
            // server.
            Environment.SetEnvironmentVariable("JXC_URL", Url);
        }

        protected static App Start(bool agreed = true)
        {
            if (agreed)
                Preferences.Set("key_Privacy", "ok");
            App app = new App();
            Forms.LoadApplication(app);
            return app;
        }

        protected static Page Shown(App app) => app.MainPage.Navigation.NavigationStack.Last();

        protected static Page LogIn(App app, int role, string coName, string userName, string userPass)
        {
            Page login = Shown(app);
            login.FindByName<Picker>("picker").SelectedIndex = role;
            login.FindByName<Entry>("entryCoName").Text = coName;
            login.FindByName<Entry>("entryUser").Text = userName;
            login.FindByName<Entry>("entryPass").Text = userPass;
            Click(login, "登 录");
            return Shown(app);
        }

        protected static void Click(Page page, string text) =>
            page.Descendants().OfType<Button>().First(b => b.Text == text).SendClicked();

        protected static void Tap(Page page, string text)
        {
            Label label = page.Descendants().OfType<Label>().First(l => (l.Text ?? l.FormattedText?.ToString()) == text);
            ((TapGestureRecognizer)label.GestureRecognizers[0]).SendTapped(label);
        }

        protected static string Source(Page page) =>
            ((UrlWebViewSource)page.Descendants().OfType<WebView>().First().Source).Url;

        public void Dispose()
        {
            server.StopAsync().Wait();
            File.Delete(preferences);
            File.Delete(preferences + ".secure");
        }
    }
}
