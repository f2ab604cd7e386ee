using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml: a small "please wait" window; the owner sets pbText and closes it.
    /// </summary>
    public partial class ProgressBar : Window
    {
        public ProgressBar()
        {
            InitializeComponent();
        }
    }
}
