using System.IO;
using System.Reflection;
using System.Windows;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// valsavel 라벨 V2 — '프로그램 정보'.
///
/// 버전·빌드 시각은 실행 파일에서 읽고, 사용 기한은 사용기한의 끝날이 있을 때만 보인다.
/// 업데이트 확인은 이 창을 닫으면서 업데이트요청=true로 표해 돌려준다.
/// </summary>
public partial class AboutWindow : Window
{
    /// <summary>이 창을 닫으면서 ‘업데이트 확인’을 눌렀으면 true.</summary>
    public bool 업데이트요청 { get; private set; }

    public AboutWindow()
    {
        InitializeComponent();
        채우기();
    }

    private void 채우기()
    {
        Version? 버전 = Assembly.GetExecutingAssembly().GetName().Version;
        var 표기 = 버전 is null ? "-" : $"v{버전.Major}.{버전.Minor}.{버전.Build}";

        버전뱃지.Text = 표기;
        값제품.Text = "valsavel 라벨 V2";
        값버전.Text = 표기;
        저작권.Text = $"© {DateTime.Now.Year} valsavel. All rights reserved.";

        // 빌드 시각 — 이 실행 파일이 만들어진 날. 못 읽으면 적지 않는다.
        try
        {
            var 실행파일 = Environment.ProcessPath;
            // ProcessPath can be null or empty, for example under some hosts. Without a readable
            // file the build row stays blank and the copied text shows an empty "(빌드 )".
            if (!string.IsNullOrEmpty(실행파일) && File.Exists(실행파일))
                빌드날짜.Text = File.GetLastWriteTime(실행파일).ToString("yyyy. M. d.");
        }
        catch
        {
            // 빌드 시각은 곁가지 — 못 읽어도 창은 마저 그려진다.
        }

        // The expiry box stays collapsed unless 사용기한.끝날 has a value. A missing 남은날 is shown as 0
        // days rather than hiding the line.
        if (사용기한.끝날 is { } 끝날)
        {
            기한칸.Visibility = Visibility.Visible;
            var 남은 = 사용기한.남은날 ?? 0;
            기한글.Text = $"{끝날:yyyy년 M월 d일}까지 사용할 수 있습니다({남은}일 남음).";
        }
    }

    private void 정보복사_Click(object sender, RoutedEventArgs e)
    {
        // 문의할 때 보낼 두 줄 — 제품·버전·빌드.
        var 글 = new System.Text.StringBuilder()
            .AppendLine($"제품 : {값제품.Text}")
            .AppendLine($"버전 : {값버전.Text}  (빌드 {빌드날짜.Text})")
            .ToString();

        try
        {
            // Clipboard.SetText can throw while another process holds the clipboard. The catch
            // then shows the same text in a message box so it can still be read off.
            Clipboard.SetText(글);
            안내("정보를 복사했습니다. 문의 시 함께 보내 주세요.");
        }
        catch
        {
            // 클립보드가 잠겨 있으면 적힌 글로 보여 준다.
            MessageBox.Show(this, 글, "프로그램 정보", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void 안내(string 글) =>
        MessageBox.Show(this, 글, "프로그램 정보", MessageBoxButton.OK, MessageBoxImage.Information);

    /// <summary>업데이트 확인 — 요청을 표하고 창을 닫는다.</summary>
    private void 업데이트확인_Click(object sender, RoutedEventArgs e)
    {
        // The flag must be set before Close, because the caller reads it after the window returns.
        업데이트요청 = true;
        Close();
    }

    private void 닫기_Click(object sender, RoutedEventArgs e) => Close();
}
