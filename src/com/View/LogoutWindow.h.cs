/*
 * Confirmation dialog: only Yes sets DialogResult to true, which closes it, so ShowDialog returns
 * true; any other way out does not.
 */
using System.Windows;

namespace MineTec.com.View
{
    /// <summary>
    /// Interaction logic for LogoutWindow.xaml
    /// </summary>
    public partial class LogoutWindow : Window
    {
        public LogoutWindow()
        {
            InitializeComponent();
            WindowAppearance.Apply(this, "\uE8AC");
        }

        private void Yes_Click(object? sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
