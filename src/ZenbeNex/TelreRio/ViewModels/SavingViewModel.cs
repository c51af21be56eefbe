using System;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Models;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class SavingViewModel : BaseViewModel, IChartItem
    {
        private bool _isSelected;
        /// <summary>
        /// Obtiene o Establece la Url del Icono
        /// </summary>
        public string IconUrl { get; set; }

        /// <summary>
        /// Obtiene o establece el Codigo
        /// </summary>
        public string Code { get; set; } = "0";

        /// <summary>
        /// Obtiene o Establece el Valor
        /// </summary>
        public decimal Value { get; set; }

        public decimal ValueToSumFactor { get; set; }
        /// <summary>
        /// Percentage form of the factor for display. For example, a factor of 0.25 gives 25.
        /// </summary>
        public decimal ValueToSumPercentage { get => ValueToSumFactor * 100; }

        /// <summary>
        /// Obtiene o Establece el Color Incial de Gradiante
        /// </summary>
        public string GradientStartColor { get; set; } = "#7a7979";

        /// <summary>
        /// Obtiene o Establece el Color Final de Gradiante
        /// </summary>
        public string GradientEndColor { get; set; } = "#a7a7a7";
        /// <summary>
        /// Bar width is the parent's width times ValueToSumFactor, so the factor must be a fraction
        /// in 0..1. For example, 0.25 in a 400-wide parent gives a 100-wide bar.
        /// </summary>
        public Constraint RelativeWidthConstraint => Constraint.RelativeToParent(p => (p.Width) * Convert.ToDouble(ValueToSumFactor));

        public bool IsSelected
        {
            get => _isSelected;
            // Goes through SetProperty so that the chart sees selection changes.
            set => SetProperty(ref _isSelected, value);
        }

        // Interface Implementation
        public string Label => Title;
        /// <summary>
        /// Only the gradient start colour is used as the chart item's solid background.
        /// </summary>
        public Color BackgroundColor => Color.FromHex(GradientStartColor);
    }
}
