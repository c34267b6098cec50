using System.Text;

namespace DorvoVex.Services;

// SKELETON (issue 4): to be written for real.
public static class DataSource
{
    public static List<string> 시트목록(string 경로) => throw new NotImplementedException();
    public static 자료표 읽기(string 경로, 읽기옵션 옵션) => throw new NotImplementedException();
    public static Encoding 인코딩짐작(string 경로) => throw new NotImplementedException();
}
