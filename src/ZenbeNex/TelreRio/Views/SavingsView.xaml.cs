using Xamarin.Essentials;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public partial class SavingsView : AppContentView
    {
        public SavingsView()
        {
            // InitializeComponent loads the XAML layout; named elements stay null until it has
            // run.
            InitializeComponent();

            // Year buttons, a bar per saving type, and a partner row that selects its pie slice.
            BindableLayout.SetItemTemplate(analyticYearsLayout, CreateYearButtonTemplate());
            BindableLayout.SetItemTemplate(aggregatedSavingsLayout, new DataTemplate(new SavingItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate));
            BindableLayout.SetItemTemplate(partnerSavingsLayout, CreatePartnerSavingTemplate());
        }
    }
}
