/*
 * Static helpers map a possibly null member view model to a value paired with a flag saying
 * whether member data was present.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views;

public partial class FamilyView : AppContentView
{
    private sealed partial class MemberBindings
    {
        /// <summary>
        /// A null member yields default, which is (null, false).
        /// </summary>
        private static (string NameFormatted, bool HasMemberInfo) GetName(MemberViewModel member) => member is { } e ? (e.NameFormatted, true) : default;
        private static object GetNameSource(MemberViewModel member) => member;
        private static (string CardCode, bool HasMemberInfo) GetCardCode(MemberViewModel member) => member is not null ? (member.CardCodeFormatted, true) : default;
        private static object GetCardCodeSource(MemberViewModel member) => member;
        /// <summary>
        /// The flag is true even for a null member, unlike GetName and GetCardCode.
        /// </summary>
        private static (MemberViewModel Member, bool HasMemberInfo) GetMember(MemberViewModel member) => (member, true);
    }
}
