/*
 * Builds a flyout page whose menu shows the AppCoName property and whose detail is a
 * HybridWebViewPage at the AppHomeUrl property; either key missing throws.
 */
using Xamarin.Forms;

namespace CustomRenderer
{
    public class MasterDetailPage1 : FlyoutPage
    {
        public MasterDetailPage1()
        {
            Flyout = new ContentPage
            {
                Title = "菜单",
                Content = new Label { Text = Application.Current.Properties["AppCoName"]?.ToString(), Margin = 20 }
            };
            Detail = new HybridWebViewPage(Application.Current.Properties["AppHomeUrl"]?.ToString());
        }
    }
}
