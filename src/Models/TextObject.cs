/*
 * Describes a text element on a label: its content, font styling, colour, writing direction and
 * alignment, plus an optional bound data field and display format. Copying comes in two shapes.
 * The full clone copies every text property and then calls 공통속성복사 on the copy. The style-transfer
 * override pushes only the visual properties onto another text object, leaving its content, field
 * binding and format untouched.
 */
namespace DorvoVex.Models;

/// <summary>
/// 글자 개체
/// </summary>
public class TextObject : LabelObject
{
    /// <summary>내용 글자</summary>
    public string 내용 { get; set; } = "";

    /// <summary>글꼴</summary>
    public string 글꼴 { get; set; } = "맑은 고딕";

    /// <summary>글자 크기(pt)</summary>
    public double 글자크기 { get; set; } = 10.0;

    /// <summary>굵게</summary>
    public bool 굵게 { get; set; }

    /// <summary>기울임</summary>
    public bool 기울임 { get; set; }

    /// <summary>밑줄</summary>
    public bool 밑줄 { get; set; }

    /// <summary>연결된 자료 필드 이름</summary>
    public string? 연결필드 { get; set; }

    /// <summary>값 표시 서식</summary>
    public string? 표시서식 { get; set; }

    protected override void 종류별서식입히기(LabelObject 대상)
    {
        // Targets that are not text objects are left unchanged.
        if (대상 is TextObject 문자)
        {
            문자.글꼴 = 글꼴;
            문자.글자크기 = 글자크기;
            문자.굵게 = 굵게;
            문자.기울임 = 기울임;
            문자.밑줄 = 밑줄;
            문자.글자색 = 글자색;
            문자.쓰기방향 = 쓰기방향;
            문자.정렬 = 정렬;
            문자.세로정렬 = 세로정렬;
        }
    }

    public string 글자색 { get; set; } = "#111111";

    /// <summary>쓰기 방향 — "가로" 또는 "세로쓰기"</summary>
    public string 쓰기방향 { get; set; } = "가로";

    /// <summary>가로 정렬</summary>
    public string 정렬 { get; set; } = "왼쪽";

    /// <summary>세로 정렬</summary>
    public string 세로정렬 { get; set; } = "위";

    /// <summary>
    /// Both "세로" and "세로쓰기" count as vertical; null or any other value counts as horizontal.
    /// </summary>
    public static bool 세로쓰기인가(string? 쓰기방향)
    {
        return 쓰기방향 == "세로" || 쓰기방향 == "세로쓰기";
    }

    public override LabelObject 복제()
    {
        TextObject 복제본 = new()
        {
            내용 = 내용,
            글꼴 = 글꼴,
            글자크기 = 글자크기,
            굵게 = 굵게,
            기울임 = 기울임,
            밑줄 = 밑줄,
            글자색 = 글자색,
            쓰기방향 = 쓰기방향,
            정렬 = 정렬,
            세로정렬 = 세로정렬,
            연결필드 = 연결필드,
            표시서식 = 표시서식,
        };
        공통속성복사(복제본);
        return 복제본;
    }
}
