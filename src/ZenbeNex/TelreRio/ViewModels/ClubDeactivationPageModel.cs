/*
 * Holds the club shown on the deactivation page, rejecting a null club at construction with
 * ArgumentNullException.
 */
using System;
namespace ZenbeNex.TelreRio.ViewModels
{
    public class ClubDeactivationPageModel : BaseViewModel
    {
        public ClubDeactivationPageModel(ClubViewModel club)
        {
            if (club == null)
            {
                throw new ArgumentNullException("club cannot be null");
            }

            Club = club;
        }

        public ClubViewModel Club { get; }
    }
}
