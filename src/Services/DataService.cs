using System.Globalization;
using DorvoVex.Models;

namespace DorvoVex.Services;

/// <summary>자료 한 줄 — 필드 이름으로 값을 읽는다.</summary>
public class 데이터행
{
    private readonly 자료표 _표;
    private readonly string[] _값들;

    public 데이터행(자료표 표, string[] 값들)
    {
        _표 = 표;
        _값들 = 값들;
    }

    /// <summary>그 필드의 값. 없는 필드나 모자란 칸은 빈 글.</summary>
    public string 값(string 필드)
    {
        int 번호 = _표.열번호(필드);
        return 번호 >= 0 && 번호 < _값들.Length ? _값들[번호] ?? "" : "";
    }
}

/// <summary>연결된 자료를 라벨에 잇는다 — 출력할 행, 개체가 찍을 값, 칸마다 박기.</summary>
public static class DataService
{
    /// <summary>연결된 표의 행들. `출력행`에 번호(0부터)가 있으면 그 행들만 그 차례로.</summary>
    public static IReadOnlyList<데이터행> 출력할행들(데이터연결? 연결)
    {
        if (연결 is null) return [];
        var 표 = 연결.자료표();
        var 번호들 = 연결.출력행.Count > 0 ? 연결.출력행 : Enumerable.Range(0, 표.행수);
        return 번호들.Where(i => i >= 0 && i < 표.행수).Select(i => new 데이터행(표, 표.행[i])).ToList();
    }

    /// <summary>
    /// 자료 행 i를 첫 시트의 `인쇄.시작칸`부터 이어 박는다(인쇄가 자료를 세는 자리와 같다): 칸 순번 p = i + 시작칸 - 1의
    /// 시트 p / 총칸수, 칸 p % 총칸수 + 1. 앞서 박은 개체(`자료에서박음`)를 모든 칸에서
    /// 걷어 낸 뒤, 행마다 서식대로 글자 개체를 만들어 박는다. 모자란 시트는 더한다.
    /// </summary>
    public static void 자료박기(LabelProject 프로젝트, IReadOnlyList<필드서식> 서식목록, IReadOnlyList<데이터행> 행들)
    {
        foreach (var 셀 in 프로젝트.시트목록.SelectMany(시트 => 시트.셀목록))
            셀.개체목록.RemoveAll(개체 => 개체.자료에서박음);
        int 총칸수 = LayoutEngine.계산(프로젝트.용지규격).총칸수;
        for (int i = 0; i < 행들.Count; i++)
        {
            int 순번 = i + 프로젝트.인쇄.시작칸 - 1;
            while (프로젝트.시트목록.Count <= 순번 / 총칸수) 프로젝트.시트추가();
            var 셀 = 프로젝트.시트목록[순번 / 총칸수].셀확보(순번 % 총칸수 + 1);
            foreach (var 서식 in 서식목록) 셀.개체목록.Add(서식.개체만들기(행들[i].값(서식.필드명)));
        }
    }

    /// <summary>
    /// 찍을 글 — 필드가 없으면 내용, 행이 있으면 그 값(표시서식으로), 자료 끝을 넘은 칸은 빈 글,
    /// 문맥이나 자료가 없으면(편집 화면) 내용 또는 `{필드}` 자리표시.
    /// </summary>
    public static string 값(string? 연결필드, string? 표시서식, string 내용, 출력문맥? 문맥)
    {
        if (string.IsNullOrEmpty(연결필드)) return 내용;
        if (문맥?.행 is { } 행) return 서식입히기(행.값(연결필드), 표시서식);
        if (문맥?.자료있음 == true) return "";
        return 내용.Length > 0 ? 내용 : "{" + 연결필드 + "}";
    }

    /// <summary>숫자나 날짜로 읽히는 값에만 서식을 입힌다(invariant).</summary>
    private static string 서식입히기(string 값, string? 표시서식)
    {
        if (string.IsNullOrEmpty(표시서식)) return 값;
        var 문화 = CultureInfo.InvariantCulture;
        if (decimal.TryParse(값, NumberStyles.Number, 문화, out var 수)) return 수.ToString(표시서식, 문화);
        if (DateTime.TryParse(값, 문화, DateTimeStyles.None, out var 날)) return 날.ToString(표시서식, 문화);
        return 값;
    }
}
