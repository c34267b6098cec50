/*
 * Holds a table of field names and string-array rows with column lookup, plus options for reading
 * such tables.
 */
using System.Text;

namespace DorvoVex.Services;

public record 자료표(IReadOnlyList<string> 필드명, IReadOnlyList<string[]> 행)
{
    public int 행수 => 행.Count;
    /// <summary>
    /// Compares trimmed names ignoring case and returns the first matching index, or -1 if none; "
    /// ID" matches "id".
    /// </summary>
    public int 열번호(string 이름) { for (int 번호 = 0; 번호 < 필드명.Count; 번호++) if (string.Equals(필드명[번호].Trim(), 이름.Trim(), StringComparison.OrdinalIgnoreCase)) return 번호; return -1; }
}

public record 읽기옵션
{
    public string? 시트명 { get; init; }
    public bool 첫행이필드명 { get; init; } = true;
    public int? 머리글줄 { get; init; }
    public Encoding 인코딩 { get; init; }
    public char? 구분자 { get; init; }
}
