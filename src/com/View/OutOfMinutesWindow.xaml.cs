/*
 * Offer dialog: Buy sets DialogResult to true, closing it with ShowDialog returning true; closing
 * it any other way does not.
 */
using System.Windows;
using MineTec.Localization;

namespace MineTec.com.View
{
    public partial class OutOfMinutesWindow : Window
    {
        public OutOfMinutesWindow()
        {
            InitializeComponent();
            WindowAppearance.Apply(this, "\uE917");
        }

        private void BuyMinutes_Click(object? sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
