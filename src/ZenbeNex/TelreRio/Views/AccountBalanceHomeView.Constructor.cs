/*
 * Gives this partial view class a constructor that only calls InitializeComponent.
 */
namespace ZenbeNex.TelreRio.Views
{
    public partial class AccountBalanceHomeView : Controls.AppMaterialContentView
    {
        public AccountBalanceHomeView() => InitializeComponent();
    }
}
