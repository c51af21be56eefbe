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
            null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                // A set date is the one the picker shows.
                if (newValue is DateTime date)
                    ((ChromelessDatePicker)bindable).Date = date;
            });
        
        public DateTime? NullableDate
        {
            get => (DateTime?) GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }
        
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // A date picked in the picker is the nullable date too.
            if (propertyName == DateProperty.PropertyName)
                NullableDate = Date;
        }
    }
}
