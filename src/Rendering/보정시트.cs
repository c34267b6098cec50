/*
 * Draws a printable calibration page for one paper spec. It paints a white page, outlines every
 * laid-out cell with its number, adds a 1 mm ruler centred on the first cell's top-left corner,
 * and writes a header line with spec code, printer, current offsets, page count and time. All
 * coordinates are in mm. The pens and brushes are frozen once and shared by every call. 그리기 runs
 * the cell, ruler and header steps in that order into one DrawingVisual and returns it.
 */
using System.Windows;
using System.Windows.Media;
using DorvoVex.Models;
using DorvoVex.Services;

#pragma warning disable CA1416

namespace DorvoVex.Rendering;

/// <summary>
/// 인쇄 위치 보정용 시트 — 칸 윤곽과 첫 칸을 원점으로 한 1mm 눈금 자를 용지에 그린다.
/// 출력물을 자로 재어 인쇄 위치 보정값을 찾는다.
/// </summary>
public static class 보정시트
{
    /// <summary>
    /// Text sizes passed with this typeface are used directly as mm, because the whole drawing uses
    /// mm coordinates.
    /// </summary>
    private static readonly Typeface _서체 = new(new FontFamily("맑은 고딕"), FontStyles.Normal, FontWeights.Normal,
        FontStretches.Normal);
    private static readonly Pen _칸선 = 굳힘(new Pen(new SolidColorBrush(Color.FromRgb(136, 146, 153)), 0.25));
    private static readonly Pen _자선 = 굳힘(new Pen(Brushes.Black, 0.25));
    private static readonly Pen _굵은눈금 = 굳힘(new Pen(Brushes.Black, 0.35));
    private static readonly Brush _번호색 = 굳힘(new SolidColorBrush(Color.FromRgb(176, 184, 190)));

    /// <summary>자의 반쪽 길이(mm) — 용지 밖으로 넘지 않게 잘린다.</summary>
    private const double 자길이 = 15;

    /// <summary>
    /// Freezing makes the shared static pens and brushes read-only, which lets WPF use them from
    /// any thread.
    /// </summary>
    private static T 굳힘<T>(T 것) where T : Freezable
    {
        것.Freeze();
        return 것;
    }

    /// <summary>용지를 mm 눈금 한 장으로 그린다. 칸 번호·자·보정값·장번호가 적힌다.</summary>
    public static Visual 그리기(PaperSpec 규격, 배치결과 배치, string 프린터이름, double 보정X, double 보정Y,
        int 장번호, int 총장수)
    {
        DrawingVisual 시각요소 = new();
        using DrawingContext 그리개 = 시각요소.RenderOpen();
        // The page background is drawn first so the outlines and text that follow land on top of
        // it.
        그리개.DrawRectangle(Brushes.White, null, new Rect(0, 0, 규격.용지.너비, 규격.용지.높이));
        칸들그리기(그리개, 규격, 배치);
        // With no cells there is no origin, so the ruler is skipped, but the header is still
        // written.
        if (배치.셀목록.Count > 0)
        {
            자그리기(그리개, 규격, 배치.셀목록[0]);
        }

        머리글그리기(그리개, 규격, 배치, 프린터이름, 보정X, 보정Y, 장번호, 총장수);
        return 시각요소;
    }

    // 칸: 번호를 중앙에 — 보정값을 읽을 때 헷갈리지 않게
    private static void 칸들그리기(DrawingContext 그리개, PaperSpec 규격, 배치결과 배치)
    {
        foreach (셀좌표 칸 in 배치.셀목록)
        {
            // A round spec gets an ellipse inscribed in the cell box; every other shape gets a
            // plain rectangle.
            if (규격.둥근형태)
            {
                그리개.DrawEllipse(null, _칸선, new Point(칸.X + 칸.너비 / 2, 칸.Y + 칸.높이 / 2), 칸.너비 / 2, 칸.높이 / 2);
            }
            else
            {
                그리개.DrawRectangle(null, _칸선, new Rect(칸.X, 칸.Y, 칸.너비, 칸.높이));
            }

            // A number goes only in cells at least 6 mm wide and 4 mm high. Its size is 40% of the
            // cell height, clamped to 2–5 mm: a 38.1 mm cell gets 5 mm and an 8 mm cell gets 3.2
            // mm.
            if (칸.높이 >= 4 && 칸.너비 >= 6)
            {
                FormattedText 번호글 = 글만들기(칸.셀번호.ToString(), Math.Clamp(칸.높이 * 0.4, 2, 5), _번호색);
                그리개.DrawText(번호글, new Point(칸.X + (칸.너비 - 번호글.Width) / 2, 칸.Y + (칸.높이 - 번호글.Height) / 2));
            }
        }
    }

    // 첫 칸의 좌상단을 원점으로 — 가로 자의 눈금은 아래로, 세로 자의 눈금은 오른쪽으로 긋는다
    private static void 자그리기(DrawingContext 그리개, PaperSpec 규격, 셀좌표 첫칸)
    {
        double 원점X = 첫칸.X;
        double 원점Y = 첫칸.Y;
        // Each half-length is capped at 15 mm, keeps 2 mm from the page edge and never goes
        // negative. An origin X of 7 gives a 5 mm left half; an origin X of 1 gives 0.
        double 좌반 = Math.Min(자길이, Math.Max(0, 원점X - 2));
        double 우반 = Math.Min(자길이, Math.Max(0, 규격.용지.너비 - 원점X - 2));
        double 상반 = Math.Min(자길이, Math.Max(0, 원점Y - 2));
        double 하반 = Math.Min(자길이, Math.Max(0, 규격.용지.높이 - 원점Y - 2));
        그리개.DrawLine(_자선, new Point(원점X - 좌반, 원점Y), new Point(원점X + 우반, 원점Y));
        그리개.DrawLine(_자선, new Point(원점X, 원점Y - 상반), new Point(원점X, 원점Y + 하반));
        // Ticks run from −15 to 15 mm, and each is drawn only on the arms long enough to hold it,
        // so a short arm simply loses ticks.
        for (int 눈금 = -(int)자길이; 눈금 <= 자길이; 눈금++)
        {
            if (눈금 == 0)
            {
                continue;
            }

            // Every fifth millimetre gets a longer, thicker tick with a signed label.
            bool 굵은 = 눈금 % 5 == 0;
            double 길이 = 굵은 ? 2.6 : 1.2;
            Pen 선 = 굵은 ? _굵은눈금 : _자선;
            if (눈금 >= -좌반 && 눈금 <= 우반)
            {
                그리개.DrawLine(선, new Point(원점X + 눈금, 원점Y), new Point(원점X + 눈금, 원점Y + 길이));
                if (굵은)
                {
                    FormattedText 숫자글 = 글만들기(눈금.ToString(), 2.6, Brushes.Black);
                    그리개.DrawText(숫자글, new Point(원점X + 눈금 - 숫자글.Width / 2, 원점Y + 길이 + 0.3));
                }
            }

            if (눈금 >= -상반 && 눈금 <= 하반)
            {
                그리개.DrawLine(선, new Point(원점X, 원점Y + 눈금), new Point(원점X + 길이, 원점Y + 눈금));
                // On the vertical arm the ±5 labels appear only when both vertical halves are
                // under 10 mm; ±10 and ±15 are labelled whenever they fit.
                if (굵은 && (Math.Abs(눈금) >= 10 || Math.Max(상반, 하반) < 10))
                {
                    FormattedText 숫자글 = 글만들기(눈금.ToString(), 2.6, Brushes.Black);
                    그리개.DrawText(숫자글, new Point(원점X + 길이 + 0.4, 원점Y + 눈금 - 숫자글.Height / 2));
                }
            }
        }
    }

    // 규격·프린터·보정값·장번호·시각을 여백에 적는다
    private static void 머리글그리기(DrawingContext 그리개, PaperSpec 규격, 배치결과 배치, string 프린터이름,
        double 보정X, double 보정Y, int 장번호, int 총장수)
    {
        // Offsets always carry a sign unless zero: 1.2 prints as "+1.2", −0.5 as "-0.5" and 0 as
        // "0.0".
        FormattedText 머리말 = 글만들기(
            $"세모네모 보정 시트 · {규격.규격코드} · {프린터이름} · 보정 X{보정X:+0.0;-0.0;0.0} Y{보정Y:+0.0;-0.0;0.0} mm" +
            $" · {장번호}/{총장수}장 · {DateTime.Now:yyyy-MM-dd HH:mm}", 3, Brushes.Black);
        // 위 여백이 8mm 이상이면 위 여백에 자 옆으로, 아니면 아래 여백에 적는다
        bool 위쪽여백 = 규격.여백값.상 >= 8;
        // In the top margin the text is centred vertically, so a 16 mm margin gives y = 8 − h/2
        // for text height h. At the bottom it sits half the bottom margin (at least 1 mm) above
        // the page edge.
        double y = 위쪽여백
            ? Math.Max(1, 규격.여백값.상 / 2 - 머리말.Height / 2)
            : 규격.용지.높이 - 머리말.Height - Math.Max(1, 규격.여백값.하 / 2);
        // This keeps the text at least 1 mm inside both the page top and the page bottom.
        y = Math.Clamp(y, 1, Math.Max(1, 규격.용지.높이 - 머리말.Height - 1));
        // In the top margin the text starts 18 mm right of the first cell's left edge, past the 15
        // mm ruler arm. Otherwise it starts at the left margin, at least 3 mm in. It is then
        // pulled left to end 2 mm before the page edge, but never to less than 3 mm.
        double x = 위쪽여백 && 배치.셀목록.Count > 0 ? 배치.셀목록[0].X + 자길이 + 3 : Math.Max(3, 규격.여백값.좌);
        그리개.DrawText(머리말, new Point(Math.Min(x, Math.Max(3, 규격.용지.너비 - 머리말.Width - 2)), y));
    }

    /// <summary>
    /// Uses the current UI culture and a pixels-per-dip of 1, so the text is not scaled for monitor
    /// DPI.
    /// </summary>
    private static FormattedText 글만들기(string 글, double 크기mm, Brush 색) =>
        new(
            글,
            System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            _서체,
            크기mm,
            색,
            null,
            TextFormattingMode.Ideal,
            1);
}
