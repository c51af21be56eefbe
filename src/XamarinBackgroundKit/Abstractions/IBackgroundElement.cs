/*
 * Lets an element expose its Background and be told of a change, receiving both the old and the
 * new value.
 */
using XamarinBackgroundKit.Controls;

namespace XamarinBackgroundKit.Abstractions
{
    public interface IBackgroundElement
    {
        Background Background { get; }
        void OnBackgroundChanged(Background oldValue, Background newValue);
    }
}
