using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    /// <summary>
    /// Date picker with a two-way bindable NullableDate beside the inherited Date, which cannot
    /// hold null.
    /// </summary>
    public class ChromelessDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = 
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(ChromelessDatePicker),
            null, BindingMode.TwoWay);
        
        public DateTime? NullableDate
        {
            get => (DateTime?) GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }
        
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // A date picked on the platform's picker (open while focused) lands in Date; a bound
            // date shows in it. Date moved by its bounds alone picks nothing. A picker that closes
            // with no date takes the date it shows (its day picked again changes no Date).
            if ((propertyName == DateProperty.PropertyName && IsFocused)
                || (propertyName == IsFocusedProperty.PropertyName && !IsFocused && !NullableDate.HasValue))
                NullableDate = Date;
            else if (propertyName == NullableDateProperty.PropertyName && NullableDate.HasValue)
                Date = NullableDate.Value;
        }
    }
}
