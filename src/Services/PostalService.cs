using System.Windows;
using System.Windows.Media;

namespace DorvoVex.Services;

// SKELETON (issue 5): to be written for real.
public class 우편막대
{
    public bool 성공 { get; init; }
}

public static class PostalService
{
    public static string 숫자만(string? 글) => throw new NotImplementedException();
    public static 우편막대 막대만들기(string 숫자) => throw new NotImplementedException();
    public static double 규격너비mm(string 숫자) => throw new NotImplementedException();
    public static void 막대그리기(DrawingContext 그리기, 우편막대 막대, Rect 영역, Brush 색) => throw new NotImplementedException();
}
