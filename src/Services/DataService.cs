using DorvoVex.Models;

namespace DorvoVex.Services;

// SKELETON (issue 4): to be written for real.
public class 데이터행
{
    public string 값(string 필드) => throw new NotImplementedException();
}

public static class DataService
{
    public static IReadOnlyList<데이터행> 출력할행들(데이터연결? 연결) => throw new NotImplementedException();
    /// <summary>자료 행 i를 시트 i / 총칸수, 칸 i % 총칸수 + 1에 박는다.</summary>
    public static void 자료박기(LabelProject 프로젝트, IReadOnlyList<필드서식> 서식목록, IReadOnlyList<데이터행> 행들) => throw new NotImplementedException();
    public static string 값(string? 연결필드, string? 표시서식, string 내용, 출력문맥? 문맥) => throw new NotImplementedException();
}
