/*
 * Shows a draggable window whose XAML bindings read from the TestPlayerModel passed in as its
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for TestPlayerMessageBox.xaml
    /// </summary>
    public partial class TestPlayerMessageBox : Window
    {
        /// <summary>
        /// A plain settable flag; nothing in this class reads or writes it.
        /// </summary>
        public bool IsOpened { get; set; } 
        public TestPlayerMessageBox(PELRARA.TestPlayerModel objTestPlayerModel)
        {
            InitializeComponent();
            this.DataContext = objTestPlayerModel;
        }
        private void Mouse_DragMove(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
