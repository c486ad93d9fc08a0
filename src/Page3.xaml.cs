/*
 * Shows the caller's string in a label and pops itself from the navigation stack when its button
 * is clicked.
 */
using Plugin.Messaging;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomRenderer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page3 : ContentPage
    {
        public Page3(string Str)
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates lbStr.
            lbStr.Text = Str;
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {

            Navigation.PopAsync();

        }
    }
}
