/*
 * Dialog window whose code-behind only builds its XAML content and closes itself from a click
 * handler.
 */
using System.Windows;

namespace DorvoVex.Views.Dialogs
{
    public partial class ShortcutsWindow : Window
    {
        public ShortcutsWindow()
        {
            InitializeComponent();
        }

        private void 닫기_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
