using Xamarin.Forms;

namespace CustomRenderer
{
    // Its look is drawn by the phone's renderer.
    public class MyEntry : Entry
    {
    }
}
