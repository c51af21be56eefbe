using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Effects
{
    /// <summary>
    /// Draws a shadow of the given colour and blur radius behind a label's text. The platform
    /// effect registered as "ZenbeNex.LabelShadowEffect" does the drawing; without one the label
    /// shows no shadow.
    /// </summary>
    public class LabelShadowEffect : RoutingEffect
    {
        public LabelShadowEffect() : base("ZenbeNex.LabelShadowEffect")
        {
        }

        public float Radius { get; set; }

        public Color Color { get; set; }
    }
}
