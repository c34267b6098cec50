using DorvoVex.Models;

namespace DorvoVex.Services;

// SKELETON (issue 5): to be written for real.
public class 바코드결과
{
    public bool 성공 { get; init; }
    public string 오류 { get; init; } = "";
    public bool[,] 모듈 { get; init; } = new bool[0, 0];
    public int 가로모듈 { get; init; }
    public int 세로모듈 { get; init; }
    public string 표시값 { get; init; } = "";
}

public static class BarcodeService
{
    public static 바코드결과 인코딩(LabelObject 개체, string? 연결값) => throw new NotImplementedException();
    public static string 바코드입력안내(string 심볼로지) => throw new NotImplementedException();
    public static string 체크디지트안내(string 심볼로지, string 값) => throw new NotImplementedException();
    public static string 판독성경고(double 너비mm, int 가로모듈) => throw new NotImplementedException();
    public static string QR입력안내(string 값종류) => throw new NotImplementedException();
    public static string QR내용검사(QrObject 개체) => throw new NotImplementedException();
}
