using DorvoVex.Models;

namespace DorvoVex.Services;

// SKELETON (issue 3): to be written for real.
public record 셀좌표(int 셀번호, double X, double Y, double 너비, double 높이);

public record 배치결과(IReadOnlyList<셀좌표> 셀목록, int 열, int 행)
{
    public int 총칸수 => 셀목록.Count;
}

public static class LayoutEngine
{
    public static 배치결과 계산(PaperSpec 규격) => throw new NotImplementedException();
}
