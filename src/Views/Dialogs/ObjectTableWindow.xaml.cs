using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Views.Controls;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// 표 개체 꾸미기 창 — 행 수·열 수·칸 배경색·선 색과 두께를 손본다.
///
/// 미리보기는 확인 버튼을 누르는 것으로 하지 않는다 — 값을 손볼 때마다 지금 손보는 표를
/// 460픽셀 폭의 그림으로 구워 비춘다.
/// </summary>
public partial class ObjectTableWindow : Window
{
    private readonly TableObject _원본;
    private readonly TableObject _사본;
    /// <summary>
    /// Starts true so the change events raised while the constructor fills the fields are ignored.
    /// </summary>
    private bool _채우는중 = true;

    public ObjectTableWindow(TableObject 개체)
    {
        InitializeComponent();

        _원본 = 개체;
        _사본 = (TableObject)개체.복제();

        행칸.Text = _사본.행.ToString(CultureInfo.InvariantCulture);
        열칸.Text = _사본.열.ToString(CultureInfo.InvariantCulture);
        선두께칸.Text = _사본.선두께.ToString("0.##", CultureInfo.InvariantCulture);
        선색칸.색상Hex = _사본.선색;
        배경색칸.색상Hex = _사본.배경색;
        배경투명칸.IsChecked = _사본.배경투명;

        // 팔레트 조각을 누르면 바뀜이 달려온다(미리보기 갱신 포함)
        선색칸.색변경됨 += _ => 바뀜(this, new RoutedEventArgs());
        배경색칸.색변경됨 += _ => 바뀜(this, new RoutedEventArgs());

        _채우는중 = false;

        다시그리기();

        Loaded += (_, _) => 행칸.Focus();
    }

    private void 바뀜(object sender, RoutedEventArgs e)
    {
        if (_채우는중) return;
        사본에담기();
        다시그리기();
    }

    // ───────────────── 스핀형 숫자칸(누름단추의 Tag가 가리키는 칸을 올리고 내린다)

    private void 스핀올림_Click(object sender, RoutedEventArgs e) => 스핀(sender, 1);

    private void 스핀내림_Click(object sender, RoutedEventArgs e) => 스핀(sender, -1);

    private static void 스핀(object sender, int 방향)
    {
        if (sender is FrameworkElement 단추 && 단추.Tag is TextBox 칸)
            WheelNumber.증감(칸, 방향);
    }

    /// <summary>입력 칸에서 값을 뽑아 사본에 담는다 — 못 읽는 값은 그대로 둔다.</summary>
    private void 사본에담기()
    {
        // The parsed double is truncated to an int, so "2.7" gives 2 rows; anything below 1
        // becomes 1.
        if (숫자(행칸.Text) is double 행) _사본.행 = Math.Max(1, (int)행);
        if (숫자(열칸.Text) is double 열) _사본.열 = Math.Max(1, (int)열);
        // A zero or negative thickness is ignored, and the previous value stays.
        if (숫자(선두께칸.Text) is double 선) { if (선 > 0) _사본.선두께 = 선; }
        _사본.선색 = 선색칸.색상Hex;
        _사본.배경색 = 배경색칸.색상Hex;
        _사본.배경투명 = 배경투명칸.IsChecked == true;
    }

    /// <summary>입력 칸의 숫자 — 못 읽으면 null.</summary>
    private static double? 숫자(string 글)
        => double.TryParse(글.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double 값)
            ? 값 : null;

    /// <summary>
    /// 지금 손보는 표를 받은 칸에 구워 비춘다. 그리는 범위는 표의 너비×높이에 선두께의
    /// 절반씩 더한 크기(가에 선 두께의 절반만큼 더 그려야 잘리지 않는다).
    /// </summary>
    private void 다시그리기()
    {
        var 복사본 = (TableObject)_사본.복제();
        복사본.위치X = 0;
        복사본.위치Y = 0;
        double 선두께절반 = 복사본.선두께 / 2.0;
        double 묶음너비 = 복사본.너비 + 선두께절반 * 2;
        double 묶음높이 = 복사본.높이 + 선두께절반 * 2;

        // Example: a 100×40 mm table with 1 mm lines is drawn over 101×41 mm, so the scale is
        // about 4.55 and the bitmap is 187 pixels tall.
        double 배율 = 460.0 / 묶음너비;
        int 세로픽셀 = Math.Max(1, (int)Math.Round(묶음높이 * 배율));

        var 그림 = new DrawingVisual();
        using (DrawingContext dc = 그림.RenderOpen())
        {
            dc.PushTransform(new ScaleTransform(배율, 배율));
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, 묶음너비, 묶음높이));
            dc.PushTransform(new TranslateTransform(선두께절반, 선두께절반));   // 가 모서리가 이미지 안에 보이게
            SheetRenderer.개체그리기(dc, 복사본, null);
            dc.Pop();
            // Two pops match the two pushed transforms, the scale and the shift.
            dc.Pop();
        }

        var 사진 = new RenderTargetBitmap(460, 세로픽셀, 96, 96, PixelFormats.Pbgra32);
        사진.Render(그림);
        사진.Freeze();
        미리보기그림.Source = 사진;
    }

    private void 적용_Click(object sender, RoutedEventArgs e)
    {
        사본에담기();   // 안 잡힌 마지막 입력칸의 값도 반영

        _원본.행 = _사본.행;
        _원본.열 = _사본.열;
        _원본.선두께 = _사본.선두께;
        _원본.선색 = _사본.선색;
        _원본.배경색 = _사본.배경색;
        _원본.배경투명 = _사본.배경투명;
        // Runs after the new row and column counts are set on the original, so the tidy-up sees
        // the final grid size.
        _원본.병합정리();
        DialogResult = true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
