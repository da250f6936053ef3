using System.Windows;

namespace BraviBexControl
{
    /// <summary>
    /// Interaction logic for ShortcutTitleWindow.xaml
    /// </summary>
    public partial class ShortcutTitleWindow : Window
    {
        public ShortcutTitleWindow()
        {
            InitializeComponent();
            txtTitle.Focus();
        }

        /// <summary>
        /// Shows the window modally; returns the title typed, or null on cancel.
        /// </summary>
        public static new string Show()
        {
            ShortcutTitleWindow window = new ShortcutTitleWindow();
            if (window.ShowDialog() == true)
                return window.txtTitle.Text.Trim();
            return null;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
