/*
 * Print, preview, PDF export and image export all build pages the same way: LayoutEngine computes
 * the cell layout from the paper spec, 출력페이지 picks the pages, SheetRenderer draws each page in mm,
 * and 용지장면 wraps that drawing in a paper-sized DIP visual with a white background, offsets and a
 * clip. Print and preview put those visuals on a FixedDocument. PDF and image export rasterize
 * them to 300 dpi PNGs. Failures while writing a file are logged and shown in a message box, not
 * thrown to the caller.
 */
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Logging;
using DorvoVex.Models;
using DorvoVex.Services;
using DorvoVex.Views.Dialogs;
using Microsoft.Win32;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DorvoVex.Rendering;

/// <summary>
/// 인쇄·미리보기·PDF·이미지 내보내기 — 모두 같은 장 그림(<see cref="용지장면"/>)을 쓴다.
/// </summary>
public static class 출력
{
    /// <summary>PDF·이미지로 구울 해상도(dpi).</summary>
    private const double 내보내기DPI = 300;

    public static void 인쇄(LabelProject 프로젝트, Window 주인)
    {
        // The page list is built before the printer dialog, so an empty print range shows its
        // message and the dialog never opens.
        if (장면목록(프로젝트, 주인) is not { } 장면들) return;
        if (프린터고르기(프로젝트.용지규격, 프로젝트.인쇄.매수) is not { } 대화) return;
        대화.PrintDocument(문서(프로젝트.용지규격, 장면들).DocumentPaginator, 프로젝트.프로젝트명);
    }

    public static void 미리보기(LabelProject 프로젝트, Window 주인)
    {
        if (장면목록(프로젝트, 주인) is not { } 장면들) return;
        new Window
        {
            Title = "인쇄 미리보기", Owner = 주인, Width = 900, Height = 1000,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new DocumentViewer { Document = 문서(프로젝트.용지규격, 장면들) },
        }.ShowDialog();
    }

    public static void PDF내보내기(LabelProject 프로젝트, Window 주인)
    {
        if (장면목록(프로젝트, 주인) is not { } 장면들) return;
        var 대화 = new SaveFileDialog { Title = "PDF로 내보내기", Filter = "PDF 파일|*.pdf", FileName = 프로젝트.프로젝트명 + ".pdf" };
        if (대화.ShowDialog(주인) != true) return;
        저장하기(주인, () =>
        {
            var 용지 = 프로젝트.용지규격.용지;
            using var 문서 = new PdfDocument();
            foreach (var 장면 in 장면들)
            {
                var 쪽 = 문서.AddPage();
                쪽.Width = XUnit.FromMillimeter(용지.너비);
                쪽.Height = XUnit.FromMillimeter(용지.높이);
                using var 그래픽 = XGraphics.FromPdfPage(쪽);
                // Each page goes into the PDF as a full-page raster image, not as vector drawing,
                // so the PDF looks the same as the PNG export at 300 dpi.
                그래픽.DrawImage(XImage.FromStream(new MemoryStream(PNG(프로젝트.용지규격, 장면))),
                    0, 0, 쪽.Width.Point, 쪽.Height.Point);
            }
            문서.Save(대화.FileName);
        });
    }

    public static void 이미지내보내기(LabelProject 프로젝트, int 시트인덱스, Window 주인)
    {
        var 배치 = LayoutEngine.계산(프로젝트.용지규격);
        // Only the page that 시트의장 gives for this one sheet is exported; the print range's page
        // list is not consulted here.
        var 장 = 출력페이지.시트의장(프로젝트, 배치.총칸수, 시트인덱스);
        var 대화 = new SaveFileDialog
        {
            Title = "이미지로 내보내기", Filter = "PNG 그림|*.png",
            FileName = $"{프로젝트.프로젝트명}_{시트인덱스 + 1}.png",
        };
        if (대화.ShowDialog(주인) != true) return;
        저장하기(주인, () => File.WriteAllBytes(대화.FileName, PNG(프로젝트.용지규격, 장면(프로젝트, 배치, 장))));
    }

    /// <summary>
    /// 용지 크기와 매수를 넣은 인쇄 대화 상자를 띄운다. 취소하면 null.
    /// </summary>
    public static PrintDialog? 프린터고르기(PaperSpec 규격, int 매수)
    {
        var 대화 = new PrintDialog();
        // A 매수 of zero or less still asks the printer for one copy.
        대화.PrintTicket.CopyCount = Math.Max(1, 매수);
        대화.PrintTicket.PageMediaSize = new PageMediaSize(
            규격.용지.너비 * SheetRenderer.MM_TO_DIP, 규격.용지.높이 * SheetRenderer.MM_TO_DIP);
        return 대화.ShowDialog() == true ? 대화 : null;
    }

    /// <summary>
    /// mm로 그린 한 장을 용지 크기의 DIP 장면으로 — 흰 바탕에 보정값(mm)과 규격 자체의 보정값을 더한 만큼
    /// 옮겨 그리고 용지 밖은 자른다.
    /// </summary>
    public static DrawingVisual 용지장면(PaperSpec 규격, Visual mm그림, double 보정X, double 보정Y)
    {
        const double 배율 = SheetRenderer.MM_TO_DIP;
        // The clip and the white background both cover exactly the paper rectangle in DIP, so
        // anything drawn past the paper edge is cut off.
        var 영역 = new Rect(0, 0, 규격.용지.너비 * 배율, 규격.용지.높이 * 배율);
        var 장면 = new DrawingVisual();
        using var 그리기 = 장면.RenderOpen();
        그리기.DrawRectangle(Brushes.White, null, 영역);
        그리기.PushClip(new RectangleGeometry(영역));
        // Scales mm to DIP and then shifts by the sum of the project offset and the spec's own
        // print offset. For example, 1 mm plus −0.5 mm moves the drawing 0.5 mm, which is 0.5 ×
        // MM_TO_DIP in DIP.
        그리기.PushTransform(new MatrixTransform(배율, 0, 0, 배율,
            (보정X + 규격.인쇄.보정.X) * 배율, (보정Y + 규격.인쇄.보정.Y) * 배율));
        그리기.DrawDrawing(VisualTreeHelper.GetDrawing(mm그림));
        // The two Pops undo the transform and then the clip, in reverse order of their pushes.
        그리기.Pop();
        그리기.Pop();
        return 장면;
    }

    /// <summary>출력할 한 장 — 프로젝트 보정값만큼 옮긴다.</summary>
    private static DrawingVisual 장면(LabelProject 프로젝트, 배치결과 배치, 출력장 장) =>
        용지장면(프로젝트.용지규격,
            SheetRenderer.시트그리기(프로젝트, 프로젝트.시트목록[장.시트인덱스], 배치.셀목록, 장.시작칸, false,
                장.시트인덱스, new 일련번호기준(장.시트인덱스), 장.장시작순번),
            프로젝트.인쇄.보정오프셋X, 프로젝트.인쇄.보정오프셋Y);

    /// <summary>인쇄 설정대로 출력할 장들. 한 장도 없으면 알리고 null.</summary>
    private static List<DrawingVisual>? 장면목록(LabelProject 프로젝트, Window 주인)
    {
        var 배치 = LayoutEngine.계산(프로젝트.용지규격);
        var 장들 = 출력페이지.장목록(프로젝트, 배치.총칸수);
        // ToList renders every page up front, before any dialog or document uses them.
        if (장들.Count > 0) return 장들.Select(장 => 장면(프로젝트, 배치, 장)).ToList();
        MessageBox.Show(주인, "인쇄할 장이 없습니다. 설정에서 인쇄 범위를 확인하세요.", "출력",
            MessageBoxButton.OK, MessageBoxImage.Information);
        return null;
    }

    private static FixedDocument 문서(PaperSpec 규격, IEnumerable<DrawingVisual> 장면들)
    {
        var 크기 = new Size(규격.용지.너비 * SheetRenderer.MM_TO_DIP, 규격.용지.높이 * SheetRenderer.MM_TO_DIP);
        var 문서 = new FixedDocument();
        // Setting the paginator's PageSize makes printing and the viewer report the paper size
        // rather than a default page.
        문서.DocumentPaginator.PageSize = 크기;
        foreach (var 장면 in 장면들)
        {
            var 쪽 = new FixedPage { Width = 크기.Width, Height = 크기.Height };
            쪽.Children.Add(new 미리보기호스트틀(장면) { Width = 크기.Width, Height = 크기.Height });
            문서.Pages.Add(new PageContent { Child = 쪽 });
        }
        return 문서;
    }

    /// <summary>장면을 300dpi PNG로 굽는다.</summary>
    private static byte[] PNG(PaperSpec 규격, Visual 장면)
    {
        // Pixel size is mm / 25.4 × 300, rounded up. A 210 mm width gives 2480.3, so 2481 pixels.
        var 그림 = new RenderTargetBitmap(
            (int)Math.Ceiling(규격.용지.너비 / 25.4 * 내보내기DPI), (int)Math.Ceiling(규격.용지.높이 / 25.4 * 내보내기DPI),
            내보내기DPI, 내보내기DPI, PixelFormats.Pbgra32);
        그림.Render(장면);
        var 인코더 = new PngBitmapEncoder();
        인코더.Frames.Add(BitmapFrame.Create(그림));
        using var 흐름 = new MemoryStream();
        인코더.Save(흐름);
        return 흐름.ToArray();
    }

    private static void 저장하기(Window 주인, Action 일)
    {
        // Any exception from the save work is caught and logged under "출력.저장하기". The caller is
        // never told whether the save succeeded.
        try { 일(); }
        catch (Exception ex)
        {
            Logger.Instance.LogException(ex, "출력.저장하기");
            MessageBox.Show(주인, "저장하지 못했습니다 — " + ex.Message, "출력", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
