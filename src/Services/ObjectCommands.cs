using DorvoVex.Models;

namespace DorvoVex.Services;

// SKELETON (issue 6): to be written for real.
public record 서식값(string? 글꼴, double? 글자크기, double? 선두께, string? 전경색, string? 채움색);
public record 글자스타일(bool 굵게, bool 기울임, bool 밑줄);
public record 서식대상(bool 글꼴, bool 글자크기, bool 굵게, bool 기울임, bool 밑줄, bool 정렬, bool 전경색, bool 채움색, bool 선두께);

public static class ObjectCommands
{
    public static 서식값 서식읽기(LabelObject 개체) => throw new NotImplementedException();
    public static 글자스타일 글자스타일읽기(LabelObject 개체) => throw new NotImplementedException();
    public static 서식대상 서식대상읽기(LabelObject? 개체) => throw new NotImplementedException();
    public static void 순서바꾸기(List<LabelObject> 목록, ISet<LabelObject> 선택, string 방식) => throw new NotImplementedException();
    /// <summary>RibbonBar 서식변경(키, 값) — 글꼴, 글자크기, 글자색, 채움색, 선두께.</summary>
    public static void 서식적용(IReadOnlyList<LabelObject> 선택, string 키, string 값) => throw new NotImplementedException();
    /// <summary>Home 탭 명령(굵게 … 잠금); 맡은 명령이면 true.</summary>
    public static bool 명령(string 태그, IReadOnlyList<LabelObject> 선택, double 작업너비, double 작업높이) => throw new NotImplementedException();
}
