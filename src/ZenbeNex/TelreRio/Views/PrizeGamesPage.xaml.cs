/*
 * Page whose constructor passes a fixed key and an optional club id to its base, then builds its
 * XAML-compiled UI.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrizeGamesPage : Controls.AppContentPage
    {
        public PrizeGamesPage(int? clubId = null) : base("prize_games", clubId)
        {
            InitializeComponent();
        }
    }
}
