using System.Windows;
using System.Windows.Media;

namespace DorvoVex.Services;

/// <summary>우편번호 바코드의 막대들. 시작과 폭은 모듈 단위다.</summary>
public class 우편막대
{
    public bool 성공 { get; init; }
    public int 체크숫자 { get; init; }
    public IReadOnlyList<(int 시작, int 폭)> 막대목록 { get; init; } = [];
    public int 총모듈 { get; init; }
}

/// <summary>
/// 한국 우편 바코드(Korea Post): 6자리 우편번호와 모듈로 10 체크숫자, 숫자마다 정해진 막대·빈칸 폭.
/// 표는 Zint 바코드 라이브러리의 Korea Post 표를 따른다.
/// </summary>
public static class PostalService
{
    /// <summary>
    /// 숫자마다 막대, 빈칸, 막대, 빈칸 … 폭(모듈). 폭 0인 막대는 그 자리에 막대가 없다는 뜻이다.
    /// </summary>
    private static readonly string[] 숫자표 =
    [
        "1313150613", "0713131313", "0417131313", "1506131313", "0413171313",
        "17171313", "1315061313", "0413131713", "17131713", "13171713"
    ];

    /// <summary>
    /// 모듈 하나의 폭. 이 부호의 치수를 밝힌 공개 규격이 없어(Zint도 같음) 막대 간격 4모듈이
    /// 다른 편지 우편 바코드(POSTNET 약 1.15mm)와 비슷한 1.2mm가 되게 잡았다.
    /// </summary>
    private const double 모듈mm = 0.3;

    /// <summary>글에서 숫자만 뽑는다.</summary>
    public static string 숫자만(string? 글) => string.Concat((글 ?? "").Where(char.IsAsciiDigit));

    /// <summary>
    /// 숫자(6자리까지, 모자라면 앞을 0으로 채움)를 막대로 만든다. 숫자는 끝자리부터 찍고 체크숫자를
    /// 마지막에 붙인다. 숫자가 아닌 글자나 7자리 이상이면 성공 false.
    /// </summary>
    public static 우편막대 막대만들기(string 숫자)
    {
        if (숫자.Length == 0 || 숫자.Length > 6 || !숫자.All(char.IsAsciiDigit)) return new 우편막대();
        string 여섯 = 숫자.PadLeft(6, '0');
        int 체크 = (10 - 여섯.Sum(글자 => 글자 - '0') % 10) % 10;
        var 막대목록 = new List<(int, int)>();
        int 위치 = 0, 끝 = 0;
        foreach (char 글자 in 여섯.Reverse().Append((char)('0' + 체크)))
        {
            string 폭들 = 숫자표[글자 - '0'];
            for (int i = 0; i < 폭들.Length; i++)
            {
                int 폭 = 폭들[i] - '0';
                if (i % 2 == 0 && 폭 > 0) { 막대목록.Add((위치, 폭)); 끝 = 위치 + 폭; }
                위치 += 폭;
            }
        }
        return new 우편막대 { 성공 = true, 체크숫자 = 체크, 막대목록 = 막대목록, 총모듈 = 끝 };
    }

    /// <summary>표준 모듈 폭으로 찍을 때의 바코드 너비(mm).</summary>
    public static double 규격너비mm(string 숫자) => 막대만들기(숫자).총모듈 * 모듈mm;

    /// <summary>막대를 영역에 꽉 차게 늘여 그린다.</summary>
    public static void 막대그리기(DrawingContext 그리기, 우편막대 막대, Rect 영역, Brush 색)
    {
        if (!막대.성공 || 막대.총모듈 == 0) return;
        double 모듈 = 영역.Width / 막대.총모듈;
        foreach (var (시작, 폭) in 막대.막대목록)
            그리기.DrawRectangle(색, null, new Rect(영역.X + 시작 * 모듈, 영역.Y, 폭 * 모듈, 영역.Height));
    }
}
