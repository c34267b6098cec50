/*
 * Builds postal-code label objects from an address search, previews them live and hands them to
 * the caller when the user confirms. The address search dialog fills the code and address fields.
 * Every checkbox, colour, size or load event runs 미리보기갱신, which rebuilds the objects through
 * 개체만들기, enables OK only when something would be created, and renders them into a bitmap. 확인_Click
 * builds the list once more into 만든개체, so the caller receives objects that match the final state
 * of the controls.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>개체 &gt; [우편번호] — 주소 검색으로 뽑은 우편번호 개체들을 만듭니다.
///
/// 만들어지는 개체는 라벨 왼쪽 위에 세로로 쌓입니다(우편번호 박스 → 주소 글자 → 바코드).</summary>
public partial class PostalComposeWindow : Window
{
    // 왼쪽 위 첫 자리.
    private const double 시작X = 4.5, 시작Y = 4.0;
    private const double 세로틈 = 1.5;    // 개체 사이 세로 간격

    /// <summary>만들어진 개체.</summary>
    public List<LabelObject> 만든개체 { get; } = new();

    public PostalComposeWindow()
    {
        InitializeComponent();

        // Each colour picker rebuilds the preview on change, and Loaded draws the first preview
        // once the controls exist.
        박스색.색변경됨 += _ => 미리보기갱신();
        주소색.색변경됨 += _ => 미리보기갱신();
        바코드색.색변경됨 += _ => 미리보기갱신();
        바코드배경.색변경됨 += _ => 미리보기갱신();
        Loaded += (_, _) => 미리보기갱신();
    }

    private void 바뀜(object sender, RoutedEventArgs e) => 미리보기갱신();

    private void 번호안내맞추기()
        => 번호없음.Visibility = string.IsNullOrEmpty(우편번호칸.Text)
            ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>직접 타자를 치지 못하게 입력칸 위에서 클릭을 가로챕니다(검색은 [주소 검색] 단추로만).</summary>
    private void 우편번호칸_클릭(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Marking the press handled keeps the text box from processing it, and the search dialog
        // opens instead.
        e.Handled = true;
        주소검색_Click(sender, e);
    }

    private void 주소검색_Click(object sender, RoutedEventArgs e)
    {
        var 창 = new AddressSearchWindow(주소칸.Text) { Owner = this };
        // A cancelled dialog or a null selection leaves every field unchanged.
        if (창.ShowDialog() != true || 창.선택주소 is not { } 주소) return;

        우편번호칸.Text = 주소.우편번호;
        주소칸.Text = 창.주소문자열;       // 조각들을 하나의 문장으로
        주소켬.IsChecked = true;         // 찾았으면 만들 것에 넣습니다 — 풀어 둔 채 남기지 않습니다
        고른주소.Text = "[" + 창.선택표기 + "] " + 창.주소문자열;
        미리보기갱신();
    }

    // ──── 개체 만들기 ────────────────────────────────────────────────────

    private List<LabelObject> 개체만들기()
    {
        var 만든것 = new List<LabelObject>();
        // Only the digits count. With 5 or 6 digits the box and barcode can be made, while any
        // other length, such as 4, still allows the address text.
        string 숫자 = PostalService.숫자만(우편번호칸.Text);
        bool 자리됨 = 숫자.Length is 5 or 6;
        // 형식 is "6자리" only for six digits and "5자리" otherwise, and it is used only when 자리됨 is
        // true.
        string 형식 = 숫자.Length == 6 ? "6자리" : "5자리";
        // 위치 is a running Y cursor that advances only when an object is added, so skipped objects
        // leave no gap: box at 4.0, address at 4.0+8+1.5=13.5, barcode at 13.5+10+1.5=25.0.
        double 위치 = 시작Y;

        if (자리됨 && 박스켬.IsChecked == true)
        {
            // Each digit gets 0.95 of the height, so five digits give a 38.0 wide box and six give
            // 45.6.
            double 높이 = 8.0;
            // 박스 폭이 곧 자리 폭
            만든것.Add(new PostalObject
            {
                위치X = 시작X, 위치Y = 위치,
                너비 = 높이 * 0.95 * 숫자.Length, 높이 = 높이,
                우편번호 = 숫자, 형식 = 형식,
                자리칸 = true, 숫자표시 = true, 바코드표시 = false,
                테두리표시 = 박스테두리.IsChecked == true,
                테두리색 = 박스색.색상Hex, 바코드색 = 박스색.색상Hex, 배경투명 = true
            });
            위치 += 높이 + 세로틈;
        }
        if (주소켬.IsChecked == true && !string.IsNullOrWhiteSpace(주소칸.Text))
        {
            double 높이 = 10.0;
            만든것.Add(new TextObject
            {
                위치X = 시작X, 위치Y = 위치, 너비 = 58, 높이 = 높이,
                내용 = 주소칸.Text.Trim(), 글자크기 = 9,
                글자색 = 주소색.색상Hex
            });
            위치 += 높이 + 세로틈;
        }
        if (자리됨 && 바코드켬.IsChecked == true)
        {
            double 높이 = 4.0;
            만든것.Add(new PostalObject
            {
                위치X = 시작X, 위치Y = 위치,
                너비 = PostalService.규격너비mm(숫자), 높이 = 높이,
                우편번호 = 숫자, 형식 = 형식,
                자리칸 = false, 숫자표시 = false, 바코드표시 = true,
                테두리표시 = false,
                바코드색 = 바코드색.색상Hex, 배경투명 = 바코드투명.IsChecked == true,
                배경색 = 바코드배경.색상Hex
            });
        }
        return 만든것;
    }

    // ──── 미리보기 ────────────────────────────────────────────────────────

    private void 미리보기_크기변경(object sender, SizeChangedEventArgs e) => 미리보기갱신();

    private void 미리보기갱신()
    {
        if (미리보기그림 is null || 번호없음 is null) return;   // 초기화 전 이벤트 (XAML 로드 순서)
        번호안내맞추기();
        var 개체들 = 개체만들기();
        // OK stays disabled while nothing would be created.
        확인버튼.IsEnabled = 개체들.Count > 0;
        미리보기설명.Text = 안내문구(개체들);

        if (개체들.Count == 0) { 미리보기그림.Source = null; return; }

        // 만들어지는 개체들을 캔버스로 보내기 전에 먼저 보여 줍니다.
        double 너비mm = 개체들.Max(개 => 개.위치X + 개.너비);
        double 높이mm = 개체들.Max(개 => 개.위치Y + 개.높이);
        // Objects start at 시작X and 시작Y, so the size is measured from there, and the 1 mm floor
        // keeps the bitmap from being zero-sized.
        double 그림너비mm = Math.Max(1.0, 너비mm - 시작X);
        double 그림높이mm = Math.Max(1.0, 높이mm - 시작Y);
        // Three preview pixels per screen pixel: MM_TO_DIP converts mm to device-independent pixels,
        // so 1 mm ≈ 11.34 px and a 40 mm wide stack renders 454 px wide.
        const double 확대 = 3 * SheetRenderer.MM_TO_DIP;
        int 픽셀너비 = (int)Math.Ceiling(그림너비mm * 확대);
        int 픽셀높이 = (int)Math.Ceiling(그림높이mm * 확대);
        var 안내그림 = new DrawingVisual();
        using (DrawingContext 그림판 = 안내그림.RenderOpen())
        {
            // The translate is pushed after the scale, so it acts in mm and moves the start point
            // to the bitmap origin, and the two Pops undo both.
            그림판.PushTransform(new ScaleTransform(확대, 확대));
            그림판.PushTransform(new TranslateTransform(-시작X, -시작Y));
            foreach (var 개 in 개체들)
                SheetRenderer.개체그리기(그림판, 개, null);
            그림판.Pop();
            그림판.Pop();
        }
        // At 96 DPI one bitmap pixel matches one device-independent unit, so the sizes computed
        // above hold.
        var 이미지 = new RenderTargetBitmap(
            픽셀너비, 픽셀높이, 96, 96,
            PixelFormats.Pbgra32);
        이미지.Render(안내그림);
        이미지.Freeze();
        미리보기그림.Source = 이미지;
    }

    private string 안내문구(List<LabelObject> 개체들)
    {
        string 숫자 = PostalService.숫자만(우편번호칸.Text);
        bool 자리됨 = 숫자.Length is 5 or 6;
        bool 바코드만드는요청 = 박스켬.IsChecked == true || 바코드켬.IsChecked == true;
        // A wrong digit count is reported only when the box or barcode is requested. Otherwise the
        // message falls through to the empty-choice or count text.
        if (!자리됨 && 바코드만드는요청)
            return 숫자.Length != 0
                ? $"우편번호가 {숫자.Length}자리입니다. 5자리 또는 6자리여야 우편번호 박스·바코드를 만듭니다."
                : "‘주소 검색’으로 우편번호를 채우세요.";
        if (개체들.Count == 0) return "만들 것을 하나 이상 골라 주세요.";
        return $"개체 {개체들.Count}개가 라벨 왼쪽 위에 세로로 놓입니다.";
    }

    // ──── 확인 / 취소 ─────────────────────────────────────────────────────

    private void 확인_Click(object sender, RoutedEventArgs e)
    {
        // The list is rebuilt from the current controls, and when it is empty the dialog stays
        // open.
        만든개체.Clear();
        만든개체.AddRange(개체만들기());
        if (만든개체.Count == 0) return;
        DialogResult = true;
    }

    /// <summary>
    /// Setting DialogResult closes the dialog and leaves 만든개체 untouched.
    /// </summary>
    private void 취소_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
