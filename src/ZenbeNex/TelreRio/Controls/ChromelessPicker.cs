/*
 * Picker subclass adding one bindable string, DialogTitle, which defaults to null and binds one
 * way; nothing in this class reads it.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class ChromelessPicker : Picker
    {
        public static readonly BindableProperty DialogTitleProperty = 
            BindableProperty.Create(nameof(DialogTitle), typeof(string), typeof(ChromelessDatePicker),
                default(string), BindingMode.OneWay);

        public string DialogTitle
        {
            get => (string) GetValue(DialogTitleProperty);
            set => SetValue(DialogTitleProperty, value);
        }
    }
}
