using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// valsavel 라벨 V2 — '주소 검색'.
/// 검색어를 넣으면 일치하는 주소를 보여 주고, 고른 주소를 고른 표기(도로명/지번/영문)의 글로 건넨다.
/// </summary>
public partial class AddressSearchWindow : Window
{
    /// <summary>검색 한 판이 오가는 동안에는 다른 검색을 받지 않는다.</summary>
    private bool _찾는중;

    /// <summary>사용자가 고른 주소. 사용자가 ‘확인’을 누르기 전까지는 없음.</summary>
    public AddressService.주소? 선택주소 { get; private set; }

    /// <summary>고른 표기의 주소 글(고른 주소가 없으면 빈 글).</summary>
    public string 주소문자열
    {
        get
        {
            var 주 = 선택주소;
            return 주 is null ? "" : 표기고르기(주);
        }
    }

    /// <summary>사용자가 고른 라디오(도로명/지번/영문).</summary>
    public string 선택표기 { get; private set; } = "도로명";

    /// <summary>처음 검색어를 칸에 넣고, 창이 뜨면 입력칸부터 잡는다.</summary>
    public AddressSearchWindow(string? 처음검색어 = null)
    {
        InitializeComponent();
        검색어.Text = 처음검색어 ?? "";
        Loaded += (_, _) =>
        {
            검색어.Focus();
            검색어.SelectAll();
        };
    }

    private async void 검색_Click(object sender, RoutedEventArgs e)
    {
        // Pressing Enter and clicking both reach here. The flag keeps a second search from
        // starting while one is awaited, since the button alone only blocks clicks.
        if (_찾는중) return;
        _찾는중 = true;
        검색버튼.IsEnabled = false;
        안내문.Visibility = Visibility.Visible;
        안내문.Text = "찾는 중…";

        AddressService.검색결과 결과;
        try
        {
            결과 = await AddressService.검색(검색어.Text);
        }
        finally
        {
            // Reset in finally so a throwing search does not leave the button disabled. The
            // exception still propagates past this async void handler.
            _찾는중 = false;
            검색버튼.IsEnabled = true;
        }

        결과목록.ItemsSource = 결과.목록;
        // The notice stays visible over a non-empty list when the service sends an 알림. It moves to
        // the bottom so it does not cover the results.
        안내문.Visibility = (결과.목록.Count == 0 || 결과.알림.Length > 0)
            ? Visibility.Visible : Visibility.Collapsed;
        안내문.Text = 결과.알림.Length > 0 ? 결과.알림
            : string.IsNullOrWhiteSpace(검색어.Text) ? "검색어를 입력하고 ‘검색’을 누르세요."
            : $"‘{검색어.Text}’에 맞는 주소가 없습니다.\n도로명·건물명·지번·우편번호로 다시 찾아보세요.";
        안내문.VerticalAlignment = 결과.목록.Count > 0 ? VerticalAlignment.Bottom : VerticalAlignment.Center;

        // 영문 주소가 하나라도 있으면 영문 표기를 고를 수 있게 한다(없으면 라디오를 잠근다).
        var 영문있음 = 결과.목록.Any(주 => 주.영문.Length > 0);
        영문선택.IsEnabled = 영문있음;
        영문선택.ToolTip = 영문있음 ? null : "이 주소 원천은 영문 주소를 주지 않습니다.";
        if (!영문있음)
        {
            // If 영문 was checked and no result has an English form, the choice falls back to 도로명.
            // This keeps 주소문자열 from returning an empty string.
            if (영문선택.IsChecked == true) 도로명선택.IsChecked = true;
        }

        // Selecting the first row fires 결과_선택변경, which enables 확인. An empty result leaves 확인
        // disabled.
        if (결과.목록.Count > 0) 결과목록.SelectedIndex = 0;
    }

    private void 검색어_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        e.Handled = true;
        검색_Click(sender, new RoutedEventArgs());
    }

    private void 결과_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter is passed on unless a 주소 is selected, so the key is not swallowed when nothing can
        // be confirmed.
        if (e.Key != Key.Enter || 결과목록.SelectedItem is not AddressService.주소) return;
        e.Handled = true;
        확인_Click(sender, new RoutedEventArgs());
    }

    private void 결과_선택변경(object sender, System.Windows.Controls.SelectionChangedEventArgs e) =>
        확인버튼.IsEnabled = 결과목록.SelectedItem is AddressService.주소;

    private void 결과_더블클릭(object sender, MouseButtonEventArgs e)
    {
        if (결과목록.SelectedItem is AddressService.주소)
            확인_Click(sender, new RoutedEventArgs());
    }

    private void 확인_Click(object sender, RoutedEventArgs e)
    {
        if (결과목록.SelectedItem is not AddressService.주소 주) return;
        선택주소 = 주;
        선택표기 = 지번선택.IsChecked == true ? "지번"
            : 영문선택.IsChecked == true ? "영문" : "도로명";
        // Setting DialogResult closes the dialog. 선택주소 and 선택표기 are assigned first so the caller
        // sees them.
        DialogResult = true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    /// <summary>고른 표기(도로명/지번/영문)에 맞는 주소 글.</summary>
    private string 표기고르기(AddressService.주소 주) =>
        선택표기 switch
        {
            "지번" => 주.지번,
            "영문" => 주.영문,
            _      => 주.도로명,
        };
}
