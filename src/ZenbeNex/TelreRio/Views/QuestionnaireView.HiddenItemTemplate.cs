/*
 * Supplies a data template that turns each item into an empty, hidden stack layout, so those items
 * show nothing.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        private static DataTemplate CreateHiddenItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    IsVisible = false
                };
                // Marked headless so Xamarin.Forms can drop the layout's native renderer instead
                // of creating one.
                CompressedLayout.SetIsHeadless(layout, true);
                return layout;
            });
        }
    }
}
