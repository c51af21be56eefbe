/*
 * Holds the in-memory profile of the signed-in member, as filled by AuthenticationContext.
 */
using System;

namespace ZenbeNex.TelreRio.Models
{
    public class MemberModel
    {
        public long Id { get; set; }

        public long AccountId { get; set; }

        public int TypeId { get; set; }

        public string CardCode { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool RequirePasswordChange { get; set; }

        /// <summary>
        /// True for five minutes after LastSync. With a default LastSync the difference is huge, so
        /// the result is false.
        /// </summary>
        public bool IsSynced => (DateTime.Now - LastSync).TotalMinutes < 5;

        public DateTime LastSync { get; set; }

        public bool RequireProfileUpdate => !HasMandatoryData || !HasTermAgreement || !HasPrivacyAgreement;

        /// <summary>
        /// The agreement, collect and redeem flags default to true. A member built without server
        /// data, such as a restored one, therefore does not require a profile update and is not
        /// blocked.
        /// </summary>
        public bool HasMandatoryData { get; set; } = true;

        public bool HasTermAgreement { get; set; } = true;

        public bool HasPrivacyAgreement { get; set; } = true;

        public bool CanCollect { get; set; } = true;

        public bool CanRedeem { get; set; } = true;

        public string PublicKey { get; set; } = string.Empty;
    }
}
