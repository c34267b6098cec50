using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace DorvoVex.Services;

/// <summary>
/// 자료 파일(Excel·CSV·TXT)을 표로 읽는다. Excel은 ExcelDataReader로 읽으므로 Excel이 없어도 된다.
/// CP949와 .xls는 코드 페이지 공급자가 등록되어 있어야 한다(프로그램 시작 때 한 번).
/// </summary>
public static class DataSource
{
    private static readonly string[] 엑셀확장자 = [".xlsx", ".xlsm", ".xlsb", ".xls"];
    private static readonly char[] 구분자후보 = [',', ';', '\t', '|'];

    private static bool 엑셀인가(string 경로) => 엑셀확장자.Contains(Path.GetExtension(경로).ToLowerInvariant());

    /// <summary>Excel이 열어 둔 파일도 읽도록 쓰기 공유로 연다.</summary>
    private static FileStream 열기(string 경로) => new(경로, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

    /// <summary>Excel 파일의 시트 이름들(차례대로). CSV·TXT는 빈 목록.</summary>
    public static List<string> 시트목록(string 경로)
    {
        var 목록 = new List<string>();
        if (!엑셀인가(경로)) return 목록;
        using var 읽개 = ExcelReaderFactory.CreateReader(열기(경로));
        do 목록.Add(읽개.Name); while (읽개.NextResult());
        return 목록;
    }

    /// <summary>
    /// 파일을 표로 읽는다 — 맨 위 빈 줄·제목 줄을 건너뛰어 머리글을 찾고, 값이 모두 빈 줄은 빼며,
    /// 짧은 줄은 필드 수만큼 빈 값으로 채운다.
    /// </summary>
    public static 자료표 읽기(string 경로, 읽기옵션 옵션)
    {
        if (엑셀인가(경로)) return 표만들기(엑셀행(경로, 옵션.시트명), 옵션);
        string 글;
        using (var 읽개 = new StreamReader(열기(경로), 옵션.인코딩 ?? 인코딩짐작(경로), true))
            글 = 읽개.ReadToEnd();
        var 구분자 = 옵션.구분자 ?? 구분자후보.MaxBy(후보 => 고른정도(쪼개기(글, 후보).Take(20).ToList()));
        return 표만들기(쪼개기(글, 구분자), 옵션);
    }

    /// <summary>UTF-8 BOM이 있거나 UTF-8로 바르게 풀리면 UTF-8, 아니면 CP949(Excel이 저장한 한글 CSV).</summary>
    public static Encoding 인코딩짐작(string 경로)
    {
        using var 흐름 = 열기(경로);
        var 바이트 = new MemoryStream();
        흐름.CopyTo(바이트);
        try
        {
            new UTF8Encoding(false, true).GetString(바이트.GetBuffer(), 0, (int)바이트.Length);
            return new UTF8Encoding(false);
        }
        catch (DecoderFallbackException)
        {
            return Encoding.GetEncoding(949);
        }
    }

    /// <summary>시트명의 시트, 없으면 첫 시트를 줄마다 글로 읽는다.</summary>
    private static List<string[]> 엑셀행(string 경로, string? 시트명)
    {
        using var 읽개 = ExcelReaderFactory.CreateReader(열기(경로));
        while (시트명 is { Length: > 0 } && 읽개.Name != 시트명)
            if (!읽개.NextResult()) throw new InvalidDataException($"'{시트명}' 시트가 없습니다.");
        var 행 = new List<string[]>();
        while (읽개.Read())
            행.Add(Enumerable.Range(0, 읽개.FieldCount).Select(i => 칸글(읽개.GetValue(i))).ToArray());
        return 행;
    }

    /// <summary>Excel 칸 값을 글로 — 숫자는 invariant, 날짜는 yyyy-MM-dd(시각이 있으면 HH:mm까지).</summary>
    private static string 칸글(object? 값) => 값 switch
    {
        null => "",
        DateTime 날 => 날.ToString(날.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        IFormattable 수 => 수.ToString(null, CultureInfo.InvariantCulture),
        _ => 값.ToString() ?? "",
    };

    /// <summary>RFC 4180 — 따옴표 안의 구분자·따옴표("")·줄바꿈을 값으로 둔다.</summary>
    private static List<string[]> 쪼개기(string 글, char 구분자)
    {
        var 줄들 = new List<string[]>();
        var 칸들 = new List<string>();
        var 칸 = new StringBuilder();
        var 따옴표안 = false;
        for (int i = 0; i < 글.Length; i++)
        {
            char 자 = 글[i];
            if (따옴표안)
            {
                if (자 != '"') 칸.Append(자);
                else if (i + 1 < 글.Length && 글[i + 1] == '"') { 칸.Append('"'); i++; }
                else 따옴표안 = false;
            }
            else if (자 == '"' && 칸.Length == 0) 따옴표안 = true;
            else if (자 == 구분자) { 칸들.Add(칸.ToString()); 칸.Clear(); }
            else if (자 == '\r' || 자 == '\n')
            {
                if (자 == '\r' && i + 1 < 글.Length && 글[i + 1] == '\n') i++;
                칸들.Add(칸.ToString()); 칸.Clear();
                줄들.Add(칸들.ToArray()); 칸들.Clear();
            }
            else 칸.Append(자);
        }
        if (칸.Length > 0 || 칸들.Count > 0) { 칸들.Add(칸.ToString()); 줄들.Add(칸들.ToArray()); }
        return 줄들;
    }

    /// <summary>구분자가 줄들을 얼마나 고르게 나누는가 — 가장 흔한 칸 수(2 이상)를 가진 줄의 수.</summary>
    private static int 고른정도(List<string[]> 줄들)
    {
        var 흔한 = 줄들.Where(줄 => 폭(줄) > 0).GroupBy(줄 => 줄.Length).MaxBy(묶음 => 묶음.Count());
        return 흔한 is null || 흔한.Key < 2 ? 0 : 흔한.Count();
    }

    /// <summary>마지막으로 값이 있는 칸까지의 칸 수.</summary>
    private static int 폭(string[] 줄)
    {
        int 수 = 줄.Length;
        while (수 > 0 && string.IsNullOrWhiteSpace(줄[수 - 1])) 수--;
        return 수;
    }

    /// <summary>
    /// 머리글은 `머리글줄`(1부터)이 주어지면 그 줄, 아니면 표 폭(가장 흔한 줄 폭)만큼 넓은 첫 줄이다.
    /// `첫행이필드명`이 꺼져 있으면 모든 줄이 자료이고 필드는 필드1, 필드2…로 이름 짓는다.
    /// </summary>
    private static 자료표 표만들기(List<string[]> 원행, 읽기옵션 옵션)
    {
        int 머리 = -1;
        if (옵션.첫행이필드명 && 옵션.머리글줄 is int 줄번호) 머리 = Math.Min(줄번호, 원행.Count) - 1;
        else if (옵션.첫행이필드명 && 원행.Any(줄 => 폭(줄) > 0))
        {
            int 표폭 = 원행.Select(폭).Where(수 => 수 > 0).GroupBy(수 => 수)
                .OrderByDescending(묶음 => 묶음.Count()).ThenByDescending(묶음 => 묶음.Key).First().Key;
            머리 = 원행.FindIndex(줄 => 폭(줄) >= 표폭);
        }
        string[] 머리글 = 머리 >= 0 ? 원행[머리] : [];
        var 자료줄 = 원행.Skip(머리 + 1).Where(줄 => 폭(줄) > 0).ToList();
        int 필드수 = 자료줄.Select(폭).Append(폭(머리글)).Max();
        var 필드명 = Enumerable.Range(0, 필드수)
            .Select(i => i < 머리글.Length && 머리글[i].Trim() is { Length: > 0 } 이름 ? 이름 : $"필드{i + 1}").ToList();
        var 행 = 자료줄.Select(줄 => Enumerable.Range(0, 필드수).Select(i => i < 줄.Length ? 줄[i] : "").ToArray()).ToList();
        return new(필드명, 행);
    }
}
