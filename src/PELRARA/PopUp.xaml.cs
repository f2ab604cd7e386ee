using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for PopUp.xaml: progress window; callers set the texts, show the buttons they need and wire them.
    /// </summary>
    public partial class PopUp : Window
    {
        public PopUp()
        {
            InitializeComponent();
        }
    }
}
