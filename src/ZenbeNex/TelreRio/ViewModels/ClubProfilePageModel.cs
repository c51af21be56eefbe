/*
 * Wraps the club shown on the club profile page, stored exactly as given.
 */
namespace ZenbeNex.TelreRio.ViewModels
{
    public class ClubProfilePageModel : BaseViewModel
    {
        public ClubProfilePageModel(ClubViewModel club)
        {
            Club = club;
        }

        public ClubViewModel Club { get; }
    }
}
