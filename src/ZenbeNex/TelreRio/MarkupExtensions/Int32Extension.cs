/*
 * XAML markup extension that returns its Value boxed as an int, so markup can supply a typed
 * integer instead of a string.
 */
using System;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.MarkupExtensions
{
    public sealed class Int32Extension : IMarkupExtension
    {
        public Int32Extension()
        {
        }

        public int Value { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Value;
        }
    }
}
