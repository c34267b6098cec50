using System.Windows;
using DorvoVex.Models;

namespace DorvoVex.Rendering;

// SKELETON (issue 10): to be written for real.
public static class 출력
{
    public static void 인쇄(LabelProject 프로젝트, Window 주인) => throw new NotImplementedException();
    public static void 미리보기(LabelProject 프로젝트, Window 주인) => throw new NotImplementedException();
    public static void PDF내보내기(LabelProject 프로젝트, Window 주인) => throw new NotImplementedException();
    public static void 이미지내보내기(LabelProject 프로젝트, int 시트인덱스, Window 주인) => throw new NotImplementedException();
}
