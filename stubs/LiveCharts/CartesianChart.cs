// Stand-in for the LiveCharts WPF chart control (LiveChartsCore.SkiaSharpView.WPF, not served here): a plain control
// carrying the chart's bindable properties; it draws nothing.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    public class CartesianChart : Control
    {
        /// <summary>
        /// These are registered with no default or change callback and typed as plain IEnumerable
        /// or object, so any value binds and setting one redraws nothing.
        /// </summary>
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(IEnumerable), typeof(CartesianChart));
        public static readonly DependencyProperty XAxesProperty =
            DependencyProperty.Register(nameof(XAxes), typeof(IEnumerable), typeof(CartesianChart));
        public static readonly DependencyProperty YAxesProperty =
            DependencyProperty.Register(nameof(YAxes), typeof(IEnumerable), typeof(CartesianChart));
        public static readonly DependencyProperty LegendTextPaintProperty =
            DependencyProperty.Register(nameof(LegendTextPaint), typeof(object), typeof(CartesianChart));

        public IEnumerable Series { get => (IEnumerable)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        public IEnumerable XAxes { get => (IEnumerable)GetValue(XAxesProperty); set => SetValue(XAxesProperty, value); }
        public IEnumerable YAxes { get => (IEnumerable)GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
        public object LegendTextPaint { get => GetValue(LegendTextPaintProperty); set => SetValue(LegendTextPaintProperty, value); }
    }
}
