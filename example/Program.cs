// Plays the phone's part: starts the platform stand-in, then the app; the stand-in prints
// each page shown and each alert.
using Xamarin.Forms;

Forms.Init();
Forms.LoadApplication(new CustomRenderer.App());
