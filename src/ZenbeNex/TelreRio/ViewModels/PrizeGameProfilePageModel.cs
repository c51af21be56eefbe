/*
 * Page-level holder that keeps the prize game view model passed in at construction and exposes it
 * read-only for binding.
 */
namespace ZenbeNex.TelreRio.ViewModels
{
    public class PrizeGameProfilePageModel : BaseViewModel
    {
        #region Constructors
        public PrizeGameProfilePageModel(PrizeGameViewModel prizeGame)
        {
            PrizeGame = prizeGame;
        }
        #endregion

        #region Properties
        public PrizeGameViewModel PrizeGame { get; }
        #endregion
    }
}
