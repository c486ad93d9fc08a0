// Stand-in for the phone's Xamarin.Forms platform (the Android head that is not part of this
// project): Init() gives Forms its platform services and system resources and shows each alert
// by printing it and answering it; LoadApplication() starts the app and tells its pages when
// they are shown, as the phone's renderers do. Everything the phone does is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool initialized;

        // What the phone has printed, for tests to read.
        public static List<string> Printed { get; } = new List<string>();

        // The button the user presses on an alert with two buttons: true for the first.
        public static bool AlertAnswer { get; set; } = true;

        public static void Print(string line)
        {
            Printed.Add(line);
            Console.WriteLine(line);
        }

        public static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            if (initialized)
                return;
            initialized = true;
            // Alerts are answered at once from AlertAnswer, where Android shows a dialog and waits
            // for the user to press a button.
            MessagingCenter.Subscribe<Page, AlertArguments>(Printed, Page.AlertSignalName, (page, alert) =>
            {
                if (alert.Accept == null)
                {
                    Print($"alert: {alert.Title} | {alert.Message} | {alert.Cancel}");
                    alert.SetResult(false);
                    return;
                }
                Print($"alert: {alert.Title} | {alert.Message} | {alert.Accept}/{alert.Cancel} -> {(AlertAnswer ? alert.Accept : alert.Cancel)}");
                alert.SetResult(AlertAnswer);
            });
        }

        public static void LoadApplication(Application app)
        {
            app.PageAppearing += (sender, page) =>
            {
                if (!(page is IPageContainer<Page>))
                    Print("page: " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " " + page.Title));
            };
            app.DescendantAdded += (sender, e) => Attach(e.Element);
            foreach (Element element in app.Descendants())
                Attach(element);
            app.SendStart();
            app.MainPage.SendAppearing();
        }

        static void Attach(Element element)
        {
            if (element is Page page)
                page.IsPlatformEnabled = true;
            if (element is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    IReadOnlyList<Page> stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage.SendAppearing();
                };
            }
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class NoTicker : Ticker
        {
            /// <summary>
            /// This ticker never ticks, so animations don't advance, unlike Android's, which ticks
            /// each frame.
            /// </summary>
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Runs the action at once on the calling thread; Android queues it on the UI thread.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();

            public Ticker CreateTicker() => new NoTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (MD5 md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small:
                    case NamedSize.Caption: return 12;
                    case NamedSize.Medium:
                    case NamedSize.Body:
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// The cancellation token is ignored here, unlike on Android.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

            public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore();

            public void OpenUriAction(Uri uri) => Print("open: " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                // Callbacks run on thread-pool threads here, not on Android's UI thread.
                timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
            }

            public void QuitApplication() => Print("quit");

            /// <summary>
            /// Every view measures as zero by zero, where Android measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        class UserStore : IIsolatedStorageFile
        {
            /// <summary>
            /// Files go under the temp folder, not the app's own isolated store.
            /// </summary>
            static readonly string root = Path.Combine(Path.GetTempPath(), "phone-user-store");

            static string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(root);
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }
}
