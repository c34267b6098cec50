using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DorvoVex.Controls;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;

namespace DorvoVex.Views;

/// <summary>
/// 에디터 캔버스. 배율·맞춤보기·중앙 정렬, 눈금자, 줌/팬, 개체 선택·인라인 편집.
/// 좌표 변환은 하나(화면 = 원점 + 배율 × mm).
/// </summary>
public partial class EditorCanvas
{
    private const double 최소배율 = 0.2;
    private const double 최대배율 = 12.0;
    /// <summary>자동 맞춤이 올릴 수 있는 배율 상한.</summary>
    private const double 맞춤최대배율 = 3.0;
    private const double 차지비율 = 0.86;   // 맞춤보기에서 칸이 차지하는 스테이지 비율

    private double _배율 = 1.0;
    private PaperSpec? _규격;
    private Cell? _셀;
    private 배치결과? _배치;
    private double _원점X, _원점Y;   // 셀 좌상단의 화면 좌표

    // 팬(맞춤보기 중에도)
    private bool _팬중;
    private Point _팬시작;
    private double _팬시작원점X, _팬시작원점Y;

    // 러버밴드 선택
    private bool _러버밴드중;
    private Point _러버밴드시작;

    // 표 칸 범위 선택
    private TableObject? _칸표;
    private (int 행, int 열) _칸시작 = (-1, -1);
    private (int 행, int 열) _칸끝 = (-1, -1);
    private Rectangle? _칸강조;
    private bool _클릭선택;

    // 인라인 편집
    private TextBox? _인라인편집기;
    private LabelObject? _편집중개체;
    private (int 행, int 열) _편집중칸 = (-1, -1);

    public event Action<double>? 배율변경됨;
    public event Action<IReadOnlyList<LabelObject>>? 선택변경됨;
    /// <summary>개체가 바뀌었을 때 — 드래그 종료·삭제·붙여넣기 등(이동 중엔 호출되지 않는다).</summary>
    public event Action? 개체변경됨;

    private bool _눈금자표시 = true;
    private bool _안전영역표시 = true;
    private const double 기본안전영역 = 2.0;   // 규격에 안전영역이 없을 때
    private bool _격자표시;
    private bool _스냅사용;
    public const double 스냅단위mm = 1.0;   // 1mm — 그 아래는 좌표 입력으로

    /// <summary>지금 선택된 개체들.</summary>
    public IReadOnlyList<LabelObject> 선택개체목록 => _선택목록.Select(c => c.개체).ToList();

    public bool 눈금자표시
    {
        get => _눈금자표시;
        set { _눈금자표시 = value; 눈금자갱신(); }
    }

    /// <summary>출력 안전영역 표지 표시.</summary>
    public bool 안전영역표시
    {
        get => _안전영역표시;
        set { _안전영역표시 = value; 다시그리기(); }
    }

    public bool 격자표시
    {
        get => _격자표시;
        set { _격자표시 = value; 다시그리기(); }
    }

    public bool 스냅사용
    {
        get => _스냅사용;
        set
        {
            _스냅사용 = value;
            foreach (var c in _크롬목록) c.스냅단위 = value ? 스냅단위mm : 0;
            다시그리기();
        }
    }

    private readonly List<ObjectChrome> _크롬목록 = [];
    private readonly List<ObjectChrome> _선택목록 = [];

    public EditorCanvas()
    {
        InitializeComponent();
        Loaded += (_, _) => 맞춤보기();
        SizeChanged += (_, _) => 다시그리기();
        // 인라인 편집 바깥을 누르면(캔버스 클릭) 편집을 끝낸다 — 누르기 시점에.
        개체레이어.PreviewMouseLeftButtonDown += (_, _) => 인라인편집끝내기();
    }

    /// <summary>지정한 배율(%)로 화면 중앙을 기준으로 확대/축소(단축키 ＋/− 용).</summary>
    public void 배율설정(double 퍼센트)
    {
        var 중심 = new Point(스테이지.ActualWidth / 2, 스테이지.ActualHeight / 2);
        // 줌 multiplies the current scale by its factor, so the target percent is turned into a
        // ratio of the current scale. Example: at 150% a request for 300% gives 300/100/1.5 = 2.
        줌(퍼센트 / 100 / _배율, 중심);   // 줌이 배율을 곱하므로 비율로 환산
    }

    /// <summary>화면 가운데를 중심으로 배수만큼 확대/축소.</summary>
    public void 줌단계(double 배수) =>
        줌(배수, new Point(스테이지.ActualWidth / 2, 스테이지.ActualHeight / 2));

    /// <summary>모든 개체 크롬을 개체 현황에 맞춰 다시 그린다.</summary>
    public void 선택개체갱신()
    {
        foreach (var c in _크롬목록) c.갱신();
    }

    /// <summary>라벨을 눕혀(가로·세로를 바꿔) 편집하면 true.</summary>
    public bool 눕힘 { get; set; }

    /// <summary>
    /// When laid on its side, width and height swap, so every layout calculation uses these instead
    /// of the spec directly.
    /// </summary>
    private double 칸너비 => _규격 is null ? 0 : (눕힘 ? _규격.라벨.높이 : _규격.라벨.너비);
    private double 칸높이 => _규격 is null ? 0 : (눕힘 ? _규격.라벨.너비 : _규격.라벨.높이);

    public double 배율퍼센트 => _배율 * 100.0;

    // ---- 표시할 셀 ----

    /// <summary>출력문맥 — 개체 크롬에 넘겨 연동 값을 그리게 한다.</summary>
    private 출력문맥? _출력문맥;

    /// <summary>지정한 규격·셀을 캔버스에 띄운다.</summary>
    public void 셀열기(PaperSpec 규격, Cell 셀, 출력문맥? 출력문맥 = null)
    {
        // Opening another cell commits any in-place edit first, so the text isn't written to an
        // object that has left the canvas.
        인라인편집끝내기(적용: true);   // 인라인 편집은 커밋하고 끝낸다
        _규격 = 규격;
        _셀 = 셀;
        _출력문맥 = 출력문맥;
        _배치 = LayoutEngine.계산(규격);
        크롬다시만들기();
        맞춤보기();
    }

    /// <summary>같은 셀을 유지한 채 크롬만 다시 만든다(붙여넣기와 같은 개체 추가 후).</summary>
    public void 크롬다시만들기()
    {
        개체레이어.Children.Clear();
        _크롬목록.Clear();
        // Chromes are recreated, so the old selection references are stale. Callers reselect
        // afterwards.
        _선택목록.Clear();
        if (_셀 is null) return;

        foreach (var 개체 in _셀.개체목록)
        {
            // A snap unit of 0 turns snapping off in the chrome. It is set here so rebuilt chromes
            // keep the current snap state.
            var 크롬 = new ObjectChrome(개체) { 스냅단위 = _스냅사용 ? 스냅단위mm : 0, 출력문맥 = _출력문맥 };
            크롬.선택요청 += 크롬_선택요청;
            크롬.변경됨 += _ => 개체변경됨?.Invoke();
            크롬.편집요청 += 인라인편집시작;
            크롬.본체드래그 += 표칸_드래그;
            크롬.함께이동 += 함께이동;
            개체레이어.Children.Add(크롬);
            _크롬목록.Add(크롬);
        }
        선택알림();
        다시그리기();
    }

    /// <summary>개체 하나를 셀에 더하고(맨 앞) 선택한다.</summary>
    public void 개체추가(LabelObject 개체)
    {
        if (_셀 is null) return;
        _셀.개체목록.Add(개체);
        크롬다시만들기();
        // The new object was appended last, so its chrome is the last one created.
        var 새것 = _크롬목록.LastOrDefault();
        if (새것 is not null) { 선택교체(새것); 선택알림(); }
    }

    /// <summary>선택된 개체를 삭제한다(Delete).</summary>
    public void 선택개체삭제()
    {
        if (_셀 is null || _선택목록.Count == 0) return;
        // It iterates over a copy. The collection is not mutated, but the selection is rebuilt
        // afterwards by 크롬다시만들기.
        foreach (var 크롬 in _선택목록.ToList())
            _셀.개체목록.Remove(크롬.개체);
        크롬다시만들기();
        개체변경됨?.Invoke();
    }

    /// <summary>선택 개체의 앞뒤 순서를 지정한 방식으로 옮긴다.</summary>
    public void 순서바꾸기(string 방식)
    {
        if (_셀 is null || _선택목록.Count == 0) return;
        var 선택개체 = _선택목록.Select(c => c.개체).ToHashSet();
        ObjectCommands.순서바꾸기(_셀.개체목록, 선택개체, 방식);
        크롬다시만들기();
        // Selection is restored by object identity after the chromes are rebuilt, since the old
        // chromes are gone.
        foreach (var c in _크롬목록.Where(c => 선택개체.Contains(c.개체))) 선택추가(c);
        선택알림();
        개체변경됨?.Invoke();
    }

    // ---- 표 칸을 마우스로 끌어 범위 고르기 ----

    /// <summary>지금 표 칸이 골라져 있는가.</summary>
    public bool 표칸선택됨 => _칸표 is not null && _칸시작.행 >= 0;

    /// <summary>표 조작 모드를 반영하고 선택을 알린다.</summary>
    private void 선택알림(bool 클릭으로 = false)
    {
        _클릭선택 = 클릭으로;
        표칸모드갱신();
        선택변경됨?.Invoke(선택개체목록);
    }

    private void 표칸모드갱신()
    {
        var 단독선택 = _선택목록.Count == 1 ? _선택목록[0] : null;
        foreach (var c in _크롬목록)
            c.본체드래그잠금 = _클릭선택 && ReferenceEquals(c, 단독선택) && c.개체 is TableObject;
        // Any selection other than a single table drops the cell range, so merge commands can't
        // act on a table that's no longer selected.
        if (단독선택?.개체 is not TableObject)
            칸선택지우기();
    }

    /// <summary>표 본체를 그대로 잡고 끌 때의 칸 강조: 누른 칸 → 지나간 칸.</summary>
    private void 표칸_드래그(ObjectChrome 크롬, Point 개체안, 드래그단계 단계)
    {
        if (크롬.개체 is not TableObject 표) return;
        var 가리킴 = 칸찾기(표, 개체안);
        // The start cell is fixed only at drag start; each later step moves only the end cell.
        if (단계 == 드래그단계.시작) { _칸표 = 표; _칸시작 = 가리킴; }
        _칸끝 = 가리킴;
        칸강조그리기();
    }

    /// <summary>골라진 칸 범위를 개체 레이어 위 반투명 사각형으로 강조한다.</summary>
    private void 칸강조그리기()
    {
        if (!표칸선택됨) { 칸선택지우기(); return; }
        var 표 = _칸표!;
        double 칸너비 = 표.너비 / Math.Max(1, 표.열), 칸높이 = 표.높이 / Math.Max(1, 표.행);
        // The range is widened by the table so it covers any merge it partly overlaps; the
        // highlight matches what merge and unmerge will act on.
        var (위, 아래, 왼쪽, 오른쪽) = 표.범위넓히기(_칸시작.행, _칸시작.열, _칸끝.행, _칸끝.열);
        _칸강조 ??= 새칸강조();
        // 크롬다시만들기 clears the layer, so the reused rectangle has to be re-added.
        if (!개체레이어.Children.Contains(_칸강조)) 개체레이어.Children.Add(_칸강조);
        _칸강조.Width = (오른쪽 - 왼쪽 + 1) * 칸너비;
        _칸강조.Height = (아래 - 위 + 1) * 칸높이;
        Canvas.SetLeft(_칸강조, 표.위치X + 왼쪽 * 칸너비);
        Canvas.SetTop(_칸강조, 표.위치Y + 위 * 칸높이);
    }

    private Rectangle 새칸강조() => new()
    {
        Fill = new SolidColorBrush(Color.FromArgb(0x33, 0x35, 0x56, 0xC9)),
        Stroke = new SolidColorBrush(Color.FromRgb(0x35, 0x56, 0xC9)),
        StrokeThickness = 0.3,
        IsHitTestVisible = false,
    };

    /// <summary>칸 선택을 풀고 강조를 지운다.</summary>
    public void 칸선택지우기()
    {
        _칸표 = null;
        _칸시작 = _칸끝 = (-1, -1);
        if (_칸강조 is not null) 개체레이어.Children.Remove(_칸강조);
    }

    /// <summary>골라진 칸을 합친다.</summary>
    public void 표칸병합()
    {
        if (!표칸선택됨) return;
        _칸표!.병합하기(_칸시작.행, _칸시작.열, _칸끝.행, _칸끝.열);
        표바뀜();
    }

    /// <summary>골라진 칸을 합친 묶음을 찾아 합침을 푼다.</summary>
    public void 표병합해제()
    {
        if (!표칸선택됨) return;
        var 표 = _칸표!;
        var (위, 아래, 왼쪽, 오른쪽) = 표.범위넓히기(_칸시작.행, _칸시작.열, _칸끝.행, _칸끝.열);
        for (int 행 = 위; 행 <= 아래; 행++)
            for (int 열 = 왼쪽; 열 <= 오른쪽; 열++)
                표.병합해제(행, 열);
        표바뀜();
    }

    /// <summary>골라진 칸들에 자료 필드를 묶는다.</summary>
    public void 표칸필드묶기(string 필드)
    {
        if (!표칸선택됨) return;
        var 표 = _칸표!;
        var (위, 아래, 왼쪽, 오른쪽) = 표.범위넓히기(_칸시작.행, _칸시작.열, _칸끝.행, _칸끝.열);
        for (int 행 = 위; 행 <= 아래; 행++)
            for (int 열 = 왼쪽; 열 <= 오른쪽; 열++)
                표.셀필드쓰기(행, 열, 필드);
        표바뀜();
    }

    /// <summary>골라진 칸에 합친 묶음이 있는가.</summary>
    public bool 표병합있음()
    {
        if (!표칸선택됨) return false;
        var 표 = _칸표!;
        var (위, 아래, 왼쪽, 오른쪽) = 표.범위넓히기(_칸시작.행, _칸시작.열, _칸끝.행, _칸끝.열);
        for (int 행 = 위; 행 <= 아래; 행++)
            for (int 열 = 왼쪽; 열 <= 오른쪽; 열++)
                if (표.병합찾기(행, 열) is not null) return true;
        return false;
    }

    private void 표바뀜()
    {
        // Only the edited table's chrome is refreshed. The selection is cleared because merges can
        // shift what the stored range means.
        _크롬목록.FirstOrDefault(c => ReferenceEquals(c.개체, _칸표))?.갱신();
        칸선택지우기();
        개체변경됨?.Invoke();
    }

    /// <summary>팝업 편집이 필요한 개체(바코드·QR·일련번호·원형 글자)를 두 번 클릭했을 때.</summary>
    public event Action<LabelObject>? 개체팝업요청;

    // ---- 두 번 클릭: 글상자·셀 글자 — 제자리 편집 ----

    private void 인라인편집시작(ObjectChrome 크롬, Point 지점)
    {
        var 개체 = 크롬.개체;
        // Locked objects can't be edited in place or through popups.
        if (개체.잠금여부) return;
        // 팝업이 맡는 개체
        if (개체 is BarcodeObject or QrObject or SerialObject or CircleTextObject)
        {
            인라인편집끝내기();
            개체팝업요청?.Invoke(개체);
            return;
        }
        인라인편집끝내기();
        편집기띄우기(크롬, 개체 is TableObject 표 ? 대표칸으로(표, 칸찾기(표, 지점)) : (-1, -1));
    }

    /// <summary>크롬의 편집기를 띄운다(칸 탐색도 같은 통로 — 커밋 후 위치에서 다시 연다).</summary>
    private void 편집기띄우기(ObjectChrome 크롬, (int 행, int 열) 칸)
    {
        var 개체 = 크롬.개체;
        _편집중칸 = 칸;
        칸선택지우기();   // 편집 중엔 칸 강조를 걷는다

        var 처음내용 = 편집내용읽기(개체);
        if (처음내용 is null) return;
        var (글꼴, 글자크기, 굵게, 기울임) = 편집서식읽기(개체);
        _편집중개체 = 개체;

        var 상자 = new TextBox
        {
            Text = 처음내용,
            AcceptsReturn = 개체 is TextObject,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new FontFamily(글꼴),
            FontSize = 글자크기 * SheetRenderer.PT_TO_DIP * _배율,
            FontWeight = 굵게 ? FontWeights.Bold : FontWeights.Normal,
            FontStyle = 기울임 ? FontStyles.Italic : FontStyles.Normal,
            BorderBrush = new SolidColorBrush(Color.FromRgb(0x35, 0x56, 0xC9)),
            BorderThickness = new Thickness(1),
            Background = Brushes.White,
            Padding = new Thickness(0),
        };
        var 편집크기 = 편집기크기(개체);
        상자.Width = 편집크기.너비 * 화면배율;
        // Circle text gets a one-line box, 1.8 font heights tall, centered vertically by 편집기위치,
        // not the circle's full bounds.
        상자.Height = 개체 is CircleTextObject
            ? 글자크기 * SheetRenderer.PT_TO_DIP * _배율 * 1.8   // 원 지름에 여유
            : 편집크기.높이 * 화면배율;
        상자.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        상자.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        상자.Margin = 편집기위치(개체, 글자크기);
        _인라인편집기 = 상자;

        상자.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape)
            {
                // Esc는 바꾼 글자를 버리고 닫는다
                인라인편집끝내기(적용: false);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Return
                && (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || _인라인편집기?.AcceptsReturn == false))
            {
                // 여러 줄 글상자는 Ctrl+Enter, 나머지 편집기는 Enter로 커밋하고 닫는다
                인라인편집끝내기();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Tab && _편집중개체 is TableObject 표)
            {
                // 칸 → 칸 탐색: 지금 칸 값을 먼저 커밋하고 옆 칸에서 다시 연다. Shift+Tab은 뒤로
                다음칸으로(표, Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1);
                e.Handled = true;
            }
        };
        상자.LostFocus += (_, _) => 인라인편집끝내기();
        스테이지.Children.Add(상자);
        상자.Focus();
        // Focus may trigger LostFocus handling that already closed this box, so it only selects
        // the text if it is still the active editor.
        if (_인라인편집기 == 상자) 상자.SelectAll();
    }

    /// <summary>편집 중인 개체의 글자(표는 편집 중 칸의 글자).</summary>
    private string? 편집내용읽기(LabelObject 개체) => 개체 switch
    {
        TextObject 글 => 글.내용,
        CircleTextObject 원 => 원.내용,
        TableObject 표 when _편집중칸.행 >= 0 => 표.셀글자(_편집중칸.행, _편집중칸.열),
        _ => null,
    };

    /// <summary>편집한 글자를 개체(표는 편집 중 칸)에 쓴다.</summary>
    private void 편집내용쓰기(LabelObject 개체, string 내용)
    {
        switch (개체)
        {
            case TextObject 글: 글.내용 = 내용; break;
            case CircleTextObject 원: 원.내용 = 내용; break;
            case TableObject 표 when _편집중칸.행 >= 0: 표.셀글자쓰기(_편집중칸.행, _편집중칸.열, 내용); break;
        }
    }

    /// <summary>개체 안 좌표(mm)가 가리키는 표 칸 — 표 밖이면 가장자리 칸으로 붙인다.</summary>
    private static (int 행, int 열) 칸찾기(TableObject 표, Point 지점)
    {
        int 행수 = Math.Max(1, 표.행), 열수 = Math.Max(1, 표.열);
        // The height is floored at 0.1 mm and the counts at 1 to avoid dividing by zero. The
        // result is clamped so points outside the table snap to edge cells.
        int 행 = (int)(지점.Y / (Math.Max(0.1, 표.높이) / 행수));
        int 열 = (int)(지점.X / (Math.Max(0.1, 표.너비) / 열수));
        return (Math.Clamp(행, 0, 행수 - 1), Math.Clamp(열, 0, 열수 - 1));
    }

    /// <summary>병합이 있으면 묶음의 좌상단을, 없으면 그 칸을 돌려준다.</summary>
    private static (int 행, int 열) 대표칸으로(TableObject 표, (int 행, int 열) 칸)
    {
        var 묶음 = 표.병합찾기(칸.행, 칸.열);
        return 묶음 is null ? 칸 : (묶음.행, 묶음.열);
    }

    /// <summary>편집기 콘텐츠 영역 크기 — 표는 집은 칸의 안쪽(여백 뺀 것, 2mm 최소)에만.</summary>
    private (double 너비, double 높이) 편집기크기(LabelObject 개체)
    {
        if (개체 is not TableObject 표) return (개체.너비, 개체.높이);
        int 행합침, 열합침;
        if (_편집중칸.행 < 0) { 행합침 = 1; 열합침 = 1; }
        else (행합침, 열합침) = 표.칸차지(_편집중칸.행, _편집중칸.열);
        double 셀너비 = 표.너비 / Math.Max(1, 표.열) * 열합침;
        double 셀높이 = 표.높이 / Math.Max(1, 표.행) * 행합침;
        double 여백 = Math.Max(0, 표.셀여백);
        // Both sides of the padding are removed. The 2 mm floor keeps the box usable when padding
        // exceeds the cell.
        return (Math.Max(2, 셀너비 - 여백 * 2), Math.Max(2, 셀높이 - 여백 * 2));
    }

    /// <summary>편집기 글꼴·굵게·기울임 — 표는 표 서식, 나머지는 개체 자체.</summary>
    private static (string 글꼴, double 글자크기, bool 굵게, bool 기울임) 편집서식읽기(LabelObject 개체) => 개체 switch
    {
        TextObject 글 => (글.글꼴, 글.글자크기, 글.굵게, 글.기울임),
        CircleTextObject 원 => (원.글꼴, 원.글자크기, 원.굵게, 원.기울임),
        TableObject 표 => (표.글꼴, 표.글자크기, false, false),
        _ => ("맑은 고딕", 10, false, false),
    };

    private Thickness 편집기위치(LabelObject 개체, double 글자크기)
    {
        double 왼쪽 = _원점X + 개체.위치X * 화면배율;
        double 위쪽 = _원점Y + 개체.위치Y * 화면배율;
        if (개체 is TableObject 표 && _편집중칸.행 >= 0)
        {
            double 칸너비 = 표.너비 / Math.Max(1, 표.열), 칸높이 = 표.높이 / Math.Max(1, 표.행);
            double 여백 = Math.Max(0, 표.셀여백);
            왼쪽 += (_편집중칸.열 * 칸너비 + 여백) * 화면배율;
            위쪽 += (_편집중칸.행 * 칸높이 + 여백) * 화면배율;
        }
        else if (개체 is CircleTextObject)
        {
            double 글자화면 = 글자크기 * SheetRenderer.PT_TO_DIP * _배율 * 1.8;
            위쪽 += (개체.높이 * 화면배율 - 글자화면) / 2;
        }
        else if (개체 is TextObject 글)
        {
            var 글꼴모양 = new Typeface(new FontFamily(글.글꼴),
                글.기울임 ? FontStyles.Italic : FontStyles.Normal,
                글.굵게 ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            // 25.4/72 converts points to mm. The computed leading is subtracted so the TextBox's
            // first line overlays the rendered text.
            double 한줄빈칸mm = SheetRenderer.글머리보정(글꼴모양, 글.글자크기 * SheetRenderer.PT_TO_MM, 0.0);
            위쪽 -= 한줄빈칸mm * 화면배율;   // 커밋된 그림(글머리를 뺀 박스)과 겹치도록
        }
        return new Thickness(왼쪽, 위쪽, 0, 0);
    }

    // ---- 표 셀 글자 Tab/Shift+Tab — 병합이면 건너뛰고 경계에서 멈춘다 ----

    /// <summary>지금 칸을 커밋하고 옆 칸(병합이면 묶음의 좌상단)에서 편집기를 다시 연다.</summary>
    private void 다음칸으로(TableObject 표, int 걸음)
    {
        var 옆 = 옆칸(표, _편집중칸, 걸음);
        var 크롬 = _크롬목록.FirstOrDefault(c => ReferenceEquals(c.개체, 표));
        // This runs after 옆칸 reads _편집중칸, because ending the edit resets it to (-1, -1).
        인라인편집끝내기();   // 커밋으로 바뀐 그림 위치에서 연다
        if (옆 is null || 크롬 is null) return;
        var (행, 열) = 옆.Value;
        // Reopening is deferred to Input priority, after the commit and the LostFocus from the
        // removed box have been processed. Opening synchronously would have that LostFocus close
        // the new editor.
        Dispatcher.BeginInvoke(() => 편집기띄우기(크롬, (행, 열)), System.Windows.Threading.DispatcherPriority.Input);
    }

    /// <summary>지금 칸에서 칸 번호 순으로 걸음(+1/-1)씩 가서 닿는 대표 칸 — 표 밖이면 null.</summary>
    private static (int 행, int 열)? 옆칸(TableObject 표, (int 행, int 열) 지금, int 걸음)
    {
        int 행수 = Math.Max(1, 표.행), 열수 = Math.Max(1, 표.열);
        // Cells are numbered row-major. Example: with 4 columns, (2,1) is 9, and Shift+Tab tries 8
        // = (2,0) next.
        int 번호 = 지금.행 * 열수 + 지금.열;
        while (true)
        {
            번호 += 걸음;
            // It stops at the table edge instead of wrapping, and returns null so the caller just
            // closes the editor.
            if (번호 < 0 || 번호 >= 행수 * 열수) return null;
            var 칸 = (행: 번호 / 열수, 열: 번호 % 열수);
            // Non-representative cells covered by a merge are skipped, so Tab lands only on a
            // merge's top-left or an unmerged cell.
            if (표.대표칸인가(칸.행, 칸.열)) return 칸;
        }
    }

    /// <summary>편집기를 닫는다. 적용이면서 내용이 바뀌었으면 커밋한다.</summary>
    private void 인라인편집끝내기(bool 적용 = true)
    {
        if (_인라인편집기 is null || _편집중개체 is null) return;
        var 내용 = _인라인편집기.Text;
        var 개체 = _편집중개체;
        var 상자 = _인라인편집기;
        // The fields are cleared before the box is removed. Removing it raises LostFocus, which
        // re-enters this method and must find nothing to do.
        _인라인편집기 = null;
        _편집중개체 = null;
        스테이지.Children.Remove(상자);
        // It compares against the model's current text, so Esc, or committing unchanged text,
        // neither writes nor raises 개체변경됨.
        bool 바뀜 = 적용 && 편집내용읽기(개체) != 내용;
        if (바뀜) 편집내용쓰기(개체, 내용);
        // This reset comes after 편집내용읽기/쓰기, because those address the table cell through _편집중칸.
        _편집중칸 = (-1, -1);

        if (!바뀜) return;
        // 글상자 크기를 바뀐 내용에 맞춘다
        SheetRenderer.글상자맞추기(개체);
        _크롬목록.FirstOrDefault(c => ReferenceEquals(c.개체, 개체))?.갱신();
        개체변경됨?.Invoke();
    }

    /// <summary>끄는 개체와 함께 나머지 선택 개체를 dx,dy만큼 옮긴다. 잠긴 개체는 제외.</summary>
    private void 함께이동(ObjectChrome 끄는것, double dx, double dy)
    {
        // This runs only when the dragged chrome belongs to a multi-selection; the dragged one
        // moves itself and is skipped below.
        if (_선택목록.Count <= 1 || !_선택목록.Contains(끄는것)) return;
        foreach (var 크롬 in _선택목록)
        {
            if (ReferenceEquals(크롬, 끄는것) || 크롬.개체.잠금여부) continue;
            크롬.개체.위치X += dx;
            크롬.개체.위치Y += dy;
            // 배치반영 is used instead of 갱신 during a drag, and 개체변경됨 isn't raised here. It fires once
            // when the drag ends.
            크롬.배치반영();
        }
    }

    // ---- 선택 ----

    private void 크롬_선택요청(ObjectChrome 크롬, bool 시프트)
    {
        if (시프트)
        {
            if (_선택목록.Contains(크롬)) 선택해제(크롬);
            else 선택추가(크롬);
        }
        else
        {
            // Without Shift, clicking an already-selected chrome keeps the multi-selection, so the
            // group can be dragged together.
            if (!_선택목록.Contains(크롬)) 선택교체(크롬);
        }
        // Only a click-made selection locks the table body drag, so dragging a clicked table picks
        // cells instead of moving it.
        선택알림(true);   // 사용자의 클릭으로 고른 것만 — 표 본체 드래그를 칸 고르기로 돌린다
    }

    private void 선택교체(ObjectChrome 크롬)
    {
        선택모두해제();
        선택추가(크롬);
    }

    private void 선택추가(ObjectChrome 크롬)
    {
        크롬.선택됨 = true;
        if (!_선택목록.Contains(크롬)) _선택목록.Add(크롬);
    }

    private void 선택해제(ObjectChrome 크롬)
    {
        크롬.선택됨 = false;
        _선택목록.Remove(크롬);
    }

    public void 선택모두해제()
    {
        foreach (var 크롬 in _선택목록) 크롬.선택됨 = false;
        _선택목록.Clear();
        선택알림();
    }

    /// <summary>되돌리기/다시 실행 뒤 선택을 id들(새 인스턴스)로 되짚는다.</summary>
    public void 선택복원(IReadOnlyCollection<string> 개체ID들)
    {
        // Undo creates new instances, so the selection is matched by id rather than by reference.
        선택모두해제();
        if (개체ID들.Count == 0) return;
        foreach (var 크롬 in _크롬목록)
            if (개체ID들.Contains(크롬.개체.개체ID)) 선택추가(크롬);
        선택알림();
    }

    public void 전체선택()
    {
        선택모두해제();
        foreach (var 크롬 in _크롬목록) 선택추가(크롬);
        선택알림();
    }

    /// <summary>선택된 개체 전체를 dx,dy mm만큼 옮긴다(화살표 키).</summary>
    public void 선택개체이동(double dx, double dy)
    {
        if (_선택목록.Count == 0) return;
        foreach (var 크롬 in _선택목록)
        {
            // Locked objects are skipped. 개체변경됨 still fires once even if nothing moved.
            if (크롬.개체.잠금여부) continue;   // 잠긴 개체는 화살표 키로도 움직이지 않는다
            크롬.개체.위치X += dx;
            크롬.개체.위치Y += dy;
            크롬.갱신();
        }
        개체변경됨?.Invoke();
    }

    // ---- 배율 (단일 배율값만 변경 — 내부 단위는 mm 그대로) ----

    private double 화면배율 => _배율 * SheetRenderer.MM_TO_DIP;

    /// <summary>맞춤보기 — 칸이 스테이지의 차지비율 안에 들어오도록 배율을 정하되 맞춤최대배율을 넘지 않는다.</summary>
    public void 맞춤보기()
    {
        // Before layout the stage has no size, so fit is deferred to Loaded.
        if (_규격 is null || 스테이지.ActualWidth <= 0) return;
        double 너비 = 칸너비, 높이 = 칸높이;
        if (너비 <= 0 || 높이 <= 0) return;
        double 가용너비 = 스테이지.ActualWidth * 차지비율;
        double 가용높이 = 스테이지.ActualHeight * 차지비율;
        // Example: a 100 x 50 mm cell on an 860 x 430 px usable area gives min(860/378, 430/189) ≈
        // 2.28.
        double 배율 = Math.Min(가용너비 / (너비 * SheetRenderer.MM_TO_DIP), 가용높이 / (높이 * SheetRenderer.MM_TO_DIP));
        // The fitted value is first capped at 맞춤최대배율, so a tiny label doesn't fill the stage at
        // 12x. It is then clamped into the manual zoom range.
        _배율 = Math.Clamp(Math.Min(배율, 맞춤최대배율), 최소배율, 최대배율);
        중앙에놓기();
        다시그리기();
        배율변경됨?.Invoke(배율퍼센트);
    }

    /// <summary>배율에 따른 원점 — 칸을 스테이지 가운데에 둔다.</summary>
    private void 중앙에놓기()
    {
        if (_규격 is null) return;
        _원점X = (스테이지.ActualWidth - 칸너비 * 화면배율) / 2.0;
        _원점Y = (스테이지.ActualHeight - 칸높이 * 화면배율) / 2.0;
    }

    private void 줌(double 배수, Point 기준점)
    {
        double 새배율 = Math.Clamp(_배율 * 배수, 최소배율, 최대배율);
        // Zooming at a limit clamps to the same value; returning here avoids closing the editor
        // and redrawing for no change.
        if (Math.Abs(새배율 - _배율) < 0.0001) return;
        // The editor's font size, box size and margin were computed from the old 화면배율, so it is
        // committed and closed rather than left mis-placed.
        인라인편집끝내기();   // 편집기 크기·위치는 화면배율에 묶인다

        // 기준점을 고정한 채 확대/축소
        double 기준mmX = (기준점.X - _원점X) / 화면배율;
        double 기준mmY = (기준점.Y - _원점Y) / 화면배율;
        _배율 = 새배율;
        // The origin is recomputed so the same mm point lands back on the reference pixel.
        // Cursor-anchored zoom relies on this.
        _원점X = 기준점.X - 기준mmX * 화면배율;
        _원점Y = 기준점.Y - 기준mmY * 화면배율;

        다시그리기();
        배율변경됨?.Invoke(배율퍼센트);
    }

    private void 스테이지_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        double 배수 = e.Delta > 0 ? 1.12 : 1 / 1.12;
        줌(배수, e.GetPosition(스테이지));
        e.Handled = true;
    }

    private void 스테이지_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Focus();
        if (e.ClickCount == 2)
        {
            맞춤보기();
            return;
        }
        // Space를 누른 채 드래그하면 팬
        if (Keyboard.IsKeyDown(Key.Space))
        {
            팬시작(e.GetPosition(스테이지));
            return;
        }
        // 빈 곳 클릭/드래그 → 러버밴드 선택 (Shift는 추가)
        if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            선택모두해제();
        _러버밴드중 = true;
        _러버밴드시작 = e.GetPosition(스테이지);
        러버밴드.Visibility = Visibility.Visible;
        러버밴드.Width = 0;
        러버밴드.Height = 0;
        스테이지.CaptureMouse();
    }

    private void 스테이지_MouseMove(object sender, MouseEventArgs e)
    {
        var 현재 = e.GetPosition(스테이지);
        if (_팬중)
        {
            _원점X = _팬시작원점X + (현재.X - _팬시작.X);
            _원점Y = _팬시작원점Y + (현재.Y - _팬시작.Y);
            다시그리기();
            // 편집 중인 상자도 원점을 따라 옮긴다
            if (_인라인편집기 is not null && _편집중개체 is { } 편집개체)
                _인라인편집기.Margin = 편집기위치(편집개체, 편집서식읽기(편집개체).글자크기);
            return;
        }
        if (!_러버밴드중) return;
        double x = Math.Min(_러버밴드시작.X, 현재.X);
        double y = Math.Min(_러버밴드시작.Y, 현재.Y);
        러버밴드.Margin = new Thickness(x, y, 0, 0);
        러버밴드.Width = Math.Abs(현재.X - _러버밴드시작.X);
        러버밴드.Height = Math.Abs(현재.Y - _러버밴드시작.Y);
    }

    private void 스테이지_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_팬중)
        {
            팬끝();
            return;
        }
        if (!_러버밴드중) return;
        _러버밴드중 = false;
        러버밴드.Visibility = Visibility.Collapsed;
        스테이지.ReleaseMouseCapture();

        // A press without a real drag (under 3 px each way) selects nothing. The earlier clear
        // still deselects.
        if (러버밴드.Width < 3 && 러버밴드.Height < 3) return;
        var 영역 = new Rect(러버밴드.Margin.Left, 러버밴드.Margin.Top, 러버밴드.Width, 러버밴드.Height);
        foreach (var 크롬 in _크롬목록)
        {
            var 개체영역 = 개체화면영역(크롬.개체);
            // Only objects fully inside the band are selected; partial overlap doesn't count.
            if (영역.Contains(개체영역)) 선택추가(크롬);
        }
        선택알림();
    }

    // ---- 오른쪽 클릭: 짧게 눌렀다 떼면 메뉴, 끌면 팬 ----

    private Point _우클릭시작;
    private const double 우클릭허용흔들림 = 3.0;

    /// <summary>캔버스에서 우클릭 메뉴를 요청함.</summary>
    public event Action? 메뉴요청;

    private void 스테이지_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // 눌린 자리의 개체로 선택을 바꾸지 않는다 — 메뉴는 지금 선택에 대해 뜬다
        _우클릭시작 = e.GetPosition(스테이지);
        // Right-press always starts a pan; only release decides whether it was a menu click.
        팬시작(_우클릭시작);
    }

    private void 스테이지_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        var 위치 = e.GetPosition(스테이지);
        // Movement past 3 px in either axis counts as a pan, so the menu is suppressed. The pan
        // has already moved the view.
        bool 끌었음 = Math.Abs(위치.X - _우클릭시작.X) > 우클릭허용흔들림
                   || Math.Abs(위치.Y - _우클릭시작.Y) > 우클릭허용흔들림;
        팬끝();
        if (!끌었음) 메뉴요청?.Invoke();
    }

    private void 팬시작(Point 위치)
    {
        _팬중 = true;
        _팬시작 = 위치;
        _팬시작원점X = _원점X;
        _팬시작원점Y = _원점Y;
        스테이지.CaptureMouse();
        스테이지.Cursor = Cursors.SizeAll;
    }

    private void 팬끝()
    {
        if (!_팬중) return;
        _팬중 = false;
        스테이지.ReleaseMouseCapture();
        스테이지.Cursor = Cursors.Arrow;
    }

    private Rect 개체화면영역(LabelObject 개체)
    {
        return new Rect(
            _원점X + 개체.위치X * 화면배율,
            _원점Y + 개체.위치Y * 화면배율,
            개체.너비 * 화면배율,
            개체.높이 * 화면배율);
    }

    /// <summary>화면 = 원점 + 배율 × mm 변환으로 개체 레이어·칸 배경·눈금자를 다시 그린다.</summary>
    public void 다시그리기()
    {
        if (_규격 is null) return;
        // 개체 레이어는 mm 단위 그대로 두고 배율 변환과 원점 여백만 건다
        개체레이어.RenderTransform = new ScaleTransform(화면배율, 화면배율);
        개체레이어.Margin = new Thickness(_원점X, _원점Y, 0, 0);
        foreach (var 크롬 in _크롬목록) 크롬.갱신();
        용지레이어호스트.Content = 셀배경만들기();
        눈금자갱신();
    }

    /// <summary>눈금자 표시 여부를 반영하고 눈금자를 다시 그린다.</summary>
    private void 눈금자갱신()
    {
        if (_규격 is null) return;
        가로눈금자호스트.Visibility = _눈금자표시 ? Visibility.Visible : Visibility.Collapsed;
        세로눈금자호스트.Visibility = _눈금자표시 ? Visibility.Visible : Visibility.Collapsed;
        모서리.Visibility = _눈금자표시 ? Visibility.Visible : Visibility.Collapsed;
        if (!_눈금자표시) return;
        가로눈금자호스트.Child = 눈금자만들기(true);
        세로눈금자호스트.Child = 눈금자만들기(false);
    }

    /// <summary>칸 배경: 칸 모양·모눈·스냅 안내선·안전영역 점선. 인쇄에 나가지 않는 화면 표지다.</summary>
    private FrameworkElement 셀배경만들기()
    {
        var 그림 = new DrawingVisual();
        if (_규격 is { } 규격)
        {
            using var 그림도구 = 그림.RenderOpen();
            double 라벨너비 = 칸너비 * 화면배율, 라벨높이 = 칸높이 * 화면배율;
            var 라벨영역 = new Rect(_원점X, _원점Y, 라벨너비, 라벨높이);

            // 칸 본체: 흰 바탕에 외곽선
            Brush 흰 = new SolidColorBrush(Colors.White);
            Pen 표지선 = new(new SolidColorBrush(Color.FromRgb(0x11, 0x18, 0x20)), 1);
            흰.Freeze(); 표지선.Freeze();
            그림도구.DrawGeometry(흰, 표지선, SheetRenderer.칸모양(규격, 라벨영역, 화면배율));

            if (_격자표시)
            {
                // 모눈: 확대하면 1mm, 아니면 5mm 간격
                double 모눈 = 화면배율 >= 4 ? 1 : 5;
                var 격자선 = new Pen(new SolidColorBrush(Color.FromArgb(0x22, 0x23, 0x2A, 0x30)), 0.5);
                격자선.Freeze();
                for (double x = 모눈; x < 칸너비; x += 모눈)
                {
                    double sx = 라벨영역.X + x * 화면배율;
                    그림도구.DrawLine(격자선, new Point(sx, 라벨영역.Y), new Point(sx, 라벨영역.Bottom));
                }
                for (double y = 모눈; y < 칸높이; y += 모눈)
                {
                    double sy = 라벨영역.Y + y * 화면배율;
                    그림도구.DrawLine(격자선, new Point(라벨영역.X, sy), new Point(라벨영역.Right, sy));
                }
            }
            if (_스냅사용)
            {
                // 스냅단위 안내선 — 드래그가 잡히는 눈금을 화면에서 일러 준다.
                double 단위mm = 화면배율 >= 4 ? 스냅단위mm : 스냅단위mm * 5;
                var 단위선 = new Pen(new SolidColorBrush(Color.FromArgb(0x3A, 0x35, 0x56, 0xC9)), 0.6)
                {
                    DashStyle = new DashStyle([1, 3], 0),
                };
                단위선.Freeze();
                for (double x = 단위mm; x < 칸너비; x += 단위mm)
                {
                    double sx = 라벨영역.X + x * 화면배율;
                    그림도구.DrawLine(단위선, new Point(sx, 라벨영역.Y), new Point(sx, 라벨영역.Bottom));
                }
                for (double y = 단위mm; y < 칸높이; y += 단위mm)
                {
                    double sy = 라벨영역.Y + y * 화면배율;
                    그림도구.DrawLine(단위선, new Point(라벨영역.X, sy), new Point(라벨영역.Right, sy));
                }
            }
            if (_안전영역표시)
            {
                // A spec value of 0 or less falls back to the 2 mm default margin.
                double 여백 = (규격.인쇄.안전영역 > 0 ? 규격.인쇄.안전영역 : 기본안전영역) * 화면배율;
                var 안전선 = new Pen(new SolidColorBrush(Color.FromRgb(0x18, 0xA9, 0x99)), 1)
                {
                    DashStyle = new DashStyle([4, 4], 0),
                };
                안전선.Freeze();
                var 안전 = new Rect(라벨영역.X + 여백, 라벨영역.Y + 여백,
                    Math.Max(0, 라벨너비 - 2 * 여백), Math.Max(0, 라벨높이 - 2 * 여백));
                그림도구.DrawRectangle(null, 안전선, 안전);
            }
        }
        return new Dialogs.미리보기호스트틀(그림);
    }

    /// <summary>눈금자 — 화면 = 원점 + 배율 × mm 변환 그대로 눈금과 mm 숫자를 그린다.</summary>
    private FrameworkElement 눈금자만들기(bool 가로)
    {
        var 그림 = new DrawingVisual();
        using (var 그림도구 = 그림.RenderOpen())
        {
            var 눈금선 = new Pen(new SolidColorBrush(Color.FromRgb(0xB8, 0xC1, 0xC7)), 1);
            눈금선.Freeze();
            var 숫자 = new SolidColorBrush(Color.FromRgb(0x6B, 0x74, 0x7C));
            숫자.Freeze();

            // 눈금 간격은 6px 이상이 되는 가장 작은 mm 단위, 숫자는 간격이 34px 미만이면 5칸마다.
            double 눈금간격 = new[] { 1, 5, 10, 50 }.First(m => m * 화면배율 >= 6);
            double 숫자간격 = 눈금간격 * (눈금간격 * 화면배율 < 34 ? 5 : 1);

            double 화면길이 = 가로 ? 스테이지.ActualWidth : 스테이지.ActualHeight;
            double 원점 = 가로 ? _원점X : _원점Y;
            // 칸이 화면 안쪽에서 시작하는 만큼 음수 mm까지 잡는다
            double 처음 = Math.Floor((-원점 / 화면배율) / 눈금간격) * 눈금간격;
            double 끝 = (화면길이 - 원점) / 화면배율;

            for (double 위치mm = 처음; 위치mm <= 끝; 위치mm += 눈금간격)
            {
                double 화면 = 원점 + 위치mm * 화면배율;
                // The modulo can be negative for negative mm, so the absolute value is tested; the
                // tolerance absorbs floating-point accumulation.
                bool 주눈금 = Math.Abs(위치mm % 숫자간격) < 1e-3;
                double 눈금길이 = 주눈금 ? 22 : 5;
                if (가로)
                    그림도구.DrawLine(눈금선, new Point(화면, 22 - 눈금길이), new Point(화면, 22));
                else
                    그림도구.DrawLine(눈금선, new Point(22 - 눈금길이, 화면), new Point(22, 화면));
                if (주눈금)
                {
                    var 글 = new FormattedText(((int)Math.Round(위치mm)).ToString(),
                        System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        new Typeface("Segoe UI"), 8.5, 숫자, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    if (가로)
                        그림도구.DrawText(글, new Point(화면 + 2, 1));
                    else
                    {
                        // Vertical ruler labels are rotated -90° about their own anchor so they
                        // read along the ruler.
                        그림도구.PushTransform(new RotateTransform(-90, 2, 화면 - 2));
                        그림도구.DrawText(글, new Point(2, 화면 - 2));
                        그림도구.Pop();
                    }
                }
            }
        }
        return new Dialogs.미리보기호스트틀(그림);
    }
}
