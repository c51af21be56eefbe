/*
 * Data holder for one account member with two display properties derived on each read.
 */
using System;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class MemberViewModel
        : BaseViewModel
    {
        public long Id { get; set; }

        public MemberTypes Type { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CardCode { get; set; }

        /// <summary>
        /// E.g. "First" and "Last" give "First L."; a null or empty LastName leaves FirstName
        /// alone.
        /// </summary>
        public string NameFormatted => FirstName + (String.IsNullOrEmpty(LastName) ? String.Empty : " " + LastName.Substring(0, 1) + ".");

        public string CardCodeFormatted => MemberHelper.FormatCardCode(CardCode);
    }
}
