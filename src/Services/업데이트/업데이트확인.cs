using System.Net.Http;
using System.Text.Json;

namespace DorvoVex.Services.업데이트;

/// <summary>설정의 업데이트주소에서 업데이트 목록(JSON)을 받아 새 판이 있는지 본다.</summary>
public static class 업데이트확인
{
    /// <returns>새 버전이 있으면 그 정보, 없으면 null.</returns>
    /// <exception cref="업데이트실패">서버에 닿지 못했거나 목록을 읽지 못했을 때.</exception>
    public static async Task<업데이트정보?> 확인(HttpClient 통신, string 현재버전, CancellationToken 취소)
    {
        string 글;
        try
        {
            글 = await 통신.GetStringAsync(AppSettings.Current.업데이트주소, 취소);
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException
                                   || ex is TaskCanceledException && !취소.IsCancellationRequested)
        {
            throw new 업데이트실패("업데이트 서버에 연결하지 못했습니다. 인터넷 연결을 확인해 주세요.");
        }

        업데이트정보? 정보;
        try { 정보 = JsonSerializer.Deserialize<업데이트정보>(글); }
        catch (JsonException) { 정보 = null; }
        // 버전·주소·해시가 빠졌거나 버전을 읽을 수 없는 목록은 받지 않는다.
        if (정보 is null || !버전비교.읽기(정보.버전, out _, out _)
            || string.IsNullOrEmpty(정보.받을주소) || string.IsNullOrEmpty(정보.해시))
            throw new 업데이트실패("업데이트 정보를 읽지 못했습니다. 잠시 뒤 다시 시도해 주세요.");

        return 버전비교.새것인가(현재버전, 정보.버전) ? 정보 : null;
    }
}
