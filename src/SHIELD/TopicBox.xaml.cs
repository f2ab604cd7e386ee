/*
 * Shows a topic name and makes the "long" indicator visible when the measured text does not fit
 * the grid width left beside the LIVE label. The same check runs again at Loaded priority whenever
 * the DataContext changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for TopicBox.xaml
    /// </summary>
    public partial class TopicBox : UserControl
    {        
        public TopicBox()
        {
            InitializeComponent();
          
        }
        /// <summary>
        /// Also called with null arguments from UserControl_DataContextChanged; neither argument is
        /// used.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {                
                
                // Content that is not a string leaves the indicator as it was.
                if (topicName.Content != null && topicName.Content is String)
                {                    
                    double width = gridTopicName.ActualWidth;
                    // LIVE only takes up width when it is shown.
                    if (lblLiveIndicator.Visibility == Visibility.Visible)
                    {
                        width -= lblLiveIndicator.ActualWidth;
                    }

                    double textWidth = MeasureString(topicName.Content as string).Width;
                    // For example, a 200-wide grid with a visible 40-wide LIVE label leaves 160,
                    // so text measuring 165 shows the indicator.
                    if (textWidth >= width)
                    {
                        lblLongIndicator.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        lblLongIndicator.Visibility = Visibility.Hidden;
                    }
                    
                }

            }
            finally
            { }


        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The widths are those of the last layout until the new topic is laid out, so the
                // check runs again once it is.
                Dispatcher.BeginInvoke(new Action(() => UserControl_Loaded(this, null)), System.Windows.Threading.DispatcherPriority.Loaded);
            }
            finally
            { }
        }

        /// <summary>
        /// Measures the unwrapped text in topicName's font family, style, weight, stretch and size,
        /// so the width compares with the label's own rendering.
        /// </summary>
        private Size MeasureString(string candidate)
        {
         
            var formattedText = new FormattedText(candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(topicName.FontFamily, topicName.FontStyle, topicName.FontWeight, topicName.FontStretch),
                topicName.FontSize,
                Brushes.Black, new NumberSubstitution());

            return new Size(formattedText.Width, formattedText.Height);
        }


    }
}
