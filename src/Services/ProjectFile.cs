using DorvoVex.Models;

namespace DorvoVex.Services;

// SKELETON (issue 9): to be written for real.
public static class 프로젝트파일
{
    public const string 확장자 = ".dvx";
    public static void 저장(LabelProject 프로젝트, string 경로) => throw new NotImplementedException();
    public static LabelProject 불러오기(string 경로) => throw new NotImplementedException();
}
