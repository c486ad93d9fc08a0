// Stand-ins for the phone's own services that the app calls: ending the process
// (Android.OS.Process), Xamarin.Essentials' Preferences, SecureStorage and PhoneDialer (whose served
// netstandard build throws), Plugin.Messaging's SMS, Plugin.Geolocator's GPS and
// ZXing.Mobile's camera scanner. Settings (environment variables):
//   PHONE_PREFERENCES  the file that keeps the preferences (default: phone-preferences.json
//                      in the user's local application data folder); SecureStorage's file
//                      is its name with ".secure" added
//   PHONE_GPS          the GPS fix as "latitude,longitude"; unset, the phone has no fix
//   PHONE_SCAN         the text the camera sees; unset, the scan is cancelled
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;

namespace Android.OS
{
    public static class Process
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;

        public static void KillProcess(int pid)
        {
            Xamarin.Forms.Forms.Print("process ended");
            if (pid == MyPid())
                Environment.Exit(0);
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        internal static string FilePath => Environment.GetEnvironmentVariable("PHONE_PREFERENCES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "phone-preferences.json");

        internal static Dictionary<string, string> Load(string path) => File.Exists(path)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
            : new Dictionary<string, string>();

        // Loads the file at path, makes the change and writes it back.
        internal static void Change(string path, Action<Dictionary<string, string>> change)
        {
            Dictionary<string, string> all = Load(path);
            change(all);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(all));
        }

        public static string Get(string key, string defaultValue) => Load(FilePath).TryGetValue(key, out string value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) => Load(FilePath).TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;

        public static void Set(string key, string value) => Change(FilePath, all => all[key] = value);

        public static void Set(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
    }

    // The phone keeps these in its keystore, apart from the preferences; the stand-in keeps them
    // in a file of their own beside the preferences' file.
    public static class SecureStorage
    {
        static string FilePath => Preferences.FilePath + ".secure";

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(Preferences.Load(FilePath).TryGetValue(key, out string value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            Preferences.Change(FilePath, all => all[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            bool removed = false;
            Preferences.Change(FilePath, all => removed = all.Remove(key));
            return removed;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Xamarin.Forms.Forms.Print("dial: " + number);
    }
}

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static CrossMessagingImplementation Current { get; } = new CrossMessagingImplementation();
    }

    public class CrossMessagingImplementation
    {
        public SmsMessenger SmsMessenger { get; } = new SmsMessenger();
    }

    public class SmsMessenger
    {
        public bool CanSendSms => true;

        public void SendSms(string recipient, string message) => Xamarin.Forms.Forms.Print($"sms: {recipient} {message}");
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        public double DesiredAccuracy { get; set; }

        public Task<Position> GetPositionAsync()
        {
            string fix = Environment.GetEnvironmentVariable("PHONE_GPS");
            if (string.IsNullOrEmpty(fix))
                return Task.FromException<Position>(new InvalidOperationException("No GPS fix"));
            string[] parts = fix.Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            });
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public Task<Result> Scan()
        {
            string text = Environment.GetEnvironmentVariable("PHONE_SCAN");
            return Task.FromResult(string.IsNullOrEmpty(text) ? null : new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
