using System.Windows;

namespace DorvoVex;

// SKELETON (issue 9): to be written for real.
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
