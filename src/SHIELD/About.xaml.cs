using System.Windows;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for About.xaml: the caller fills the texts and shows it as a dialog.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
