using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using DorvoVex.Models;

namespace DorvoVex.Services;

/// <summary>
/// 프로젝트 파일 — LabelProject 전체를 JSON 하나로 쓰고 읽는다.
/// 개체 종류는 모델의 "종류" 구분값으로 남고, 한글은 이스케이프하지 않아 그대로 읽힌다.
/// </summary>
public static class 프로젝트파일
{
    public const string 확장자 = ".dvx";
    /// <summary>열기·저장 대화상자의 거르개.</summary>
    public const string 필터 = "라벨 프로젝트 (*.dvx)|*.dvx";

    // Read-only properties (Cell.비어있음, 데이터연결.요약) are derived, so they are left out of the
    // file. The settings file (AppSettings) is written with the same options.
    internal static readonly JsonSerializerOptions 옵션 = new()
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
        IgnoreReadOnlyProperties = true,
    };

    public static string 직렬화(LabelProject 프로젝트) => JsonSerializer.Serialize(프로젝트, 옵션);

    /// <exception cref="JsonException">프로젝트 JSON이 아닐 때.</exception>
    public static LabelProject 역직렬화(string 글) =>
        JsonSerializer.Deserialize<LabelProject>(글, 옵션) ?? throw new JsonException("프로젝트 내용이 없습니다.");

    /// <summary>
    /// 빈 칸을 정리하고 수정일시를 적어 쓴다. 둘 다 사본에 하므로 편집 중인 프로젝트는 그대로 남는다
    /// (실행 취소 이력이 저장을 고침으로 보지 않는다).
    /// </summary>
    public static void 저장(LabelProject 프로젝트, string 경로)
    {
        LabelProject 사본 = 정리본(프로젝트);
        사본.수정일시 = DateTimeOffset.Now;
        File.WriteAllText(경로, 직렬화(사본));
    }

    /// <summary>빈 칸을 뺀 사본 — 파일과 실행 취소 이력이 쓴다. 빈 칸은 고친 것이 아니다.</summary>
    internal static LabelProject 정리본(LabelProject 프로젝트)
    {
        LabelProject 사본 = 역직렬화(직렬화(프로젝트));
        foreach (Sheet 시트 in 사본.시트목록) 시트.빈칸정리();
        return 사본;
    }

    public static LabelProject 불러오기(string 경로) => 역직렬화(File.ReadAllText(경로));
}

/// <summary>
/// 실행 취소 이력 — 바뀔 때마다 프로젝트 전체를 JSON으로 찍어 두고(빈 칸은 빼고), 되돌리면 그 글에서 새 프로젝트를 만든다.
/// </summary>
public class 편집이력
{
    private const int 최대단계 = 100;
    private readonly List<string> _단계 = new();
    private int _위치 = -1;

    public bool 되돌리기가능 => _위치 > 0;
    public bool 다시하기가능 => _위치 < _단계.Count - 1;

    /// <summary>이력을 비우고 지금 프로젝트를 첫 단계로 둔다.</summary>
    public void 처음(LabelProject 프로젝트)
    {
        _단계.Clear();
        _단계.Add(프로젝트파일.직렬화(프로젝트파일.정리본(프로젝트)));
        _위치 = 0;
    }

    /// <summary>바뀐 뒤의 프로젝트를 한 단계로 남기고 다시 하기 몫은 버린다. 지금 단계와 같으면 남기지 않고 false.</summary>
    public bool 기록(LabelProject 프로젝트)
    {
        string 글 = 프로젝트파일.직렬화(프로젝트파일.정리본(프로젝트));
        if (_위치 >= 0 && _단계[_위치] == 글) return false;
        _단계.RemoveRange(_위치 + 1, _단계.Count - _위치 - 1);
        _단계.Add(글);
        // The oldest step goes first once the cap is reached, so memory stays bounded.
        if (_단계.Count > 최대단계) _단계.RemoveAt(0);
        _위치 = _단계.Count - 1;
        return true;
    }

    /// <summary>앞 단계의 프로젝트(새 인스턴스). 없으면 null.</summary>
    public LabelProject? 되돌리기() => 되돌리기가능 ? 프로젝트파일.역직렬화(_단계[--_위치]) : null;

    /// <summary>되돌렸던 다음 단계의 프로젝트(새 인스턴스). 없으면 null.</summary>
    public LabelProject? 다시하기() => 다시하기가능 ? 프로젝트파일.역직렬화(_단계[++_위치]) : null;
}
