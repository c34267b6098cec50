namespace DorvoVex.Services;

/// <summary>
/// 추출할 페이지를 적은 글(“1-3, 7, 10-12”)을 실제 페이지 번호 목록으로 푼다.
/// 범위 밖의 번호는 버리고, 같은 페이지는 한 번만 담아 차례대로 돌려준다.
/// </summary>
public static class 페이지범위
{
    /// <summary>
    /// Pieces are split on commas, full-width commas and semicolons; a piece that is neither a
    /// number nor a readable range is dropped silently, so "1-3, x, 7" on 10 pages gives [1, 2, 3,
    /// 7].
    /// </summary>
    public static List<int> 풀기(string 적은것, int 총장수)
    {
        SortedSet<int> 고른쪽들 = new();
        if (총장수 <= 0) return new List<int>();

        foreach (string 조각 in 적은것.Split(new[] { ',', '，', ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string 풀 = 조각.Trim();
            if (풀.Length == 0) continue;
            int 줄표 = 풀.IndexOfAny(new[] { '-', '~', '–', '—' });
            // A lone dash ("-") counts as a single number and fails to parse, so it adds nothing
            // instead of meaning the whole document.
            if (줄표 < 0 || (줄표 == 0 && 풀.Length == 1))
            {
                if (int.TryParse(풀, out int 홀로) && 홀로 >= 1 && 홀로 <= 총장수) 고른쪽들.Add(홀로);
            }
            else
            {
                string 앞 = 풀[..줄표].Trim();
                string 뒤 = 풀[(줄표 + 1)..].Trim();
                // 앞이 숫자가 아니면 세지 않고 넘어간다. 앞이 빈 칸이면(“-5”) 첫 페이지부터다.
                if (!int.TryParse(앞, out int 시작))
                {
                    if (앞.Length > 0) continue;
                    시작 = 1;
                }
                if (!int.TryParse(뒤, out int 끝))
                {
                    if (뒤.Length > 0) continue;  // 뒤가 숫자가 아니면 세지 않고 넘어간다
                    끝 = 총장수;                  // 뒤가 빈 칸이면(“3-”) 마지막 페이지까지
                }
                // Reversed ranges are swapped before clamping, so "5-2" gives 2..5 and "0-3" on a
                // 2-page document gives [1, 2].
                if (시작 > 끝) (시작, 끝) = (끝, 시작);
                시작 = Math.Max(1, 시작);
                끝 = Math.Min(총장수, 끝);
                for (int 쪽 = 시작; 쪽 <= 끝; 쪽++) 고른쪽들.Add(쪽);
            }
        }
        // The sorted set yields ascending order with duplicates removed, e.g. "3, 1-3" gives [1,
        // 2, 3].
        return 고른쪽들.ToList();
    }
}
