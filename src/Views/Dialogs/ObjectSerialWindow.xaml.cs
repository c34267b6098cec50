/*
 * Edits a serial-number object on a clone and keeps a live preview. Each change handler parses the
 * input boxes into the clone and then redraws. Numbers are read with invariant culture, and a box
 * that fails to parse leaves the clone's previous value in place. The preview stacks 보기개수 cells,
 * each drawn from a further clone whose start value comes from SerialService.값계산 for that row.
 * Apply copies the settings to the original, but not its position.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;
using DorvoVex.Views.Controls;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// 일련번호 개체 꾸미기 창 — 출력될 모양을 보면서 시작 값·증가 값·형식을 손질한다.
///
/// 미리보기는 확인 버튼을 누르는 것으로 하지 않는다 — 값을 손볼 때마다 지금 설정 그대로
/// 세 줄짜리 글자를 그림으로 구워 [460×(셀 세로×세 줄)] 그림 칸에 비춘다(첫 줄부터 차례로
/// 0·1·2번째 값으로 나간다).
/// </summary>
public partial class ObjectSerialWindow : Window
{
    private readonly SerialObject _원본;
    private readonly SerialObject _사본;
    private bool _채우는중 = true;

    /// <summary>미리보기에 보이는 값의 줄 수.</summary>
    private const int 보기개수 = 3;

    public ObjectSerialWindow(SerialObject 개체)
    {
        InitializeComponent();
        _원본 = 개체;
        _사본 = (SerialObject)개체.복제();

        // Invariant culture keeps the text in the same form that 정수 reads back.
        시작값칸.Text = _사본.시작값.ToString(CultureInfo.InvariantCulture);
        // 증가값표기 adds a leading plus to zero and positive steps, so 5 shows as "+5", 0 as "+0" and
        // -3 as "-3". NumberStyles.Integer accepts the sign when the text is parsed back.
        증가값칸.Text = 증가값표기(_사본.증가값);
        형식칸.Text = _사본.형식패턴;
        앞자리0칸.IsChecked = _사본.앞자리0채우기;
        자릿수맞추기(_사본.자릿수);
        // The digit-count combo is usable only while zero padding is on, and 사본에담기 keeps this in
        // step after each change.
        자릿수칸.IsEnabled = _사본.앞자리0채우기;
        반복칸.Text = _사본.반복횟수.ToString(CultureInfo.InvariantCulture);
        최대값칸.Text = _사본.최대값.ToString(CultureInfo.InvariantCulture);
        콤보맞추기(_사본.적용범위);
        _채우는중 = false;

        다시그리기();
        Loaded += (_, _) => 시작값칸.Focus();
    }

    private void 자릿수맞추기(int 자릿수)
    {
        for (int i = 0; i < 자릿수칸.Items.Count; i++)
            if (콤보맞춤.표시값(자릿수칸.Items[i]) == 자릿수.ToString(CultureInfo.InvariantCulture))
            { 자릿수칸.SelectedIndex = i; return; }
        // With no match, the second item is selected, not the first as in the scope combo.
        자릿수칸.SelectedIndex = 1;
    }

    private void 콤보맞추기(string 적용범위)
    {
        for (int i = 0; i < 범위콤보.Items.Count; i++)
            if (콤보맞춤.표시값(범위콤보.Items[i]) == 적용범위) { 범위콤보.SelectedIndex = i; return; }
        범위콤보.SelectedIndex = 0;
    }

    private static string 증가값표기(long 값) => (값 >= 0 ? "+" : "") + 값.ToString(CultureInfo.InvariantCulture);

    private void 바뀜(object sender, RoutedEventArgs e)
    {
        if (_채우는중) return;
        사본에담기();
        다시그리기();
    }

    /// <summary>
    /// 입력 칸에서 값을 뽑아 사본에 담는다 — 읽은 값은 범위 안으로 잡고(자릿수·반복·최대값),
    /// 못 읽는 값은 그대로 둔다.
    /// </summary>
    private void 사본에담기()
    {
        if (정수(시작값칸.Text) is long 시작) _사본.시작값 = 시작;
        if (정수(증가값칸.Text) is long 증가) _사본.증가값 = 증가;
        _사본.형식패턴 = 형식칸.Text;
        _사본.앞자리0채우기 = 앞자리0칸.IsChecked == true;
        // The digit count is held between 1 and 18, so 25 becomes 18 and 0 becomes 1.
        if (정수(콤보맞춤.표시값(자릿수칸.SelectedItem)) is long 자릿수) _사본.자릿수 = (int)Math.Clamp(자릿수, 1, 18);
        자릿수칸.IsEnabled = _사본.앞자리0채우기;
        if (정수(반복칸.Text) is long 반복) _사본.반복횟수 = (int)Math.Max(1, 반복);
        // Repeat count is at least 1 and the maximum is at least 0, so an entry of -5 for the
        // maximum is stored as 0.
        if (정수(최대값칸.Text) is long 최대) _사본.최대값 = Math.Max(0, 최대);
        _사본.적용범위 = 콤보맞춤.표시값(범위콤보.SelectedItem);
    }

    /// <summary>
    /// Whitespace is trimmed. Empty text, non-integer text and values outside the long range give
    /// null.
    /// </summary>
    private static long? 정수(string 글)
        => long.TryParse(글.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long 값) ? 값 : null;

    private void 다시그리기()
    {
        // 셀 하나를 460픽셀 폭으로 펴고, 차례 값을 넣은 셀을 세로로 보기개수만큼 잇는다.
        double 배율 = 460.0 / Math.Max(0.1, _사본.너비);
        double 높이mm = Math.Max(0.1, _사본.높이);
        // With a height of 10 and 배율 11.5, the bitmap is 10 × 3 × 11.5 = 345 pixels tall. It is
        // never shorter than 1 pixel.
        int 세로픽셀 = Math.Max(1, (int)Math.Round(높이mm * 보기개수 * 배율));

        var 그림 = new DrawingVisual();
        using (DrawingContext dc = 그림.RenderOpen())
        {
            dc.PushTransform(new ScaleTransform(배율, 배율));
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, _사본.너비, 높이mm * 보기개수));
            for (int i = 0; i < 보기개수; i++)
            {
                var 한칸 = (SerialObject)_사본.복제();
                한칸.위치X = 0;
                한칸.위치Y = 높이mm * i;
                // 값계산 reads the real settings in _사본. Repeat and maximum are then reset only on
                // this row's clone, which is what gets drawn.
                한칸.시작값 = SerialService.값계산(_사본, i);
                한칸.반복횟수 = 1;
                한칸.최대값 = 0;
                SheetRenderer.개체그리기(dc, 한칸, null);
            }
            dc.Pop();
        }
        var 사진 = new RenderTargetBitmap(460, 세로픽셀, 96, 96, PixelFormats.Pbgra32);
        사진.Render(그림);
        사진.Freeze();
        미리보기그림.Source = 사진;
    }

    private void 적용_Click(object sender, RoutedEventArgs e)
    {
        사본에담기();
        // Position and size are not copied, so the original stays where it is on the sheet.
        _원본.시작값 = _사본.시작값;
        _원본.증가값 = _사본.증가값;
        _원본.형식패턴 = _사본.형식패턴;
        _원본.앞자리0채우기 = _사본.앞자리0채우기;
        _원본.자릿수 = _사본.자릿수;
        _원본.반복횟수 = _사본.반복횟수;
        _원본.최대값 = _사본.최대값;
        _원본.적용범위 = _사본.적용범위;
        DialogResult = true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
