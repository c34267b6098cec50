using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DorvoVex.Interop;

/// <summary>창 테두리를 Windows DWM에 맡겨 프로그램 창들과 같은 색으로 그린다.</summary>
public static class 창꾸미기
{
    /// <summary>DWMWA_BORDER_COLOR</summary>
    private const int 테두리색속성 = 34;
    /// <summary>COLORREF 0x00BBGGRR — 선 색 #D8DDE1</summary>
    private const int 테두리색 = 0x00E1DDD8;

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint 창, int 속성, ref int 값, int 크기);

    public static void 크롬테두리(Window 창)
    {
        창.SourceInitialized += (_, _) =>
        {
            int 색 = 테두리색;
            try { DwmSetWindowAttribute(new WindowInteropHelper(창).Handle, 테두리색속성, ref 색, sizeof(int)); }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        };
    }
}
