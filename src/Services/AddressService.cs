/*
 * Builds a GET request to the configured road-name address search URL with the key, a fixed page
 * of 50 and the trimmed query, then reads the JSON reply into address records. Connection
 * failures, error codes and unreadable replies each become an empty list with a user notice, so
 * the caller only checks the notice text.
 */
using System.Net.Http;
using System.Text.Json;

namespace DorvoVex.Services;

/// <summary>
/// 도로명주소 검색 API(설정의 주소검색주소)에 검색어를 물어 주소 목록을 받는다.
/// 검색은 예외를 던지지 않는다: 못 찾은 까닭은 알림 글로 돌려준다.
/// </summary>
public static class AddressService
{
    /// <summary>한 번에 받아 보이는 주소 수.</summary>
    private const int 쪽크기 = 50;

    /// <summary>
    /// A single shared client with a 10 second timeout. A timeout surfaces as TaskCanceledException
    /// and is caught below.
    /// </summary>
    private static readonly HttpClient _통신 = new() { Timeout = TimeSpan.FromSeconds(10) };

    public record 주소(string 우편번호, string 도로명, string 지번, string 영문);

    /// <param name="알림">사용자에게 보일 글. 알릴 것이 없으면 빈 글.</param>
    public record 검색결과(IReadOnlyList<주소> 목록, string 알림);

    public static async Task<검색결과> 검색(string 검색어)
    {
        // A blank query returns an empty list and an empty notice without sending any request.
        if (string.IsNullOrWhiteSpace(검색어)) return new([], "");

        var 설정 = AppSettings.Current;
        string 요청 = $"{설정.주소검색주소}?confmKey={Uri.EscapeDataString(설정.주소키.도로명주소API키)}" +
                      $"&currentPage=1&countPerPage={쪽크기}&keyword={Uri.EscapeDataString(검색어.Trim())}&resultType=json";
        string 답;
        try
        {
            답 = await _통신.GetStringAsync(요청);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            return new([], "주소 검색 서버에 연결하지 못했습니다. 인터넷 연결을 확인해 주세요.");
        }

        try
        {
            using var 문서 = JsonDocument.Parse(답);
            var 결과 = 문서.RootElement.GetProperty("results");
            var 공통 = 결과.GetProperty("common");
            string 오류 = 글(공통.GetProperty("errorCode"));
            // errorCode is compared as text because 글 returns numbers as their raw JSON text.
            if (오류 != "0")
            {
                string 사유 = 글(공통.GetProperty("errorMessage"));
                return new([], 사유.Length > 0 ? $"주소를 찾지 못했습니다: {사유}" : $"주소를 찾지 못했습니다(오류 {오류}).");
            }

            var 목록 = 결과.GetProperty("juso").EnumerateArray()
                .Select(줄 => new 주소(글(줄.GetProperty("zipNo")), 글(줄.GetProperty("roadAddr")),
                                     글(줄.GetProperty("jibunAddr")), 글(줄.GetProperty("engAddr"))))
                .ToList();
            // If totalCount does not parse, 전체 stays 0 and no notice is added. For example, 120
            // found with 50 returned gives the "only 50 of 120" notice.
            int.TryParse(글(공통.GetProperty("totalCount")), out int 전체);
            string 알림 = 전체 > 목록.Count
                ? $"찾은 주소 {전체}건 가운데 {목록.Count}건만 보입니다. 검색어를 더 자세히 적어 보세요." : "";
            return new(목록, 알림);
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            // A missing property (KeyNotFoundException) or a value of the wrong JSON kind
            // (InvalidOperationException) also ends up here.
            return new([], "주소 검색 서버의 답을 읽지 못했습니다. 잠시 뒤 다시 시도해 주세요.");
        }
    }

    /// <summary>API는 숫자도 글로 주므로 둘 다 글로 읽는다(없으면 빈 글).</summary>
    private static string 글(JsonElement 값) => 값.ValueKind switch
    {
        JsonValueKind.String => 값.GetString()!,
        JsonValueKind.Null => "",
        _ => 값.GetRawText()
    };
}
