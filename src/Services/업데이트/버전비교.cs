namespace DorvoVex.Services.업데이트;

/// <summary>
/// 버전 이름을 숫자로 읽어 크기를 견준다.
///
/// 앞에 붙은 v는 떼고, “+…” 빌드 표식은 비교에서 뺀다. “-…” 꼬리가 붙은 판은
/// 숫자가 같은 정식 판보다 앞으로 치고, 꼬리끼리는 글자 순서로 견준다.
/// </summary>
public static class 버전비교
{
    /// <summary>
    /// 이름에서 숫자·붙은 말을 갈라 낸다.
    /// 못 읽으면(빈 글, 숫자가 아닌 토막, 숫자 토막이 4개를 넘는 것) false — 이때 숫자는 빈 배열이다.
    /// </summary>
    public static bool 읽기(string 글, out int[] 숫자, out string 꼬리)
    {
        숫자 = Array.Empty<int>();
        꼬리 = "";
        if (string.IsNullOrWhiteSpace(글)) return false;

        string 남은것 = 글.Trim();
        // Only one leading v or V is dropped; "vv1.0" then fails to read.
        if (남은것.Length > 0 && (남은것[0] == 'v' || 남은것[0] == 'V')) 남은것 = 남은것[1..];

        // “+864e7b7” 같은 빌드 표식은 버전 비교에서 뺀다.
        int 플러스앞 = 남은것.IndexOf('+');
        // The build mark is cut before the dash tail, so in "1.2-beta+abc" the tail is "beta".
        if (플러스앞 >= 0) 남은것 = 남은것[..플러스앞];

        int 꼬리앞 = 남은것.IndexOf('-');
        if (꼬리앞 >= 0) { 꼬리 = 남은것[(꼬리앞 + 1)..]; 남은것 = 남은것[..꼬리앞]; }

        string[] 토막 = 남은것.Split('.');
        // Split never returns an empty array, so the length check only rejects more than four
        // pieces; an empty piece such as "1..2" fails the parse below.
        if (토막.Length == 0 || 토막.Length > 4) return false;

        var 읽은것 = new int[토막.Length];
        for (int 자리 = 0; 자리 < 토막.Length; 자리++)
        {
            // NumberStyles.None rejects signs, spaces and separators, so "1. 2" or "-1" cannot be
            // read.
            if (!int.TryParse(토막[자리], System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out 읽은것[자리])) return false;
        }
        숫자 = 읽은것;
        return true;
    }

    /// <summary>-1이면 왼쪽이 앞, 0이면 같음, 1이면 왼쪽이 뒤다.</summary>
    public static int 비교(string 왼쪽, string 오른쪽)
    {
        if (!읽기(왼쪽, out int[] 왼쪽숫자, out string 왼쪽꼬리))
            throw new ArgumentException("버전을 읽을 수 없습니다: " + 왼쪽, nameof(왼쪽));
        if (!읽기(오른쪽, out int[] 오른쪽숫자, out string 오른쪽꼬리))
            throw new ArgumentException("버전을 읽을 수 없습니다: " + 오른쪽, nameof(오른쪽));

        int 자리수 = Math.Max(왼쪽숫자.Length, 오른쪽숫자.Length);
        for (int 자리 = 0; 자리 < 자리수; 자리++)
        {
            // 모자라는 자리는 0으로 친다: “1.4.47”과 “1.4.47.0”은 같은 판이다.
            int a = 자리 < 왼쪽숫자.Length ? 왼쪽숫자[자리] : 0;
            int b = 자리 < 오른쪽숫자.Length ? 오른쪽숫자[자리] : 0;
            if (a != b) return a.CompareTo(b);
        }
        // A label without a tail ranks after one with a tail when the numbers match: "1.0" is
        // newer than "1.0-rc1".
        if (왼쪽꼬리.Length == 0 && 오른쪽꼬리.Length == 0) return 0;
        if (왼쪽꼬리.Length == 0) return 1;
        if (오른쪽꼬리.Length == 0) return -1;
        // Tails compare by code unit, so "rc10" sorts before "rc2".
        return Math.Sign(string.CompareOrdinal(왼쪽꼬리, 오른쪽꼬리));
    }

    /// <summary>
    /// 서버의 버전이 지금 버전보다 새것인지 답한다. 둘 중 하나라도 읽지 못하면 false다.
    /// </summary>
    public static bool 새것인가(string 지금, string 서버) =>
        읽기(지금, out _, out _) && 읽기(서버, out _, out _) && 비교(서버, 지금) > 0;
}
