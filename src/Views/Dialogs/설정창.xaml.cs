using System.Windows;
using DorvoVex.Models;

namespace DorvoVex.Views.Dialogs;

// SKELETON (issue 10): to be written for real. ShowDialog() == true when the project's print settings changed.
public partial class 설정창 : Window
{
    public 설정창(LabelProject 프로젝트)
    {
        InitializeComponent();
    }
}
