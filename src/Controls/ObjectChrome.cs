using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;

namespace DorvoVex.Controls;

/// <summary>
/// 개체 하나의 모습 정보입니다 — 본체(프리젠터)와 크롬을 한 몸으로 담습니다.
/// 디자인·실측·문서창·캔버스편집기가 저마다 쓰던 크롬을 한 곳에서 그립니다(중복 버그의 싹 제거).
/// </summary>
public class ObjectChrome : Canvas
{
    // 칸·등록편 창의 선택선과 같은 남색 — 여태 칸은 검은 실선이라 같은 선택이 화면마다 달라 보였습니다.
    private static readonly SolidColorBrush _선택선 = 굳힌색(0x35, 0x56, 0xC9);
    // 잠금은 선택선과 모양까지 달라야 합니다 — 파란 선이면 "내 선택"으로 보입니다.
    private static readonly SolidColorBrush _잠금선 = 굳힌색(0x8A, 0x93, 0x9E);
    private static readonly SolidColorBrush _넘침선 = 굳힌색(0xB8, 0x79, 0x1A);

    private const double 핸들크기 = 2.4;
    private const double 최소크기 = 2;
    private const double 회전핸들거리 = 7;

    private const double 최소글자크기 = 1;

    private readonly ObjectPresenter _프리젠터;
    private double _직전X;
    private double _직전Y;
    private readonly Thumb _회전핸들;
    private readonly Rectangle _선택테두리;
    private readonly Rectangle _넘침테두리;
    private bool _선택됨;
    private Point _드래그시작마우스;
    private bool _칸선택중;
    private bool _칸선택알림함;
    private Point _칸선택시작점;
    private Point _칸선택시작화면;
    private double _시작X;
    private double _시작Y;
    private double _시작너비;
    private double _시작높이;
    private readonly Thumb _이동핸들;

    /// <summary>
    /// 재는 문맥(null+캔버스단위)이 기본 — 보조창은 차트축척을 넣습니다.
    /// </summary>
    public DorvoVex.Services.출력문맥 출력문맥
    {
        get => _프리젠터.출력문맥;
        // Changing the context redraws and re-measures the overflow outline at once, because the
        // context changes how the object is measured.
        set { _프리젠터.출력문맥 = value; 전체갱신(); }
    }

    /// <summary>움직임·크기 조절의 자리맞춤 단위(mm, 0 이면 안 맞춤).</summary>
    public double 스냅단위 { get; set; }
    public LabelObject 개체 { get; }
    public event Action<ObjectChrome>? 변경됨;
    public event Action<ObjectChrome, double, double>? 함께이동;
    public event Action<ObjectChrome, bool>? 선택요청;

    /// <summary>
    /// true = 칸선택: 본체를 끌어도 개체를 옮기지 않고, 누른 자리·움직인 자리·놓은 자리를
    /// 본체드래그의 시작·진행·끝으로 전합니다. false = 보통 이동.
    /// </summary>
    public bool 본체드래그잠금 { get; set; }
    /// <summary>
    /// 본체 드래그 통보: 개체 왼쪽 위 기준 마우스 자리를 넘깁니다.
    /// </summary>
    public event Action<ObjectChrome, Point, 드래그단계>? 본체드래그;
    public event Action<ObjectChrome, Point>? 편집요청;

    private readonly List<Thumb> _크기핸들 = [];

    public ObjectChrome(LabelObject 개체)
    {
        this.개체 = 개체;
        Background = Brushes.Transparent;  // 빈 곳도 잡히게
        Cursor = Cursors.SizeAll;

        // 레이아웃 반올림을 꺼 자리 흔들림을 막습니다.
        UseLayoutRounding = false;
        SnapsToDevicePixels = false;
        _프리젠터 = new ObjectPresenter(개체);
        Children.Add(_프리젠터);
        _선택테두리 = new Rectangle { Stroke = _선택선, StrokeThickness = 0.25, Fill = null, IsHitTestVisible = false, Visibility = Visibility.Collapsed };
        Children.Add(_선택테두리);

        // 넘침 표시 — 글이 상자를 넘칠 때 점선으로 보입니다.
        _넘침테두리 = new Rectangle { Stroke = _넘침선, StrokeThickness = 0.35,
            StrokeDashArray = [3, 2], Fill = null, IsHitTestVisible = false, Visibility = Visibility.Collapsed };
        Children.Add(_넘침테두리);

        foreach (var m in new[] { "NW", "N", "NE", "W", "E", "SW", "S", "SE" })
            _크기핸들.Add(핸들만들기(m, 방향커서(m)));
        _회전핸들 = 핸들만들기("ROT", Cursors.Hand);

        // 가운데 본체로 끌기 — 개체 전체 영역.
        var 본체 = new Thumb { Opacity = 0, Cursor = Cursors.SizeAll, Template = 투명템플릿() };
        // The press point and screen point are taken at drag start; range selection reports
        // positions relative to these.
        본체.DragStarted += (_, _) => { 드래그시작(); _칸선택시작점 = 마우스위치개체안(); _칸선택시작화면 = Mouse.GetPosition(null); _칸선택알림함 = false; };
        본체.DragDelta += 본체_DragDelta;
        본체.DragCompleted += (_, _) => { if (_칸선택중)
            {
                // A click that never passed the drag threshold still reports a start and an end at
                // the press point, so listeners always see a matched start and end.
                Point 끝 = _칸선택알림함 ? 마우스위치개체안() : _칸선택시작점;
                if (!_칸선택알림함) { 본체드래그?.Invoke(this, 끝, 드래그단계.시작); }
                본체드래그?.Invoke(this, 끝, 드래그단계.끝);
                _칸선택중 = false; return;
            } 전체갱신(); 변경됨?.Invoke(this); };
        // The drag mode is fixed when the button goes down, so changing 본체드래그잠금 partway through a
        // drag does not switch modes.
        본체.PreviewMouseLeftButtonDown += (_, e) => { _칸선택중 = 본체드래그잠금; 선택요청?.Invoke(this, Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)); if (e.ClickCount == 2) 편집요청?.Invoke(this, e.GetPosition(this)); };
        // Inserted at index 1, directly above the presenter, so the selection outline, handles and
        // rotate handle added later stay above it and still get the clicks.
        Children.Insert(1, 본체);
        _이동핸들 = 본체;

        갱신();
    }

    public bool 선택됨
    {
        get => _선택됨;
        set
        {
            _선택됨 = value;
            var 보임 = value ? Visibility.Visible : Visibility.Collapsed;
            _선택테두리.Visibility = 보임;
            잠금모양반영();
            // A locked object shows its outline but no handles, so it can be seen but not resized.
            var 핸들보임 = value && !개체.잠금여부 ? Visibility.Visible : Visibility.Collapsed;
            foreach (var h in _크기핸들) h.Visibility = 핸들보임;
            _회전핸들.Visibility = 핸들보임;
        }
    }

    /// <summary>잠금선은 선택선과 모양까지 달라야 내 선택으로 보이지 않습니다.</summary>
    private void 잠금모양반영()
    {
        var 잠금 = 개체.잠금여부;
        _선택테두리.Stroke = 잠금 ? _잠금선 : _선택선;
        _선택테두리.StrokeThickness = 잠금 ? 0.4 : 0.25;
        // 잠금선은 쇄선입니다.
        _선택테두리.StrokeDashArray = 잠금 ? [4, 3] : null;
    }

    /// <summary>한 번 만들어 굳힌 붓을 돌려씁니다.</summary>
    private static SolidColorBrush 굳힌색(byte r, byte g, byte b)
    {
        var s = new SolidColorBrush(Color.FromRgb(r, g, b));
        // Freezing the brush makes it read-only, so one static instance can be shared by every
        // chrome.
        s.Freeze();
        return s;
    }

    public void 갱신() { 전체갱신(); }

    private void 전체갱신()
    {
        배치반영();
        _프리젠터.다시그리기();
        잠금모양반영();
        var 보임 = 선택됨 && !개체.잠금여부 ? Visibility.Visible : Visibility.Collapsed;
        foreach (var h in _크기핸들) h.Visibility = 보임;
        _회전핸들.Visibility = 보임;
    }

    /// <summary>
    /// 다시 그리지 않고 자리·크기만 맞춥니다.
    /// </summary>
    public void 배치반영()
    {
        Canvas.SetLeft(this, 개체.위치X);
        Canvas.SetTop(this, 개체.위치Y);
        // The element is never smaller than the minimum size, so a zero-sized object still has a
        // grab area and handles.
        var w = Math.Max(최소크기, 개체.너비);
        var h = Math.Max(최소크기, 개체.높이);
        Width = w;
        Height = h;
        RenderTransform = DorvoVex.Rendering.SheetRenderer.로컬회전만들기(개체);
        _프리젠터.Width = w;
        _프리젠터.Height = h;
        _이동핸들.Width = w; _이동핸들.Height = h;
        _선택테두리.Width = w; _선택테두리.Height = h;
        _넘침테두리.Width = w; _넘침테두리.Height = h;
        넘침표시갱신();
        핸들배치();
    }

    /// <summary>글이 상자를 넘칠 때만 넘침 테두리를 보입니다.</summary>
    private void 넘침표시갱신()
    {
        _넘침테두리.Visibility = 개체 is TextObject 글 && DorvoVex.Rendering.SheetRenderer.글넘치나(글, _프리젠터.출력문맥) ? Visibility.Visible : Visibility.Collapsed;
    }

    private void 드래그시작()
    {
        _드래그시작마우스 = 마우스위치();
        _직전X = 개체.위치X; _직전Y = 개체.위치Y;
        _시작X = 개체.위치X; _시작Y = 개체.위치Y;
        _시작너비 = 개체.너비; _시작높이 = 개체.높이;
    }

    /// <summary>개체 왼쪽 위 기준 마우스 자리입니다.</summary>
    private Point 마우스위치개체안() { var p = 마우스위치(); return new Point(p.X - 개체.위치X, p.Y - 개체.위치Y); }

    /// <summary>크롬 자신 좌표로 재지 않습니다 — 회전된 개체에서도 틀어지지 않도록 부모(캔버스) 기준으로 잽니다.</summary>
    private Point 마우스위치()
    {
        // Returns (0, 0) when there is no UIElement parent, so a drag then measures its offset
        // from that point.
        return Parent is UIElement parent ? Mouse.GetPosition(parent) : new Point();
    }

    private void 핸들배치()
    {
        // Handles are centred on the corners and edge midpoints by shifting them half their size;
        // the order of 자리 must match the order the handles are created in.
        var w = Width; var h = Height; const double n = 핸들크기 / 2;
        (double x, double y)[] 자리 =
        [
            (0, 0), (w / 2, 0), (w, 0),
            (0, h / 2),         (w, h / 2),
            (0, h), (w / 2, h), (w, h),
        ];
        for (var i = 0; i < _크기핸들.Count; i++)
        {
            Canvas.SetLeft(_크기핸들[i], 자리[i].x - n);
            Canvas.SetTop(_크기핸들[i], 자리[i].y - n);
        }
        Canvas.SetLeft(_회전핸들, w / 2 - n);
        // The rotate handle sits above the top edge, outside the element, and its rotation follows
        // RenderTransform.
        Canvas.SetTop(_회전핸들, -회전핸들거리 - n);
    }

    private Thumb 핸들만들기(string 방향, Cursor 커서)
    {
        var t = new Thumb
        {
            Width = 핸들크기, Height = 핸들크기,
            Tag = 방향, Cursor = 커서,
            Template = 핸들템플릿(방향 == "ROT"),
            Visibility = Visibility.Collapsed,
        };
        t.DragStarted += (_, _) => 드래그시작();
        t.DragDelta += 핸들_DragDelta;
        t.DragCompleted += (_, _) => { 전체갱신(); 변경됨?.Invoke(this); };
        Children.Add(t);
        return t;
    }

    /// <summary>
    /// 본체 끌기. 시작점과 현재 마우스 자리의 차이로 옮깁니다.
    /// </summary>
    private void 본체_DragDelta(object sender, DragDeltaEventArgs e)
    {
        if (_칸선택중)
        {
            var 점 = 마우스위치개체안();
            if (!_칸선택알림함)
            {
                // 끌기 최소 거리를 넘어야 시작을 알립니다.
                var 이동 = Mouse.GetPosition(null) - _칸선택시작화면;
                var 넘음X = Math.Abs(이동.X) >= SystemParameters.MinimumHorizontalDragDistance;
                var 넘음Y = Math.Abs(이동.Y) >= SystemParameters.MinimumVerticalDragDistance;
                if (!넘음X && !넘음Y) { return; }
                _칸선택알림함 = true; 본체드래그?.Invoke(this, _칸선택시작점, 드래그단계.시작);
            }
            본체드래그?.Invoke(this, 점, 드래그단계.진행); return;
        }
        // A locked object ignores moves, but range selection above still works on it.
        if (개체.잠금여부) return;
        // 누적이 아니라 시작점과 현재 마우스로 다시 셉니다 — 개체와 마우스가 서로 어긋나지 않도록.
        var p = 마우스위치();
        // The position comes from the start position plus the total mouse offset, not by adding
        // each delta, so rounding from snapping never builds up across moves.
        var 옮긴X = _시작X + (p.X - _드래그시작마우스.X);
        var 옮긴Y = _시작Y + (p.Y - _드래그시작마우스.Y);
        개체.위치X = 스냅(옮긴X);
        개체.위치Y = 스냅(옮긴Y);
        배치반영();

        // 직전 자리에서 움직인 만큼 함께이동으로 알립니다.
        var 움X = 개체.위치X - _직전X;
        var 움Y = 개체.위치Y - _직전Y;
        _직전X = 개체.위치X; _직전Y = 개체.위치Y;
        if (움X != 0 || 움Y != 0)
            함께이동?.Invoke(this, 움X, 움Y);
    }

    private double 스냅(double 값)
    {
        return 스냅단위 > 0 ? Math.Round(값 / 스냅단위) * 스냅단위 : 값;
    }

    /// <summary>
    /// 크기·회전 핸들 끌기.
    /// </summary>
    private void 핸들_DragDelta(object sender, DragDeltaEventArgs e)
    {
        if (개체.잠금여부 || sender is not Thumb 핸들 || 핸들.Tag is not string 방향) return;

        if (방향 == "ROT") { 회전드래그(e); return; }
        // 마우스 이동량을 개체 회전만큼 되돌려 개체 축으로 바꿉니다.
        var p = 마우스위치();
        var 이동X = p.X - _드래그시작마우스.X; var 이동Y = p.Y - _드래그시작마우스.Y;
        // Turns the mouse offset back by the object's rotation so L runs along the object's width
        // and U along its height; at 90° a purely downward drag of 5 becomes L = 5, U = 0.
        var α = -개체.회전각 * Math.PI / 180;
        var c = Math.Cos(α); var s = Math.Sin(α);
        var L = 이동X * c - 이동Y * s; var U = 이동X * s + 이동Y * c;
        var 새X = _시작X; var 새Y = _시작Y; var 새너비 = _시작너비; var 새높이 = _시작높이;
        if (방향.Contains('W')) { 새너비 = _시작너비 - L; 새X = _시작X + L; }
        if (방향.Contains('E')) { 새너비 = _시작너비 + L; }
        if (방향.Contains('N')) { 새높이 = _시작높이 - U; 새Y = _시작Y + U; }
        if (방향.Contains('S')) { 새높이 = _시작높이 + U; }

        var 비율유지 = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && _시작너비 > 0.01 && _시작높이 > 0.01;
        // 비율을 지킬 때는 자리맞춤을 하지 않습니다.
        double 맞춤(double 값) => 비율유지 ? 값 : 스냅(값);
        if (비율유지) 비율맞추기(방향, ref 새X, ref 새Y, ref 새너비, ref 새높이);
        else
        {
            // A west handle dragged past the minimum keeps the right edge where it started: the
            // left edge stops at start X + (start width − minimum).
            if (새너비 < 최소크기) { if (방향.Contains('W')) 새X = _시작X + (_시작너비 - 최소크기); 새너비 = 최소크기; }
            if (새높이 < 최소크기) { if (방향.Contains('N')) 새Y = _시작Y + (_시작높이 - 최소크기); 새높이 = 최소크기; }
        }

        // 원 글자의 반지름과 바코드의 글자 크기를 크기 변화에 맞춰 함께 줄이고 늘립니다.
        var 전짧은변 = Math.Min(개체.너비, 개체.높이);
        var 전너비 = 개체.너비; var 전높이 = 개체.높이;
        개체.위치X = 맞춤(새X);
        개체.위치Y = 맞춤(새Y);
        개체.너비 = Math.Max(최소크기, 맞춤(새너비));
        개체.높이 = Math.Max(최소크기, 맞춤(새높이));
        // 선의 0인 변(가로선의 높이, 세로선의 너비)은 제자리에 0으로 둡니다 — 최소 크기를 주면 선이 기웁니다.
        if (개체 is LineObject && _시작너비 == 0) (개체.위치X, 개체.너비) = (_시작X, 0);
        if (개체 is LineObject && _시작높이 == 0) (개체.위치Y, 개체.높이) = (_시작Y, 0);
        if (개체 is CircleTextObject 원 && 전짧은변 > 0.01)
        {
            var 비 = Math.Min(개체.너비, 개체.높이) / 전짧은변;
            // The radius never goes below 0.5, even after repeated shrinking.
            원.반지름 = Math.Max(0.5, 원.반지름 * 비);
        }
        if (개체 is BarcodeObject 막대 && 전너비 > 0.01 && 전높이 > 0.01)
        {
            // 가로·세로 비의 기하평균으로 맞춥니다.
            var 비 = Math.Sqrt((개체.너비 / 전너비) * (개체.높이 / 전높이));
            막대.문자크기 = Math.Max(최소글자크기, 막대.문자크기 * 비);
        }
        전체갱신();
    }

    private void 비율맞추기(string 방향, ref double 새X, ref double 새Y, ref double 새너비, ref double 새높이)
    {
        var 가로비 = 새너비 / _시작너비; var 세로비 = 새높이 / _시작높이;
        // Takes whichever axis moved further from 1 as the shared ratio; dragging the east edge
        // from width 10 to 15 gives 1.5 even though height is unchanged, so height grows 1.5 times
        // too.
        var 비율 = Math.Abs(가로비 - 1) >= Math.Abs(세로비 - 1) ? 가로비 : 세로비;
        // The ratio has a floor so neither side drops below the minimum size; for a 10 × 4 start
        // the floor is max(0.2, 0.5) = 0.5.
        비율 = Math.Max(비율, Math.Max(최소크기 / _시작너비, 최소크기 / _시작높이));
        새너비 = _시작너비 * 비율; 새높이 = _시작높이 * 비율;
        // West handles keep the right edge fixed, east handles keep the left edge, and N/S-only
        // handles keep the horizontal centre.
        새X = 방향.Contains('W') ? _시작X + _시작너비 - 새너비 : 방향.Contains('E') ? _시작X : _시작X + (_시작너비 - 새너비) / 2;
        새Y = 방향.Contains('N') ? _시작Y + _시작높이 - 새높이 : 방향.Contains('S') ? _시작Y : _시작Y + (_시작높이 - 새높이) / 2;
    }

    private void 회전드래그(DragDeltaEventArgs e)
    {
        // Shift 를 누르면 15도 단위로 맞춥니다.
        if (Parent is not UIElement parent) return;
        var p = Mouse.GetPosition(parent);
        // The centre is taken from the model's position and size, not from the on-screen
        // transform, so the pivot matches the rotation that 로컬회전만들기 applies.
        var 중X = 개체.위치X + 개체.너비 / 2;
        var 중Y = 개체.위치Y + 개체.높이 / 2;
        // Adds 90° so that the mouse straight above the centre gives 0°, which matches the handle
        // sitting above the top edge.
        var 각 = Math.Atan2(p.Y - 중Y, p.X - 중X) * 180 / Math.PI + 90;
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) 각 = Math.Round(각 / 15) * 15;
        // Normalises to the range [0, 360); for example −30 becomes 330.
        개체.회전각 = ((각 % 360) + 360) % 360;
        배치반영();
    }

    // ── 템플릿 ──

    // Thumb 의 기본 모습을 숨기고 원하는 그림만 보입니다.
    // 본체는 클릭만 잡는 투명 판입니다.

    private static ControlTemplate 핸들템플릿(bool 회전용)
    {
        var 그림 = new FrameworkElementFactory(typeof(Rectangle));
        그림.SetValue(Shape.FillProperty, Brushes.White);
        그림.SetValue(Shape.StrokeProperty, new SolidColorBrush(Color.FromRgb(0x35, 0x56, 0xC9)));
        그림.SetValue(Shape.StrokeThicknessProperty, 0.3);
        if (회전용) { 그림.SetValue(Rectangle.RadiusXProperty, 1.2); 그림.SetValue(Rectangle.RadiusYProperty, 1.2); }
        return new ControlTemplate(typeof(Thumb)) { VisualTree = 그림 };
    }

    private static ControlTemplate 투명템플릿()
    {
        var 그림 = new FrameworkElementFactory(typeof(Rectangle));
        그림.SetValue(Shape.FillProperty, Brushes.Transparent);
        return new ControlTemplate(typeof(Thumb)) { VisualTree = 그림 };
    }

    private static Cursor 방향커서(string 방향) => 방향 switch
    {
        "N" or "S" => Cursors.SizeNS,
        "W" or "E" => Cursors.SizeWE,
        "NW" or "SE" => Cursors.SizeNWSE,
        _ => Cursors.SizeNESW,
    };
}

/// <summary>개체 본체만 그립니다.</summary>
public class ObjectPresenter : FrameworkElement
{
    private readonly LabelObject _개체;
    /// <summary>
    /// 재는 문맥(null+캔버스단위)이 기본 — 보조창은 차트축척을 넣습니다.
    /// </summary>
    public DorvoVex.Services.출력문맥 출력문맥 { get; set; }

    public ObjectPresenter(LabelObject 개체)
    {
        _개체 = 개체;
        IsHitTestVisible = false;
        UseLayoutRounding = false;      // 레이아웃 반올림으로 개체 모습이 흔들리지 않게
        SnapsToDevicePixels = false;
    }

    protected override void OnRender(DrawingContext 그리기)
    {
        // 개체 자리를 크롬 안의 로컬 자리로 옮겨 그립니다.
        그리기.PushTransform(new TranslateTransform(-_개체.위치X, -_개체.위치Y));
        SheetRenderer.개체본체그리기(그리기, _개체, 출력문맥);
        그리기.Pop();
    }

    public void 다시그리기() => InvalidateVisual();
}
