using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Models;
using DorvoVex.Services;

namespace DorvoVex.Rendering;

/// <summary>
/// 화면 표시·미리보기·인쇄가 같은 결과로 나오게 만드는 단일 그리기기.
/// 좌표는 전부 mm 단위다.
/// </summary>
public static class SheetRenderer
{
    /// <summary>mm → DIP(1/96인치) 환산 계수.</summary>
    public const double MM_TO_DIP = 96.0 / 25.4;

    /// <summary>포인트 → mm 환산 계수(1pt = 1/72인치).</summary>
    public const double PT_TO_MM = 25.4 / 72.0;

    /// <summary>포인트 → DIP 환산 계수(1pt = 4/3DIP).</summary>
    public const double PT_TO_DIP = 96.0 / 72.0;

    private const char 개행 = '\n';
    private const char 복귀 = '\r';
    private const double 숫자몫 = 0.45;
    private const double 자리칸간격비 = 0.22;

    // ── 개체 변환 ───────────────────────────────────────
    // 모든 개체는 자기 중심을 축으로 돌린다.
    // 회전각이 0이면 새 객체를 만들지 않고 항등을 돌려준다.
    public static Transform 개체변환만들기(LabelObject 개체) =>
        개체.회전각 == 0 ? Transform.Identity
        : new RotateTransform(개체.회전각, 개체.위치X + 개체.너비 / 2, 개체.위치Y + 개체.높이 / 2);

    /// <summary>개체가 자기 자리 원점에서 그릴 변환. 회전 중심은 개체 크기의 가운데다.</summary>
    public static Transform 로컬회전만들기(LabelObject 개체) =>
        개체.회전각 == 0 ? Transform.Identity : new RotateTransform(개체.회전각, 개체.너비 / 2, 개체.높이 / 2);

    // ── 셀 그리기 ───────────────────────────────────────
    /// <summary>
    /// 주어진 드로잉 컨텍스트의 현재 변환 원점에서 셀의 개체를 그린다.
    /// 시트 그리기와 개별 편집기 미리보기가 같은 루틴을 쓴다.
    /// </summary>
    public static void 셀그리기(DrawingContext 그리기, Cell 셀, 출력문맥? 출력문맥 = null)
    {
        foreach (var 개체 in 셀.개체목록)
            개체그리기(그리기, 개체, 출력문맥);
    }

    /// <summary>
    /// 시트(장) 전체를 그린다 — 화면 표시·인쇄·PDF 내보내기가 모두 이 루틴을 쓴다.
    /// 용지 배경, 셀별 테두리(선택), 사용 중인 셀의 개체들(눕힘 포함)을 그린다.
    /// </summary>
    public static DrawingVisual 시트그리기(
        LabelProject 프로젝트, Sheet 시트, IReadOnlyList<셀좌표> 셀좌표목록,
        int 시작칸 = 1, bool 셀테두리 = false, int 시트인덱스 = 0,
        일련번호기준? 일련기준 = null, int 장시작순번 = 0)
    {
        var 그림 = new DrawingVisual();
        using var 그리기 = 그림.RenderOpen();
        var 용지 = 프로젝트.용지규격.용지;
        // The transparent rectangle gives the visual the full paper bounds even when no cell draws
        // anything.
        그리기.DrawRectangle(Brushes.Transparent, null,
            new Rect(0, 0, 용지.너비, 용지.높이));

        var 테두리 = 셀테두리
            ? new Pen(new SolidColorBrush(Color.FromRgb(0xC8, 0xCE, 0xD3)), 0.15) : null;
        // A frozen pen can be shared across every cell's draw calls without change tracking.
        테두리?.Freeze();

        var 출력할행들 = DataService.출력할행들(프로젝트.데이터);
        foreach (var 칸 in 셀좌표목록)
        {
            // Cells before 시작칸 get no outline and no content; they are left for stock that was
            // already used.
            if (칸.셀번호 < 시작칸) continue;
            if (테두리 != null)
                그리기.DrawGeometry(null, 테두리,
                    칸모양(프로젝트.용지규격, new Rect(칸.X, 칸.Y, 칸.너비, 칸.높이)));

            // Cells are matched by number, not by list position, so 셀좌표목록 and 시트.셀목록 may differ in
            // order and size.
            var 셀 = 시트.셀목록.FirstOrDefault(c => c.셀번호 == 칸.셀번호);

            // 비어 있는 칸은 클립·변환을 쌓지 않도록 건너뛴다.
            if (셀 == null || !셀.사용여부 || 셀.개체목록.Count == 0) continue;

            // 칸 원점으로 평행이동하고, 클립으로 인접 칸 침범을 막는다.
            그리기.PushTransform(new TranslateTransform(칸.X, 칸.Y));
            그리기.PushClip(new RectangleGeometry(new Rect(0, 0, 칸.너비, 칸.높이)));
            if (프로젝트.눕힘)
            {
                // 눕힘: 칸 안에서 90도 돌리고 칸 너비만큼 옮긴다.
                var 시트방향 = new Matrix();
                // Rotating 90° maps (x, y) to (-y, x), which lands content left of the cell. The
                // translation by the cell width brings it back, so the local origin (0, 0) ends up
                // at the cell's top-right corner (칸.너비, 0).
                시트방향.Rotate(90);
                시트방향.Translate(칸.너비, 0);
                그리기.PushTransform(new MatrixTransform(시트방향));
            }
            {
                // Offset counts from the first printed cell. For example, 시작칸 3 and cell 5 give an
                // offset of 2; with 장시작순번 10 that cell takes data row 12.
                var 칸오프셋 = 칸.셀번호 - 시작칸;
                // 일련번호: 장 시작순번 + 칸 오프셋
                var 칸순번 = 장시작순번 + 칸오프셋;
                // The data row is null when the index falls outside 출력할행들. The last argument
                // records whether any rows exist at all, so binding can tell "no data" from "past
                // the end".
                var 출력문맥 = new 출력문맥(
                    시트인덱스, 칸.셀번호, 칸오프셋,
                    장시작순번, 일련기준?.현재시트 ?? 시트인덱스,
                    일련기준?.선택칸들, 칸순번 >= 0 && 칸순번 < 출력할행들.Count ? 출력할행들[칸순번] : null,
                    출력할행들.Count > 0);
                셀그리기(그리기, 셀, 출력문맥);
            }
            // Pops run in reverse push order: the optional 눕힘 rotation first, then the clip, then
            // the cell translation. Adding a push above means adding a Pop here, or the next cell
            // inherits this cell's state.
            if (프로젝트.눕힘) 그리기.Pop();

            그리기.Pop();
            그리기.Pop();
        }
        return 그림;
    }

    /// <summary>
    /// 라벨 한 칸의 모양을 만든다.
    /// 둥근형태면 타원, 아니면 (모서리가 있으면 둥근) 사각형이다. 안쪽 도형이 있으면
    /// 바깥에서 안쪽을 뺀 도형을 만든다. <paramref name="코너배율"/>은 모서리와 안쪽 도형 치수에 곱한다.
    /// </summary>
    public static Geometry 칸모양(PaperSpec 규격, Rect 영역, double 코너배율 = 1)
    {
        var 코너 = 규격.라벨.코너 * 코너배율;
        Geometry 바깥 = 규격.둥근형태
            ? new EllipseGeometry(new Point(영역.X + 영역.Width / 2, 영역.Y + 영역.Height / 2),
                영역.Width / 2, 영역.Height / 2)
            : 코너 > 0
                ? new RectangleGeometry(영역, 코너, 코너)
                : new RectangleGeometry(영역);

        if (!규격.안쪽도형있음) return 바깥;

        // Inner offsets and size scale with 코너배율 like the corner radius, so both stay in step at
        // other scales.
        var 안쪽 = new Rect(영역.X + 규격.안쪽좌 * 코너배율, 영역.Y + 규격.안쪽상 * 코너배율,
            규격.안쪽너비 * 코너배율, 규격.안쪽높이 * 코너배율);
        Geometry 안쪽기하 = 규격.둥근형태
            ? new EllipseGeometry(new Point(안쪽.X + 안쪽.Width / 2, 안쪽.Y + 안쪽.Height / 2),
                안쪽.Width / 2, 안쪽.Height / 2)
            : 코너 > 0
                ? new RectangleGeometry(안쪽, 코너, 코너)
                : new RectangleGeometry(안쪽);
        // Exclude removes the inner shape, leaving a ring or frame for stock with a cut-out
        // centre.
        return new CombinedGeometry(GeometryCombineMode.Exclude, 바깥, 안쪽기하);
    }

    /// <summary>
    /// 화면 편집기용 용지 한 장 — 흰 용지와 라벨 모양만(내용·클립 없음).
    /// 강조칸 하나만 빨간색으로 그리고 나머지는 회색으로 그린다.
    /// </summary>
    public static DrawingVisual 용지배열그리기(
        PaperSpec 규격, IReadOnlyList<셀좌표> 셀좌표목록, int 강조칸 = 1)
    {
        var 그림 = new DrawingVisual();
        using var 그리기 = 그림.RenderOpen();
        그리기.DrawRectangle(Brushes.White, null,
            new Rect(0, 0, 규격.용지.너비, 규격.용지.높이));
        var 일반펜 = new Pen(new SolidColorBrush(Color.FromRgb(0xC9, 0xD0, 0xD5)), 0.3);
        var 강조펜 = new Pen(new SolidColorBrush(Color.FromRgb(0xC8, 0x20, 0x26)), 0.5);
        일반펜.Freeze();
        강조펜.Freeze();
        foreach (var 칸 in 셀좌표목록)
        {
            var 펜 = 칸.셀번호 == 강조칸 ? 강조펜 : 일반펜;
            그리기.DrawGeometry(null, 펜,
                칸모양(규격, new Rect(칸.X, 칸.Y, 칸.너비, 칸.높이)));
        }
        return 그림;
    }

    // ── 개체 그리기 ─────────────────────────────────────
    /// <summary>개체 하나를 자기 회전을 적용해 그린다. 개별 편집기 미리보기와 시트 그리기가 함께 쓴다.</summary>
    public static void 개체그리기(DrawingContext 그리기, LabelObject 개체, 출력문맥? 출력문맥 = null)
    {
        var 변환 = 개체변환만들기(개체);
        // 개체변환만들기 returns the shared Transform.Identity instance when the angle is 0, so a
        // reference check is enough to tell whether a push, and its matching Pop, is needed.
        var 돌림 = !ReferenceEquals(변환, Transform.Identity);
        if (돌림) 그리기.PushTransform(변환);
        개체본체그리기(그리기, 개체, 출력문맥);
        if (돌림) 그리기.Pop();
    }

    /// <summary>개체 하나를 그리되 자기 회전은 적용하지 않는다. 필요하면 부르는 쪽이 변환을 씌운다.</summary>
    public static void 개체본체그리기(DrawingContext 그리기, LabelObject 개체, 출력문맥? 출력문맥 = null)
    {
        switch (개체)
        {
            case TextObject 문자:    문자그리기(그리기, 문자, 출력문맥); break;
            case LineObject 선:      선그리기(그리기, 선); break;
            case ShapeObject 도형:   도형그리기(그리기, 도형); break;
            case ImageObject 이미지: 이미지그리기(그리기, 이미지); break;
            case BarcodeObject 바코드: 바코드그리기(그리기, 바코드, 출력문맥); break;
            case QrObject 큐알:       큐알그리기(그리기, 큐알, 출력문맥); break;
            case SerialObject 일련:   일련번호그리기(그리기, 일련, 출력문맥); break;
            case PostalObject 우편:   우편번호그리기(그리기, 우편); break;
            case CircleTextObject 원:  원형글자그리기(그리기, 원); break;
            case TableObject 표:       표그리기(그리기, 표, 출력문맥); break;
        }
    }

    // ── 글자 그리기 ──────────────────────────────────────
    /// <summary>
    /// 글머리의 윗공간 보정 높이(mm) — 글자 윤곽 윗변이 그리기 원점보다 내려온 만큼.
    /// 윗줄 기준으로 그리는 글자는 이 값만큼 올려 그린다.
    /// 글꼴·굵기·기울임·글자크기(mm)별로 한 번만 재고 모든 그리기에서 공용한다.
    /// </summary>
    public static double 글머리보정(Typeface 서체, double 글자크기mm, double 기준선)
    {
        // The key holds family, weight, style and size in mm. The baseline argument is not part of
        // it, so the cached value depends only on these four.
        var 캐시키 = (서체.FontFamily.Source, 서체.Weight.ToOpenTypeWeight(), 서체.Style.ToString(), 글자크기mm);
        if (_머리보정캐시.TryGetValue(캐시키, out var 보정)) return 보정;
        // The sample mixes Hangul, an uppercase letter and a descender letter so the measured
        // outline covers the tallest glyphs likely to appear.
        var 점검글자 = new FormattedText("한글Ag",
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, 서체, 글자크기mm, Brushes.Black, 1.0);
        double 값 = 0;
        var 윤곽 = 점검글자.BuildGeometry(new Point(0, 0))?.Bounds ?? Rect.Empty;
        // Only a positive top offset is kept; an empty outline or a glyph reaching above the
        // origin leaves the correction at 0.
        if (!윤곽.IsEmpty && 윤곽.Top > 0) 값 = 윤곽.Top;
        _머리보정캐시[캐시키] = 값;
        return 값;
    }

    /// <summary>
    /// 글상자가 글에 모자라면 <c>높이</c>를 늘린다(세로쓰기면 <c>너비</c>를 한 열 폭까지).
    /// 위치는 그대로라 아래로 뻗는다. 고쳤으면 true, 손대지 않았으면 false.
    /// 판정은 FormattedText.Height로 한다.
    /// </summary>
    public static bool 글상자맞추기(LabelObject 개체)
    {
        if (개체 is not TextObject 글 || 글.내용.Length == 0) return false;

        // 세로쓰기는 한 열 폭을 기준으로 너비를 맞춘다.
        if (TextObject.세로쓰기인가(글.쓰기방향))
        {
            // One vertical column is 1.35 times the font size in mm. For example, 10pt ≈ 3.53mm
            // gives a column of ≈ 4.76mm.
            var 한칸 = 글.글자크기 * PT_TO_MM * 1.35;
            if (글.너비 >= 한칸) return false;
            // Rounding up to the next 0.1mm keeps the new size at or above the need; 4.76 becomes
            // 4.8.
            글.너비 = Math.Ceiling(한칸 * 10) / 10;
            return true;
        }

        var 서체 = new Typeface(new FontFamily(글.글꼴),
            글.기울임 ? FontStyles.Italic : FontStyles.Normal,
            글.굵게 ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
        var 그림글 = new FormattedText(글.내용, System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, 서체, 글.글자크기 * PT_TO_MM, Brushes.Black, 1.0) { MaxTextWidth = Math.Max(0.1, 글.너비) };

        if (글.높이 >= 그림글.Height) return false;
        // Same 0.1mm round-up as the vertical case, so a height of 7.23 becomes 7.3 and the next
        // check returns false.
        글.높이 = Math.Ceiling(그림글.Height * 10) / 10;
        return true;
    }

    // 넘치는 글은 글상자 크기로 잘린다.
    private static void 문자그리기(DrawingContext 그리기, TextObject 문자, 출력문맥? 출력문맥)
    {
        var 찍을글 = DataService.값(문자.연결필드, 문자.표시서식, 문자.내용, 출력문맥);
        if (찍을글.Length == 0) return;

        if (TextObject.세로쓰기인가(문자.쓰기방향))
        {
            세로쓰기그리기(그리기, 문자, 찍을글);
            return;
        }

        var 서체 = new Typeface(new FontFamily(문자.글꼴),
            문자.기울임 ? FontStyles.Italic : FontStyles.Normal,
            문자.굵게 ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);

        var 그림글 = new FormattedText(찍을글, System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, 서체,
            문자.글자크기 * PT_TO_MM, 색브러시(문자.글자색, 100), 1.0)
        {
            MaxTextWidth = Math.Max(0.1, 문자.너비),
            TextAlignment = 문자.정렬 switch
            {
                "가운데" => TextAlignment.Center,
                "오른쪽" => TextAlignment.Right,
                _ => TextAlignment.Left
            }
        };
        if (문자.밑줄) 그림글.SetTextDecorations(TextDecorations.Underline);

        var 남은여백 = Math.Max(0, 문자.높이 - 그림글.Height);
        // 가운데는 남는 높이의 절반만큼, 아래는 남는 높이만큼 내려 그린다.
        var 자리Y = 문자.세로정렬 switch
        {
            "가운데" => 문자.위치Y + 남은여백 / 2,
            "아래" => 문자.위치Y + 남은여백,
            _ => 문자.위치Y
        };
        // 윗줄 기준일 때만 머리보정을 뺀다.
        if (문자.세로정렬 is not ("가운데" or "아래")) 자리Y -= 글머리보정(서체, 문자.글자크기 * PT_TO_MM, 그림글.Baseline);

        // The clip uses the unshifted box, so text lifted by the head correction or longer than
        // the box is cut at the box edges.
        그리기.PushClip(new RectangleGeometry(new Rect(문자.위치X, 문자.위치Y,
            Math.Max(0.1, 문자.너비), Math.Max(0.1, 문자.높이))));
        그리기.DrawText(그림글, new Point(문자.위치X, 자리Y));
        그리기.Pop();
    }

    /// <summary>
    /// 글상자의 글이 상자에 다 못 들어가는지 — 그리기와 같은 식으로 잰다.
    /// </summary>
    public static bool 글넘치나(TextObject 문자, 출력문맥? 출력문맥)
    {
        var 찍을글 = DataService.값(문자.연결필드, 문자.표시서식, 문자.내용, 출력문맥);
        if (찍을글.Length == 0) return false;
        if (TextObject.세로쓰기인가(문자.쓰기방향))
        {
            var 한칸 = 문자.글자크기 * PT_TO_MM * 1.35;
            var 글간격 = 문자.글자크기 * PT_TO_MM * 1.15;
            // These spacings must match 세로쓰기그리기 exactly, or the overflow check disagrees with what
            // is drawn.
            var 한열에 = Math.Max(1, (int)((문자.높이 - 문자.글자크기 * PT_TO_MM + 0.001) / Math.Max(0.01, 글간격)) + 1);
            // The 0.01mm tolerance keeps rounding noise from flagging text that fits exactly.
            return 세로열수(찍을글, 한열에) * 한칸 > 문자.너비 + 0.01;
        }
        var 그림글 = new FormattedText(찍을글, System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            new Typeface(new FontFamily(문자.글꼴),
                문자.기울임 ? FontStyles.Italic : FontStyles.Normal,
                문자.굵게 ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
            문자.글자크기 * PT_TO_MM, Brushes.Black, 1.0)
        { MaxTextWidth = Math.Max(0.1, 문자.너비) };
        // The same tolerance applies to horizontal text height.
        return 그림글.Height > 문자.높이 + 0.01;
    }

    /// <summary>
    /// 세로쓰기 — 글자를 위에서 아래로 한 자씩 쌓는다.
    /// 열은 상자 오른쪽에서 왼쪽으로 쌓이고, <c>정렬</c>이 열의 놓이는 자리다.
    /// </summary>
    private static void 세로쓰기그리기(DrawingContext 그리기, TextObject 문자, string 찍을글)
    {
        var 서체 = new Typeface(new FontFamily(문자.글꼴),
            문자.기울임 ? FontStyles.Italic : FontStyles.Normal,
            문자.굵게 ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
        var 브러시 = 색브러시(문자.글자색, 100);
        var 글자크기mm = 문자.글자크기 * PT_TO_MM;
        var 한칸 = 글자크기mm * 1.35;   // 열 폭(줄 간격 포함)
        var 너비 = Math.Max(0.1, 문자.너비);
        var 높이 = Math.Max(0.1, 문자.높이);
        var 글간격 = 글자크기mm * 1.15;   // 세로 글자 간격
        var 한열에 = Math.Max(1, (int)((높이 - 글자크기mm + 0.001) / Math.Max(0.01, 글간격)) + 1);   // 그리기 고리가 한 열에 넣는 글자 수
        // The drawn width is capped at the box width, so extra columns never push the 왼쪽 or 가운데
        // anchor outside the box.
        var 그린너비 = Math.Min(너비, 세로열수(찍을글, 한열에) * 한칸);
        var 줄머리x = 문자.정렬 switch   // 열들이 놓이는 자리
        {
            "왼쪽" => 문자.위치X + 그린너비,
            "가운데" => 문자.위치X + (너비 + 그린너비) / 2,
            _ => 문자.위치X + 너비          // 오른쪽(기본): 열이 오른쪽에 붙는다
        };
        var x = 줄머리x - 한칸;         // 첫 열
        var 열글자수 = Math.Max(1, Math.Min(한열에, 찍을글.Replace("\r", "").Split('\n').Max(줄 => 줄.Length)));   // 가장 긴 열의 글자 수
        var 그린높이 = Math.Min(문자.높이, 열글자수 * 글간격);
        var 시작y = 문자.세로정렬 switch
        {
            "가운데" => 문자.위치Y + (문자.높이 - 그린높이) / 2,
            "아래" => 문자.위치Y + (문자.높이 - 그린높이),
            _ => 문자.위치Y                 // 위(기본): 머리가 윗줄에 붙는다
        };
        var y = 시작y;
        foreach (var 글 in 찍을글)
        {
            if (글 == '\n') { x -= 한칸; y = 시작y; continue; }   // 줄바꿈: 다음 열도 시작y에서 시작한다.
            if (글 == '\r') continue;
            // A character that would pass the box bottom by more than 0.001mm starts a new column
            // back at 시작y.
            if (y + 글자크기mm > 문자.위치Y + 문자.높이 + 0.001)      // 한 열이 차면 다음 열로 넘어간다
            {
                x -= 한칸;
                y = 시작y;
            }
            // Columns run right to left; once a column's left edge passes the box's left edge,
            // drawing stops for the remaining text.
            if (x < 문자.위치X - 0.001) break;    // 상자를 넘는 열은 그리지 않는다
            var 글그림 = new FormattedText(글.ToString(), System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, 서체, 글자크기mm, 브러시, 1.0);
            if (문자.밑줄) 글그림.SetTextDecorations(TextDecorations.Underline);
            // 글자를 칸 안에서 가로로 가운데 맞추고, 세로는 윗줄 기준.
            그리기.DrawText(글그림, new Point(x + (한칸 - 글그림.Width) / 2,
                y - 글머리보정(서체, 글자크기mm, 글그림.Baseline)));
            y += 글간격;
        }
    }

    // 세로쓰기의 열 수 — 그리기(세로쓰기그리기)와 판정(글넘치나)이 같은 계산을 쓴다.
    private static int 세로열수(string 글, int 한열에)
    {
        // Count example with 한열에 2 and the text "abc\nd": a and b fill column 1, c opens column 2,
        // the newline opens column 3, and d goes there, so the result is 3.
        int 열 = 1, 들이 = 0;
        foreach (var c in 글)
        {
            if (c == '\r') continue;
            if (c == '\n') { 열++; 들이 = 0; continue; }
            // A column opens only when another character arrives, so text that exactly fills
            // columns adds no empty trailing column.
            if (들이 >= 한열에) { 열++; 들이 = 0; }
            들이++;
        }
        return Math.Max(1, 열);
    }

    private static void 선그리기(DrawingContext 그리기, LineObject 선)
    {
        var 펜 = new Pen(색브러시(선.색, 선.투명도), Math.Max(0.01, 선.두께));
        // WPF scales dash lengths by pen thickness, so 3 on, 2 off stays proportional at any line
        // width.
        if (선.점선여부) 펜.DashStyle = new DashStyle([3, 2], 0);
        펜.Freeze();
        그리기.DrawLine(펜, new Point(선.위치X, 선.위치Y), new Point(선.위치X + 선.너비, 선.위치Y + 선.높이));
    }

    private static void 도형그리기(DrawingContext 그리기, ShapeObject 도형)
    {
        var 영역 = new Rect(도형.위치X, 도형.위치Y,
            Math.Max(0, 도형.너비), Math.Max(0, 도형.높이));

        Brush? 채움 = 도형.채움 switch
        {
            "단색" => 색브러시(도형.채움색, 도형.투명도),
            "그라데이션" => 그라데이션브러시(도형.채움색, 도형.채움색2, 도형.투명도),
            _ => null
        };
        var 펜 = 도형.테두리두께 > 0
            ? new Pen(색브러시(도형.테두리색, 도형.투명도), 도형.테두리두께)
            : null;
        펜?.Freeze();

        if (도형.도형종류 == "원타원")
            그리기.DrawEllipse(채움, 펜,
                new Point(영역.X + 영역.Width / 2, 영역.Y + 영역.Height / 2),
                영역.Width / 2, 영역.Height / 2);
        else
        {
            var 반지름 = 도형.도형종류 == "둥근사각형"
                ? Math.Min(도형.모서리반지름, Math.Min(영역.Width, 영역.Height) / 2) : 0;
            그리기.DrawRoundedRectangle(채움, 펜, 영역, 반지름, 반지름);
        }
    }

    private static void 이미지그리기(DrawingContext 그리기, ImageObject 이미지)
    {
        var 비트맵 = 이미지비트맵(이미지);
        if (비트맵 == null) return;

        var 영역 = new Rect(이미지.위치X, 이미지.위치Y,
            Math.Max(0, 이미지.너비), Math.Max(0, 이미지.높이));
        var 자리 = 이미지자리계산(이미지, 비트맵.PixelWidth, 비트맵.PixelHeight, 영역);

        // Opacity is pushed only below 100, and the Pop at the end mirrors this same condition.
        if (이미지.투명도 < 100) 그리기.PushOpacity(이미지.투명도 / 100.0);
        // '채우기'의 자리는 상자를 넘을 수 있다 — 넘는 부분은 잘라 상자 안만 그린다.
        var 넘침 = 자리.Width > 영역.Width + 0.001 || 자리.Height > 영역.Height + 0.001;
        if (넘침) 그리기.PushClip(new RectangleGeometry(영역));
        그리기.DrawImage(비트맵, 자리);
        if (넘침) 그리기.Pop();
        if (이미지.투명도 < 100) 그리기.Pop();
    }

    /// <summary>이미지 상자 안에서 사진이 놓일 실제 자리를 구한다 — 늘이기이거나 비율유지가 꺼져 있으면 상자 그대로, 나머지는 비율을 지킨다.</summary>
    private static Rect 이미지자리계산(ImageObject 이미지, int 원본가로px, int 원본세로px, Rect 상자)
    {
        // With a zero-sized box or image the ratio is undefined, so the box itself is returned.
        if (상자.Width <= 0 || 상자.Height <= 0 || 원본가로px <= 0 || 원본세로px <= 0) return 상자;
        if (이미지.맞춤 == "늘이기" || !이미지.비율유지) return 상자;
        // 비율 is the image's width-to-height ratio and 상자비율 is the box's.
        double 비율 = (double)원본가로px / 원본세로px, 상자비율 = 상자.Width / 상자.Height;
        // Fit (the default) matches the dominant side; 채우기 matches the other side so the image
        // covers the box. Example: image ratio 2 in a square box. Fit uses the width, giving a
        // height of half the box. 채우기 uses the height, giving a width of twice the box, and the
        // excess is clipped by the caller.
        bool 가로기준 = 이미지.맞춤 switch
        {
            "가로맞춤" => true,
            "세로맞춤" => false,
            "채우기" => 비율 < 상자비율,
            _ => 비율 > 상자비율
        };
        var 폭 = 가로기준 ? 상자.Width : 상자.Height * 비율;
        var 높이 = 가로기준 ? 상자.Width / 비율 : 상자.Height;
        // Either way the result is centred in the box.
        return new Rect(상자.X + (상자.Width - 폭) / 2, 상자.Y + (상자.Height - 높이) / 2, 폭, 높이);
    }

    /// <summary>개체가 바뀌거나 없어지면 부를 것 — 비트맵 캐시를 비운다(개체ID를 주면 그 개체의 것만).</summary>
    public static void 이미지캐시비우기(string? 개체ID = null)
    {
        if (개체ID == null) { _비트맵캐시.Clear(); return; }
        // The keys are copied with ToList before removal, because a Dictionary cannot be changed
        // while it is being enumerated.
        foreach (var 키 in _비트맵캐시.Keys.Where(키 => 키.StartsWith(개체ID + "|")).ToList())
            _비트맵캐시.Remove(키);
    }

    private static BitmapSource? 이미지비트맵(ImageObject 이미지)
    {
        if (이미지.이미지데이터.Length == 0) return null;
        // The key combines the object ID and the effect, so each effect is cached separately.
        // 이미지캐시비우기 relies on the "ID|" prefix to drop all of an object's entries.
        var 캐시키 = $"{이미지.개체ID}|{이미지.효과}";
        if (_비트맵캐시.TryGetValue(캐시키, out var 캐싱)) return 캐싱;
        try
        {
            var 바이트 = Convert.FromBase64String(이미지.이미지데이터);
            var 비트맵 = new BitmapImage();
            비트맵.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the bitmap no longer needs the
            // MemoryStream afterwards.
            비트맵.CacheOption = BitmapCacheOption.OnLoad;
            비트맵.StreamSource = new MemoryStream(바이트);
            비트맵.EndInit();
            // Freezing makes the cached bitmap usable from any thread and from every later draw.
            비트맵.Freeze();
            BitmapSource 결과 = 이미지.효과 switch
            {
                "흑백" => 흑백변환(비트맵),
                "세피아" => 세피아변환(비트맵),
                _ => 비트맵
            };
            _비트맵캐시[캐시키] = 결과;
            return 결과;
        }
        catch { return null; }   // 깨진 이미지는 빈 칸으로 둔다
    }

    /// <summary>Gray8 형식으로 바꾼 회색 이미지.</summary>
    private static BitmapSource 흑백변환(BitmapSource 원본)
    {
        var 흑백 = new FormatConvertedBitmap(원본, PixelFormats.Gray8, null, 0);
        흑백.Freeze();
        return 흑백;
    }

    private static BitmapSource 세피아변환(BitmapSource 원본)
    {
        var 꼴 = new FormatConvertedBitmap(원본, PixelFormats.Bgra32, null, 0);
        int 가로 = 꼴.PixelWidth, 세로 = 꼴.PixelHeight, 줄 = 가로 * 4;
        var 픽셀 = new byte[세로 * 줄];
        꼴.CopyPixels(픽셀, 줄, 0);
        // Bgra32 stores each pixel as B, G, R, A, so i is blue, i+1 green and i+2 red. Alpha at
        // i+3 is left as it was.
        for (int i = 0; i < 픽셀.Length; i += 4)
        {
            // The originals are read into locals first, because the three channels are overwritten
            // in place and each formula needs the unchanged values.
            double b = 픽셀[i], g = 픽셀[i + 1], r = 픽셀[i + 2];
            // The sums can exceed 255 (white gives about 345 for red), so Math.Min clamps before
            // the byte cast, which would otherwise wrap.
            픽셀[i + 2] = (byte)Math.Min(255, r * 0.393 + g * 0.769 + b * 0.189);
            픽셀[i + 1] = (byte)Math.Min(255, r * 0.349 + g * 0.686 + b * 0.168);
            픽셀[i] = (byte)Math.Min(255, r * 0.272 + g * 0.534 + b * 0.131);
        }
        var 결과 = BitmapSource.Create(가로, 세로, 꼴.DpiX, 꼴.DpiY,
            PixelFormats.Bgra32, null, 픽셀, 줄);
        결과.Freeze();
        return 결과;
    }

    private static Brush 색브러시(string 색코드, int 투명도 = 100)
    {
        Color 색;
        try { 색 = (Color)ColorConverter.ConvertFromString(색코드); }
        catch { 색 = Colors.Black; }
        // 투명도 is a percent, clamped to 0..100; for example 40 gives a brush opacity of 0.4.
        var 브러시 = new SolidColorBrush(색) { Opacity = Math.Clamp(투명도, 0, 100) / 100.0 };
        브러시.Freeze();
        return 브러시;
    }

    private static Brush 그라데이션브러시(string 시작색, string 끝색, int 투명도)
    {
        Color 시작, 끝;
        // An unparseable colour string falls back to white-to-gray rather than failing the draw.
        try { 시작 = (Color)ColorConverter.ConvertFromString(시작색); } catch { 시작 = Colors.White; }
        try { 끝 = (Color)ColorConverter.ConvertFromString(끝색); } catch { 끝 = Colors.Gray; }
        // The gradient runs top to bottom in relative brush coordinates.
        var 브러시 = new LinearGradientBrush(시작, 끝, new Point(0, 0), new Point(0, 1))
        { Opacity = Math.Clamp(투명도, 0, 100) / 100.0 };
        브러시.Freeze();
        return 브러시;
    }

    /// <summary>
    /// 모듈 격자를 가로로 이어진 칠한 칸 단위로 합쳐 그린다 — 모듈 하나씩 그리는 것보다
    /// 사각형 수가 훨씬 적다.
    /// </summary>
    private static void 모듈격자그리기(DrawingContext 그리기, bool[,] 모듈, int 가로모듈, int 세로모듈, Rect 영역, Brush 브러시)
    {
        if (가로모듈 <= 0 || 세로모듈 <= 0) return;
        double 셀가로 = 영역.Width / 가로모듈;
        double 셀세로 = 영역.Height / 세로모듈;
        for (int y = 0; y < 세로모듈; y++)
        {
            int x = 0;
            while (x < 가로모듈)
            {
                // Runs of set modules in a row become one rectangle. For example, the row 0111010
                // draws two rectangles, widths 3 and 1 modules, instead of four.
                if (!모듈[x, y]) { x++; continue; }
                int 시작 = x;
                while (x < 가로모듈 && 모듈[x, y]) x++;
                // The module size is the area divided by the module count, so the code stretches
                // to fill the rectangle whatever its aspect.
                그리기.DrawRectangle(브러시, null, new Rect(영역.X + 시작 * 셀가로, 영역.Y + y * 셀세로, (x - 시작) * 셀가로, 셀세로));
            }
        }
    }

    // ── 개체별 그리기 ────────────────────────────────────
    private static Rect 개체영역(LabelObject 개체) =>
        new(개체.위치X, 개체.위치Y, Math.Max(0.1, 개체.너비), Math.Max(0.1, 개체.높이));

    /// <summary>자리는 있지만 내용을 그리지 못한 개체를 빨간 점선 상자와 사유 글로 표시한다.</summary>
    private static void 오류표시(DrawingContext 그리기, LabelObject 개체, string 사유)
    {
        var 영역 = 개체영역(개체);
        var 펜 = new Pen(new SolidColorBrush(Color.FromRgb(0xC8, 0x20, 0x26)), 0.2)
        {
            DashStyle = new DashStyle([2, 1.5], 0)
        };
        펜.Freeze();
        그리기.DrawRectangle(new SolidColorBrush(Color.FromArgb(20, 0xC8, 0x20, 0x26)), 펜, 영역);
        var 글 = new FormattedText(사유, System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, new Typeface("Malgun Gothic"), 2.2,
            new SolidColorBrush(Color.FromRgb(0xC8, 0x20, 0x26)), 1.0)
        {
            MaxTextWidth = Math.Max(0.1, 개체.너비 - 1),
            MaxTextHeight = Math.Max(0.1, 개체.높이 - 1),
            Trimming = TextTrimming.CharacterEllipsis
        };
        그리기.DrawText(글, new Point(영역.X + 0.5, 영역.Y + 0.5));
    }

    private static string? 연결값(string? 연결필드, 출력문맥? 문맥)
        => string.IsNullOrEmpty(연결필드) ? null : DataService.값(연결필드, null, "", 문맥);

    private static void 바코드그리기(DrawingContext 그리기, BarcodeObject 개체, 출력문맥? 출력문맥)
    {
        var 결과 = BarcodeService.인코딩(개체, 연결값(개체.연결필드, 출력문맥));
        if (!결과.성공) { 오류표시(그리기, 개체, 결과.오류); return; }
        var 가로 = Math.Max(0.1, 개체.너비);
        var 높이전체 = Math.Max(0.1, 개체.높이);
        // The label line under the bars takes 1.35 times the text size. The bars get whatever is
        // left, never less than 0.1mm.
        var 글높이 = 개체.문자표시 ? 개체.문자크기 * PT_TO_MM * 1.35 : 0;   // 아래 글줄이 차지하는 높이
        var 막대높이 = Math.Max(0.1, 높이전체 - 글높이);
        var 색 = 색브러시(개체.바코드색, 100);
        모듈격자그리기(그리기, 결과.모듈, 결과.가로모듈, 결과.세로모듈,
            new Rect(개체.위치X, 개체.위치Y, 가로, 막대높이), 색);
        if (!개체.문자표시 || 글높이 <= 0) return;
        var 글 = new FormattedText(결과.표시값, System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, new Typeface(개체.문자글꼴),
            개체.문자크기 * PT_TO_MM, 색, 1.0)
        { MaxTextWidth = 가로, TextAlignment = TextAlignment.Center };
        그리기.DrawText(글, new Point(개체.위치X, 개체.위치Y + 막대높이));
    }

    private static void 큐알그리기(DrawingContext 그리기, QrObject 개체, 출력문맥? 출력문맥)
    {
        var 결과 = BarcodeService.인코딩(개체, 연결값(개체.연결필드, 출력문맥));
        if (!결과.성공) { 오류표시(그리기, 개체, 결과.오류); return; }
        // A QR code is drawn square on the shorter side and centred on the longer one.
        var 변 = Math.Max(0.1, Math.Min(개체.너비, 개체.높이));
        var x = 개체.위치X + (개체.너비 - 변) / 2;
        var y = 개체.위치Y + (개체.높이 - 변) / 2;
        모듈격자그리기(그리기, 결과.모듈, 결과.가로모듈, 결과.세로모듈,
            new Rect(x, y, 변, 변), 색브러시(개체.색, 100));
    }

    private static void 일련번호그리기(DrawingContext 그리기, SerialObject 개체, 출력문맥? 문맥)
    {
        // Without a context the first number is drawn, so an editor preview always shows a sample.
        int 순번 = 0;    // 문맥이 없으면 첫 번호로 그린다(미리보기 용도)
        if (문맥 != null)
        {
            순번 = SerialService.순번계산(개체.적용범위, 문맥);
            if (순번 < 0) return;   // 적용 범위 밖의 칸은 비워 둔다
        }
        var 번호글 = SerialService.번호만들기(개체, 순번);
        var 서체 = new Typeface(new FontFamily(개체.글꼴),
            FontStyles.Normal, 개체.굵게 ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
        var 그림글 = new FormattedText(번호글, System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, 서체,
            개체.글자크기 * PT_TO_MM, 색브러시(개체.색, 100), 1.0)
        {
            MaxTextWidth = Math.Max(0.1, 개체.너비),
            MaxTextHeight = Math.Max(0.1, 개체.높이),
            TextAlignment = 개체.정렬 switch
            {
                "가운데" => TextAlignment.Center,
                "오른쪽" => TextAlignment.Right,
                _ => TextAlignment.Left
            }
        };
        그리기.DrawText(그림글, new Point(개체.위치X, 개체.위치Y - 글머리보정(서체, 개체.글자크기 * PT_TO_MM, 그림글.Baseline)));
    }

    private static void 우편번호그리기(DrawingContext 그리기, PostalObject 개체)
    {
        var 영역 = 개체영역(개체);
        if (!개체.배경투명)
            그리기.DrawRectangle(색브러시(개체.배경색, 100), null, 영역);

        var 숫자 = PostalService.숫자만(개체.우편번호);
        // Any 형식 other than "6자리" expects 5 digits.
        var 자리수 = 개체.형식 == "6자리" ? 6 : 5;
        if (숫자.Length != 자리수)
        {
            오류표시(그리기, 개체, $"우편번호는 숫자 {자리수}자리여야 합니다.");
            return;
        }

        if (개체.자리칸)
        {
            자리칸그리기(그리기, 개체, 숫자, 영역);
            return;
        }

        // 숫자와 막대를 함께 그릴 때는 숫자가 높이의 일정 몫, 막대가 나머지를 쓴다.
        var 숫자높이 = !개체.숫자표시 ? 0 : !개체.바코드표시 ? 개체.높이 : 개체.높이 * 숫자몫;
        if (개체.숫자표시) 숫자한줄그리기(그리기, 개체, 숫자, new Rect(개체.위치X, 개체.위치Y, 개체.너비, 숫자높이));

        if (!개체.바코드표시) return;
        var 막대 = PostalService.막대만들기(숫자);
        if (!막대.성공) return;
        PostalService.막대그리기(그리기, 막대,
            new Rect(개체.위치X, 개체.위치Y + 숫자높이, 개체.너비, Math.Max(0.1, 개체.높이 - 숫자높이)),
            색브러시(개체.바코드색, 100));
    }

    /// <summary>숫자를 한 줄로 영역 가운데에 그린다(테두리 선택).</summary>
    private static void 숫자한줄그리기(DrawingContext 그리기, PostalObject 개체, string 숫자, Rect 영역)
    {
        if (개체.테두리표시)
        {
            var 펜 = new Pen(색브러시(개체.테두리색, 100), 0.2);
            펜.Freeze();
            그리기.DrawRectangle(null, 펜, 영역);
        }
        // 숫자 사이에 빈칸을 넣어 붙어 보이지 않게 한다
        var 글 = new FormattedText(string.Join(" ", 숫자.ToCharArray()),
            System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, new Typeface(개체.글꼴),
            개체.글자크기 * PT_TO_MM, 색브러시(개체.바코드색, 100), 1.0)
        { MaxTextWidth = Math.Max(0.1, 영역.Width), TextAlignment = TextAlignment.Center };
        그리기.DrawText(글, new Point(영역.X, 영역.Y + Math.Max(0, (영역.Height - 글.Height) / 2)));
    }

    private static void 자리칸그리기(DrawingContext 그리기, PostalObject 개체, string 숫자, Rect 영역)
    {
        var 자리 = 숫자.Length;
        // Each gap is 자리칸간격비 of an even share. For example, a 50mm width with 5 digits gives a gap
        // of 2.2mm and a cell of (50 − 8.8) / 5 = 8.24mm.
        var 틈 = 영역.Width / 자리 * 자리칸간격비;          // 두 자리 사이 빈 공간
        var 칸너비 = (영역.Width - 틈 * (자리 - 1)) / 자리;
        var 펜 = 개체.테두리표시 ? new Pen(색브러시(개체.테두리색, 100), 0.25) : null;
        펜?.Freeze();
        var 글색 = 색브러시(개체.바코드색, 100);
        // In boxed mode the digit size follows the box height (62%), not 글자크기.
        var 글크기 = 영역.Height * 0.62;
        var 서체 = new Typeface(개체.글꼴);
        for (int i = 0; i < 자리; i++)
        {
            var x = 영역.X + i * (칸너비 + 틈);
            var 칸 = new Rect(x, 영역.Y, 칸너비, 영역.Height);
            if (펜 != null) 그리기.DrawRectangle(null, 펜, 칸);
            if (개체.숫자표시)
            {
                var 낱글 = new FormattedText(숫자[i].ToString(),
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight, 서체, 글크기, 글색, 1.0)
                { MaxTextWidth = Math.Max(0.1, 칸너비), TextAlignment = TextAlignment.Center };
                그리기.DrawText(낱글, new Point(x, 영역.Y + (영역.Height - 낱글.Height) / 2));
            }
        }
    }

    private static void 원형글자그리기(DrawingContext 그리기, CircleTextObject 개체)
    {
        if (개체.내용.Length == 0) return;
        var 서체 = new Typeface(new FontFamily(개체.글꼴),
            개체.기울임 ? FontStyles.Italic : FontStyles.Normal,
            개체.굵게 ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
        var 브러시 = 색브러시(개체.색, 100);
        var 반지름 = Math.Max(0.1, 개체.반지름);
        var 글자크기mm = 개체.글자크기 * PT_TO_MM;
        var 중심 = new Point(개체.위치X + 개체.너비 / 2, 개체.위치Y + 개체.높이 / 2);
        // Any direction value other than "반시계방향" is treated as clockwise.
        var 시계 = 개체.진행방향 != "반시계방향";

        var 글들 = 개체.내용.Select(글자 => new FormattedText(글자.ToString(),
            System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
            서체, 글자크기mm, 브러시, 1.0)).ToList();
        // Arc angle in degrees is width over radius in radians. For example, a 3mm glyph on a 24mm
        // radius spans about 7.16°.
        var 폭각들 = 글들.Select(글 => 글.Width / 반지름 * (180 / Math.PI)).ToList();
        // 자간에 따른 글자 사이 각(도) — 반지름 24를 기준으로 반지름에 반비례한다
        var 벌림 = 개체.자간 * 0.3 * (24 / 반지름);
        var 총각 = 폭각들.Sum() + 벌림 * Math.Max(0, 글들.Count - 1);

        // '원'은 글자들의 한가운데가 시작각에 오도록 총각의 절반만큼 미리 돌아간다.
        var 각 = 개체.경로 == "원"
            ? 개체.시작각 - (시계 ? 총각 / 2 : -총각 / 2)
            : 개체.시작각;
        for (int i = 0; i < 글들.Count; i++)
        {
            var 글 = 글들[i];
            var 퍼짐 = 폭각들[i];
            var 글각 = 각 + (시계 ? 퍼짐 / 2 : -퍼짐 / 2);       // 글자 가운데의 각
            var 라디안 = 글각 * Math.PI / 180;
            // 글자의 바닥이 원 위에 놓인다.
            var 위치 = new Point(중심.X + 반지름 * Math.Cos(라디안), 중심.Y + 반지름 * Math.Sin(라디안));
            // Turning by ±90° from the radial angle stands each glyph on the tangent, upright
            // toward the centre's outside.
            var 자세 = 글각 + (시계 ? 90 : -90);
            그리기.PushTransform(new RotateTransform(자세, 위치.X, 위치.Y));
            // Shifting by the full height puts the glyph's box bottom on the circle, and half the
            // width centres it on the point.
            그리기.DrawText(글, new Point(위치.X - 글.Width / 2, 위치.Y - 글.Height));
            그리기.Pop();
            // The spacing is added only between glyphs, matching the count used in 총각.
            var 다음간격 = 퍼짐 + (i < 글들.Count - 1 ? 벌림 : 0);
            각 += 시계 ? 다음간격 : -다음간격;
        }
    }

    // ── 표 그리기 ─────────────────────────────────────────
    // 배경 + 칸마다 글자와 테두리. 합친 칸은 대표칸 하나로 전체 크기를 그린다.
    // 글자는 칸 안쪽을 셀여백만큼 줄인 자리에 클립해 그린다.
    private static void 표그리기(DrawingContext 그리기, TableObject 개체, 출력문맥? 출력문맥)
    {
        var 행수 = Math.Max(1, 개체.행);
        var 열수 = Math.Max(1, 개체.열);
        var 너비 = Math.Max(0.1, 개체.너비);
        var 높이 = Math.Max(0.1, 개체.높이);
        var 영역 = new Rect(개체.위치X, 개체.위치Y, 너비, 높이);

        if (!개체.배경투명)
            그리기.DrawRectangle(색브러시(개체.배경색, 100), null, 영역);

        var 칸폭 = 너비 / 열수;
        var 칸높이 = 높이 / 행수;
        var 펜 = new Pen(색브러시(개체.선색, 100), Math.Max(0.01, 개체.선두께));
        펜.Freeze();

        var 서체 = new Typeface(개체.글꼴);
        var 글크기 = 개체.글자크기 * PT_TO_MM;
        var 글색 = 색브러시(개체.글자색, 100);
        var 여백 = Math.Max(0, 개체.셀여백);

        for (int 행 = 0; 행 < 행수; 행++)
        for (int 열 = 0; 열 < 열수; 열++)
        {
            // 합쳐진 칸은 대표칸만 그린다 — 글자·칸 테두리도 합쳐진 칸 전체 크기다
            if (!개체.대표칸인가(행, 열)) continue;
            var (차지행, 차지열) = 개체.칸차지(행, 열);
            // A merged cell spans 차지열 columns and 차지행 rows from its lead cell.
            var 칸 = new Rect(영역.X + 열 * 칸폭, 영역.Y + 행 * 칸높이,
                칸폭 * 차지열, 칸높이 * 차지행);

            칸글자그리기(그리기, DataService.값(개체.셀필드읽기(행, 열), null, 개체.셀글자(행, 열), 출력문맥), 칸, 여백, 서체, 글크기, 글색);
            // The outline is drawn after the text, so the border stays on top of any glyph that
            // reaches the edge.
            그리기.DrawRectangle(null, 펜, 칸);
        }
    }

    /// <summary>칸 글자 하나를 칸 너비에 맞춰 자동줄바꿈으로 그린다.</summary>
    private static void 칸글자그리기(DrawingContext 그리기, string 글자,
        Rect 칸, double 여백, Typeface 서체, double 글자크기mm, Brush 브러시)
    {
        if (글자.Length == 0 || 글자크기mm <= 0) return;
        // Padding is taken from both sides, so a padding of half the cell or more leaves no room
        // and nothing is drawn.
        var 폭 = 칸.Width - 여백 * 2;
        var 높이 = 칸.Height - 여백 * 2;
        if (폭 <= 0 || 높이 <= 0) return;

        // 칸 너비에 자동줄바꿈. 높이가 넘치면 넘친 줄은 잘린다.
        var 그림글 = new FormattedText(글자,
            System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, 서체, 글자크기mm, 브러시, 1.0)
        {
            MaxTextWidth = 폭,
            Trimming = TextTrimming.CharacterEllipsis
        };
        var 자리 = new Rect(칸.X + 여백, 칸.Y + 여백, 폭, 높이);
        그리기.PushClip(new RectangleGeometry(자리));   // 칸 밖으로 넘친 줄을 자른다
        그리기.DrawText(그림글, 자리.TopLeft);
        그리기.Pop();
    }

    /// <summary>
    /// These caches are static and shared by every sheet and preview; entries stay until removed.
    /// </summary>
    private static readonly Dictionary<(string, int, string, double), double> _머리보정캐시 = new();
    private static readonly Dictionary<string, BitmapSource> _비트맵캐시 = new();
}
