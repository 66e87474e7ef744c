/*
 * Code-behind for one y-axis tick label, with the same two dependency properties as the x-axis
 * label. LineGraphControl builds one label per row, sets its text to a rounded multiple of the y
 * step, and binds its brush to the graph's LabelLineBrush, so brush changes carry through.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrivoVio.Wpf.Views
{
    public partial class LineGraphYAxisControl : UserControl
    {
        /// <summary>
        /// The "X" default shows only on a label created without text, and the shown creator in
        /// UpdateYAxis always sets the text.
        /// </summary>
        public static readonly DependencyProperty LegendTextProperty = DependencyProperty.Register("LegendText", typeof(string), typeof(LineGraphYAxisControl), new PropertyMetadata("X"));
        public string LegendText
        {
            get => (string)GetValue(LegendTextProperty);
            set => SetValue(LegendTextProperty, value);
        }

        public static readonly DependencyProperty LabelLineBrushProperty = DependencyProperty.Register("LabelLineBrush", typeof(Brush), typeof(LineGraphYAxisControl), new PropertyMetadata(Brushes.Black));
        public Brush LabelLineBrush
        {
            get => (Brush)GetValue(LabelLineBrushProperty);
            set => SetValue(LabelLineBrushProperty, value);
        }

        public LineGraphYAxisControl()
        {
            InitializeComponent();
        }
    }
}
