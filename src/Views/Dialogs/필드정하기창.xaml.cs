using System.Windows;

namespace DorvoVex.Views.Dialogs;

// SKELETON (issue 4): to be written for real.
public partial class 필드정하기창 : Window
{
    public List<string> 필드명 { get; } = new();
    public string 고른서식 { get; private set; } = "";

    public 필드정하기창()
    {
        InitializeComponent();
    }
}
