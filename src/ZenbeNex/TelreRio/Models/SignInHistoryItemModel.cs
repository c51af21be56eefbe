/*
 * One entry of the sign-in history. Only CardCode and TimeStamp are serialized, and TimeStamp
 * defaults to the creation time.
 */
using System;
using Newtonsoft.Json;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Models
{
    public class SignInHistoryItemModel
    {
        public string CardCode { get; set; }

        [JsonIgnore]
        public string CardCodeFormatted
        {
            get { return MemberHelper.FormatCardCode(CardCode); }
        }

        public DateTime TimeStamp { get; set; } = DateTime.Now;
    }
}
