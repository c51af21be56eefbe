/*
 * Code-behind for a XAML-defined view built on AppContentView.
 */
namespace ZenbeNex.TelreRio.Views
{
    using Controls;

    public partial class FamilyView : AppContentView
    {
        public FamilyView()
        {
            // Loads the XAML content; named elements stay unset until this runs.
            this.InitializeComponent();
        }
    }
}
