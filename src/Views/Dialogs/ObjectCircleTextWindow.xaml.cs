using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>원형 글자 개체를 고치는 창입니다.
/// 왼쪽에는 내용, 경로(원·호), 반지름, 시작각(슬라이더), 방향,
/// 자간을 둡니다. 시작각은 숫자칸과 슬라이더가 함께 움직이고,
/// 칸에 적으면 0~360°로 돌려 놓으며, 자간은 0~100으로 다듬습니다.
///
/// <para>값을 고치면 오른쪽 미리보기가 곧바로 새로 그려집니다.</para></summary>
public partial class ObjectCircleTextWindow : Window
{
    // ===== 화면 밖 보조 =====

    private static readonly Brush 경고색 = new SolidColorBrush(Color.FromRgb(0xC8, 0x20, 0x26));

    /// <summary>
    /// Upper bound for spacing, used by the clamp, the edge tidy-up and the range hint.
    /// </summary>
    private const double 자간최대 = 100;

    private readonly CircleTextObject _원본;

    private readonly CircleTextObject _사본;

    /// <summary>
    /// Starts true so change events raised while the constructor fills the controls are ignored.
    /// </summary>
    private bool _채우는중 = true;

    /// <summary>시작각 슬라이더와 칸이 서로 덮어쓸 때 되돌림을 막는 표식입니다.</summary>
    private bool _각도맞추는중;

    public ObjectCircleTextWindow(CircleTextObject 개체)
    {
        InitializeComponent();
        _원본 = 개체;
        _사본 = (CircleTextObject)개체.복제();

        내용칸.Text = _사본.내용;
        반지름칸.Text = _사본.반지름.ToString("0.##",
            System.Globalization.CultureInfo.InvariantCulture);
        // The start angle is brought into 0~360 before it is shown, so the text box and slider
        // (range 0 to 360) agree from the start.
        _사본.시작각 = 각도.정규화(_사본.시작각);
        시작각칸.Text = _사본.시작각.ToString("0.##",
            System.Globalization.CultureInfo.InvariantCulture);
        시작각슬라이더.Value = _사본.시작각;
        자간칸.Text = _사본.자간.ToString("0.##",
            System.Globalization.CultureInfo.InvariantCulture);
        콤보맞추기(경로콤보, _사본.경로);
        콤보맞추기(방향콤보, _사본.진행방향);

        // Cleared only after all controls are filled; the path hint and preview are then drawn
        // once by hand.
        _채우는중 = false;
        경로안내표시();
        다시그리기();

        Loaded += (_, _) => 내용칸.Focus();
    }

    /// <summary>개체 값과 같은 항목을 골라 줍니다.</summary>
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
        콤보.SelectedIndex = 0;
    }

    // ===== 값 바뀜 =====

    private void 바뀜(object sender, RoutedEventArgs e)
    {
        if (_채우는중) return;
        사본에담기();
        다시그리기();
    }

    /// <summary>슬라이더를 끌 때마다 칸에도 정수를 적어 둡니다.</summary>
    private void 시작각슬라이더_변경(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Skipped while the angle is being synced from code, otherwise setting the text box would
        // feed back into the slider.
        if (_채우는중 || _각도맞추는중) return;

        _각도맞추는중 = true;
        try
        {
            // The slider writes a whole number; the text box then fires its own change event,
            // which refreshes the copy too.
            시작각칸.Text = Math.Round(e.NewValue).ToString(
                System.Globalization.CultureInfo.InvariantCulture);
        }
        finally
        {
            _각도맞추는중 = false;
        }

        사본에담기();
        다시그리기();
    }

    /// <summary>사본의 시작각에 맞춰 슬라이더 손잡이 위치를 다시 맞춥니다.</summary>
    private void 슬라이더맞추기()
    {
        // Stops the slider's change event from writing the rounded value back into the text box
        // while the knob is moved from code.
        if (_각도맞추는중) return;
        _각도맞추는중 = true;
        try
        {
            시작각슬라이더.Value = _사본.시작각;
        }
        finally
        {
            _각도맞추는중 = false;
        }
    }

    /// <summary>숫자칸의 위아래 버튼입니다.</summary>
    private void 스핀올림_Click(object sender, RoutedEventArgs e) => 스핀(sender, 1);

    private void 스핀내림_Click(object sender, RoutedEventArgs e) => 스핀(sender, -1);

    private void 스핀(object sender, int 방향)
    {
        // Each spin button carries its target text box in Tag; a button without one is ignored.
        if (sender is not FrameworkElement 버튼 || 버튼.Tag is not TextBox 상자) return;
        Views.Controls.WheelNumber.증감(상자, 방향);
        // A spin can step past the allowed range, so the value is brought back into range at once.
        칸값다듬기(상자);
    }

    /// <summary>자간 칸의 값이 범위를 벗어나면 안내 줄을 경고색으로 바꾸어 알려 줍니다.</summary>
    private void 자간범위표시()
    {
        double? 값 = 숫자(자간칸.Text);
        // A box that does not parse counts as in range, so the hint stays neutral while typing.
        bool 벗어남 = 값.HasValue && (값.Value < 0 || 값.Value > 자간최대);
        자간범위.Text = 벗어남
            ? $"0 ~ {자간최대:0}까지만 벌어집니다"
            : $"0 ~ {자간최대:0} (기본 4)";
        자간범위.Foreground = 벗어남 ? 경고색 :
            (Brush)FindResource("Muted");
    }

    /// <summary>입력할 수 있는 범위 밖이 되면 칸을 떠날 때 지정한 범위 안으로 돌려 놓습니다.</summary>
    private void 칸떠남(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox 상자) 칸값다듬기(상자);
    }

    private void 칸값다듬기(TextBox 상자)
    {
        double? 읽은값 = 숫자(상자.Text);
        if (!읽은값.HasValue) return;
        double 값 = 읽은값.Value;

        double 바꿀값 = 상자 == 시작각칸 ? 각도.정규화(값)
            : 상자 == 자간칸 ? Math.Clamp(값, 0, 자간최대)
            : 값;

        // The text is rewritten only when the tidied value really differs, so a value already in
        // range keeps its own format and no extra change event fires.
        if (Math.Abs(바꿀값 - 값) > 1e-4)
            상자.Text = 바꿀값.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    private void 사본에담기()
    {
        _사본.내용 = 내용칸.Text;
        _사본.경로 = Views.Controls.콤보맞춤.표시값(경로콤보.SelectedItem);
        _사본.진행방향 = Views.Controls.콤보맞춤.표시값(방향콤보.SelectedItem);
        // A radius that does not parse, or is zero or negative, leaves the previous radius in
        // place.
        if (숫자(반지름칸.Text) is double 반지름 && 반지름 > 0)
            _사본.반지름 = 반지름;

        // 시작각은 숫자칸에 적은 값을 0~360으로 돌려 담습니다.
        if (숫자(시작각칸.Text) is double 저장각도)
        {
            _사본.시작각 = 각도.정규화(저장각도);
        }

        if (숫자(자간칸.Text) is double 자간)
            _사본.자간 = Math.Clamp(자간, 0, 자간최대);

        // Runs after the copy is updated so the slider follows a typed angle; a typed 370 sets the
        // copy and slider to the normalised angle while the box keeps 370 until it loses focus.
        슬라이더맞추기();
        경로안내표시();
        자간범위표시();
    }

    /// <summary>숫자칸에서 소수를 읽습니다. 비워 두거나 깨지면 사본에 적지 않습니다.</summary>
    private static double? 숫자(string 글)
        => double.TryParse(글.Trim(), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out double 값)
            ? 값 : null;

    /// <summary>
    /// 경로에 따라 적는 칫수 설명 가운데 고른 쪽을 진하게 둡니다.</summary>
    private void 경로안내표시()
    {
        bool 원모드 = _사본.경로 == "원";
        고름(원설명, 원모드);
        고름(호설명, !원모드);
    }

    private void 고름(System.Windows.Documents.Run 줄, bool 골랐음)
    {
        줄.FontWeight = 골랐음 ? FontWeights.Bold : FontWeights.Normal;
        줄.Foreground = (Brush)FindResource(골랐음 ? "Text2" : "Muted");
    }

    // ===== 미리보기 =====

    private void 다시그리기()
    {
        // Shows the copy's stored values, which can differ from the raw box text while typing.
        요약줄.Text = $"반지름 {_사본.반지름:0.##} mm · 시작각 {_사본.시작각:0.##}° · {_사본.진행방향}";

        // 미리보기 해상도: 면 높이 440px를 기준으로, 원 가장자리가 잘리지 않도록
        // 개체 칫수(반지름·글자 높이 기준 여백)와 큰 쪽을 면으로 사용합니다.
        // 여백은 글자 높이를 포인트에서 mm로 바꾼 뒤 계산합니다.
        double 글자mm = _사본.글자크기 * SheetRenderer.PT_TO_MM;
        // The square side covers the object box and the text circle plus glyph height, plus 2 mm;
        // radius 30 with 12 pt text gives about 68.5 mm.
        double 면 = Math.Max(Math.Max(_사본.너비, _사본.높이), (_사본.반지름 + 글자mm) * 2) + 2;
        const double 영역 = 440;
        double 배율 = 영역 / 면;

        CircleTextObject 그림 = (CircleTextObject)_사본.복제();
        // The clone is centred in the square so it sits round the guide circle drawn at the
        // square's centre.
        그림.위치X = (면 - 그림.너비) / 2;
        그림.위치Y = (면 - 그림.높이) / 2;

        // 글자가 놓일 원을 옅은 점선으로 보여 줍니다.
        Point 회전중심 = new(면 / 2, 면 / 2);

        Pen 안내선 = new(new SolidColorBrush(Color.FromRgb(0xB9, 0xC0, 0xC5)), 0.2);
        안내선.DashStyle = new DashStyle(new double[] { 3, 3 }, 0);
        안내선.Freeze();

        DrawingVisual 묶음 = new();
        using (DrawingContext 바탕 = 묶음.RenderOpen())
        {
            바탕.PushTransform(new ScaleTransform(배율, 배율));
            바탕.DrawRectangle(Brushes.White, null,
                new Rect(0, 0, 면, 면));
            바탕.DrawEllipse(null, 안내선, 회전중심,
                _사본.반지름, _사본.반지름);
            SheetRenderer.개체그리기(바탕, 그림, null);
            바탕.Pop();
        }

        // 한 칫수에 같은 화면 픽셀 비율을 적용하므로 정사각형 그림이 찌그러지지 않습니다.
        RenderTargetBitmap 사진 = new((int)영역, (int)영역, 96, 96,
            PixelFormats.Pbgra32);
        사진.Render(묶음);
        사진.Freeze();
        미리보기그림.Source = 사진;
    }

    // ===== 적용 / 취소 =====

    private void 적용_Click(object sender, RoutedEventArgs e)
    {
        사본에담기();
        _원본.내용 = _사본.내용;
        _원본.경로 = _사본.경로;
        _원본.반지름 = _사본.반지름;
        _원본.시작각 = _사본.시작각;
        _원본.진행방향 = _사본.진행방향;
        _원본.자간 = _사본.자간;
        DialogResult = true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e)
        => DialogResult = false;
}
