using System.Windows;
using System.Windows.Controls;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// 새 표의 필드 정하기 — 필드 이름을 한 줄에 하나씩 적거나 준비된 서식에서 시작한다.
/// 확인하면 `필드명`과 고른 서식의 이름(`고른서식`, 직접 적었으면 빈 글)을 담아 돌아간다.
/// </summary>
public partial class 필드정하기창 : Window
{
    private const string 직접입력 = "직접 입력";

    /// <summary>준비된 필드 묶음.</summary>
    private static readonly 자료서식[] _서식들 =
    [
        new("주소록", ["이름", "우편번호", "주소", "전화"]),
        new("명찰", ["이름", "소속", "직함"]),
        new("상품 가격표", ["상품명", "규격", "가격", "바코드"]),
        new("보내는 사람", ["보내는분", "우편번호", "주소", "전화"]),
    ];

    public List<string> 필드명 { get; } = new();
    public string 고른서식 { get; private set; } = "";

    public 필드정하기창()
    {
        InitializeComponent();
        서식콤보.Items.Add(직접입력);
        foreach (var 서식 in _서식들) 서식콤보.Items.Add(서식.이름);
        서식콤보.SelectedIndex = 0;
        Loaded += (_, _) => 필드칸.Focus();
    }

    private void 서식_바뀜(object sender, SelectionChangedEventArgs e)
    {
        if (_서식들.FirstOrDefault(서식 => 서식.이름 == 서식콤보.SelectedItem as string) is { } 고른)
            필드칸.Text = string.Join(Environment.NewLine, 고른.필드);
    }

    private void 필드칸_바뀜(object sender, TextChangedEventArgs e) => 필드수.Text = $"필드 {이름들().Count}개";

    /// <summary>적힌 이름들 — 앞뒤 빈칸을 떼고 빈 줄은 뺀다.</summary>
    private List<string> 이름들() =>
        필드칸.Text.Split('\n').Select(줄 => 줄.Trim()).Where(줄 => 줄.Length > 0).ToList();

    private void 확인_Click(object sender, RoutedEventArgs e)
    {
        var 적힌이름 = 이름들();
        if (적힌이름.Count == 0) { 알림("필드 이름을 하나 이상 적어 주세요."); return; }
        // 표의 열 이름은 대소문자를 가리지 않으므로 같은 이름으로 본다.
        var 겹침 = 적힌이름.GroupBy(n => n, StringComparer.OrdinalIgnoreCase).Where(묶음 => 묶음.Count() > 1).Select(묶음 => 묶음.Key).ToList();
        if (겹침.Count > 0) { 알림("같은 필드 이름이 두 번 이상 있습니다 — " + string.Join(", ", 겹침)); return; }
        필드명.Clear();
        필드명.AddRange(적힌이름);
        고른서식 = 서식콤보.SelectedItem as string is { } 서식 && 서식 != 직접입력 ? 서식 : "";
        DialogResult = true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    private void 알림(string 글) =>
        MessageBox.Show(this, 글, "새 표", MessageBoxButton.OK, MessageBoxImage.Information);
}
