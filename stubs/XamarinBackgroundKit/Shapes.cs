// Stand-in for XamarinBackgroundKit's shapes and its Layouts namespace (compiled into the app's assembly).
using Xamarin.Forms;

namespace XamarinBackgroundKit.Shapes
{
    /// <summary>
    /// The outline a MaterialShapeView is painted in.
    /// </summary>
    public interface IBackgroundShape
    {
    }

    /// <summary>
    /// Base of the shapes; a shape's values are bindable.
    /// </summary>
    public abstract class BaseShape : BindableObject, IBackgroundShape
    {
    }

    public class RoundRect : BaseShape
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(RoundRect), new CornerRadius());

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}

namespace XamarinBackgroundKit.Layouts
{
    /// <summary>
    /// Placeholder: the app imports this namespace but uses nothing in it.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
