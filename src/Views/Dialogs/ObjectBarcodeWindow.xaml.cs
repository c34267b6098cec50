/*
 * Edits a barcode object through a private clone. The constructor loads the clone's values into
 * the controls while a flag mutes change handlers. Each later edit copies the controls into the
 * clone, refreshes the input hint, then re-encodes and redraws the preview. Only Apply writes the
 * edited fields back to the original object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>바코드 개체를 고치는 창입니다.
/// 왼쪽에는 심볼로지, 값, 문자 표시, 글꼴, 색을 둡니다.
///
/// <para>값칸·심볼로지·옵션을 고치면 오른쪽 미리보기가 곧바로 새로 그려지므로
/// 인쇄해 보기 전에 읽히는 바코드가 나오는지 확인할 수 있습니다.
/// 값이 심볼로지 규칙에 어긋나면 그 이유를 안내글로 보여 줍니다.</para></summary>
public partial class ObjectBarcodeWindow : Window
{
    // ===== 화면 밖 보조 =====

    private static readonly Brush 경고색 = new SolidColorBrush(Color.FromRgb(0xC8, 0x20, 0x26));

    private readonly BarcodeObject _원본;

    private readonly BarcodeObject _사본;

    /// <summary>
    /// Stays true while the constructor fills the controls, so 바뀜 ignores the change events those
    /// assignments raise.
    /// </summary>
    private bool _채우는중 = true;

    public ObjectBarcodeWindow(BarcodeObject 개체)
    {
        InitializeComponent();
        _원본 = 개체;
        // Working on a clone leaves the original untouched when the window is cancelled.
        _사본 = (BarcodeObject)개체.복제();

        FontCatalog.콤보채우기(글꼴콤보);
        콤보맞추기(종류콤보, _사본.심볼로지);
        콤보맞추기(글꼴콤보, _사본.문자글꼴);
        값칸.Text = _사본.값;
        문자표시칸.IsChecked = _사본.문자표시;
        색칸.색상Hex = _사본.바코드색;
        // Colour changes go through the same 바뀜 path as the other controls.
        색칸.색변경됨 += _ => 바뀜(this, new RoutedEventArgs());

        _채우는중 = false;
        안내갱신();
        다시그리기();

        Loaded += (_, _) => 값칸.Focus();
    }

    // ===== 콤보 =====

    /// <summary>개체 값과 같은 항목을 골라 줍니다. 목록에 없으면 입력칸에 그대로 적습니다.</summary>
    private static void 콤보맞추기(ComboBox 콤보, string 값)
    {
        for (int 칸 = 0; 칸 < 콤보.Items.Count; 칸++)
        {
            if (Views.Controls.콤보맞춤.표시값(콤보.Items[칸]) == 값)
            {
                콤보.SelectedIndex = 칸;
                return;
            }
        }

        // An editable combo such as the font box keeps an unlisted value as text. A fixed list
        // falls back to its first item.
        if (콤보.IsEditable) 콤보.Text = 값;
        else 콤보.SelectedIndex = 0;
    }

    // ===== 미리보기 =====

    private void 바뀜(object sender, RoutedEventArgs e)
    {
        if (_채우는중) return;
        사본에담기();
        안내갱신();
        다시그리기();
    }

    private void 사본에담기()
    {
        _사본.심볼로지 = Views.Controls.콤보맞춤.표시값(종류콤보.SelectedItem);
        _사본.값 = 값칸.Text;
        _사본.문자표시 = 문자표시칸.IsChecked == true;
        // An empty font box keeps the font the clone already had.
        _사본.문자글꼴 = 글꼴콤보.Text.Length > 0
            ? 글꼴콤보.Text
            : _사본.문자글꼴;
        _사본.바코드색 = 색칸.색상Hex;
    }

    private void 안내갱신() =>
        값안내.Text = BarcodeService.바코드입력안내(_사본.심볼로지);

    private void 다시그리기()
    {
        바코드결과 결과 =
            BarcodeService.인코딩(_사본, null);

        string 점검 = BarcodeService.체크디지트안내(
            _사본.심볼로지, _사본.값);
        체크디지트줄.Text = 점검;
        체크디지트줄.Foreground = 점검.Contains("틀립니다") ? 경고색 :
            (Brush)FindResource("Text3");

        if (!결과.성공)
        {
            미리보기그림.Visibility = Visibility.Collapsed;
            안내글.Visibility = Visibility.Visible;
            // A blank value shows a prompt instead of the encoder's error text.
            안내글.Text = _사본.값.Trim().Length == 0
                ? "값을 먼저 넣어 주세요."
                : 결과.오류;
            상태줄.Text = "⚠ " + 결과.오류;
            상태줄.Foreground = 경고색;
            return;
        }

        // 개체 너비에 비해 모듈이 너무 좁으면 인쇄해 보기 전에 알려 줍니다.
        string 판독경고 = BarcodeService.판독성경고(
            _사본.너비, 결과.가로모듈);
        상태줄.Text = 판독경고.Length > 0
            ? "실제 인쇄 내용 " + 결과.표시값 + "\n" + "⚠ " + 판독경고
            : "실제 인쇄 내용 " + 결과.표시값 + " · 스캐너로 잘 읽힙니다";
        상태줄.Foreground = 판독경고.Length > 0 ? 경고색 :
            (Brush)FindResource("Text3");

        // 미리보기는 가로 500px 그림으로 그려 개체 크기와 상관없이 또렷하게 보입니다.
        BarcodeObject 그림 = (BarcodeObject)_사본.복제();
        // Zeroing the position makes the clone draw from the bitmap's origin, not from where it
        // sits on the sheet.
        그림.위치X = 0;
        그림.위치Y = 0;
        const int 영역 = 500;
        // A 50-wide, 20-high object gives a scale of 10, so the bitmap is 500 by 200 pixels.
        double 배율 = 영역 / 그림.너비;
        int 높이 = (int)(그림.높이 * 배율);

        DrawingVisual 묶음 = new();
        using (DrawingContext 바탕 = 묶음.RenderOpen())
        {
            바탕.PushTransform(new ScaleTransform(배율, 배율));
            바탕.DrawRectangle(Brushes.White, null,
                new Rect(0, 0, 그림.너비, 그림.높이));
            SheetRenderer.개체그리기(바탕, 그림, null);
            바탕.Pop();
        }

        RenderTargetBitmap 사진 = new(
            영역, 높이, 96, 96, PixelFormats.Pbgra32);
        사진.Render(묶음);
        // Freezing makes the finished bitmap read-only before it is assigned as the image source.
        사진.Freeze();
        미리보기그림.Source = 사진;
        미리보기그림.Visibility = Visibility.Visible;
        안내글.Visibility = Visibility.Collapsed;
    }

    // ===== 적용 / 취소 =====

    private void 적용_Click(object sender, RoutedEventArgs e)
    {
        // Reads the controls once more so the last edit is applied. Only these five fields are
        // copied back, so size and position stay as they were.
        사본에담기();
        _원본.심볼로지 = _사본.심볼로지;
        _원본.값 = _사본.값;
        _원본.문자표시 = _사본.문자표시;
        _원본.문자글꼴 = _사본.문자글꼴;
        _원본.바코드색 = _사본.바코드색;
        DialogResult = true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e)
        => DialogResult = false;
}
