/*
 * Entry subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class ChromelessEntry : Entry
    {
    }
}
