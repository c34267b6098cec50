using System.Globalization;
using System.Reflection;

namespace DorvoVex.Services;

/// <summary>
/// 기한이 있는 판의 사용 기한. 날짜는 빌드 때 <c>-p:ExpiryDate=yyyy-MM-dd</c>로 실행 파일에 적힌다.
/// 보통 빌드에는 없으므로 끝날이 null이고 기한이 없다.
/// </summary>
public static class 사용기한
{
    /// <summary>마지막으로 쓸 수 있는 날. 적힌 날짜를 읽지 못하면 이미 지난 것으로 친다.</summary>
    public static DateTime? 끝날 { get; } = 읽기();

    /// <summary>끝날까지 남은 날 수(끝날 당일은 0).</summary>
    public static int? 남은날 => 남은날수(끝날, DateTime.Today);

    public static bool 지났나 => 지났는가(끝날, DateTime.Today);

    public static string 막힌안내 =>
        $"이 프로그램의 사용 기한({끝날:yyyy년 M월 d일})이 지났습니다.\n새 판을 받아 설치해 주세요.";

    /// <summary>오늘이 끝날을 넘겼는가. 끝날이 없으면 false.</summary>
    public static bool 지났는가(DateTime? 끝날, DateTime 오늘) => 끝날 is { } 날 && 오늘.Date > 날.Date;

    public static int? 남은날수(DateTime? 끝날, DateTime 오늘) => 끝날 is { } 날 ? (날.Date - 오늘.Date).Days : null;

    private static DateTime? 읽기()
    {
        string? 값 = typeof(사용기한).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(특성 => 특성.Key == "ExpiryDate")?.Value;
        if (값 is null) return null;
        return DateTime.TryParseExact(값, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var 날)
            ? 날 : DateTime.MinValue;
    }
}
