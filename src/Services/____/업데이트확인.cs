using System.Net.Http;

namespace DorvoVex.Services.업데이트;

// SKELETON (issue 8): to be written for real.
public static class 업데이트확인
{
    /// <returns>새 버전이 있으면 그 정보, 없으면 null.</returns>
    /// <exception cref="업데이트실패">서버에 닿지 못했거나 목록을 읽지 못했을 때.</exception>
    public static Task<업데이트정보?> 확인(HttpClient 통신, string 현재버전, CancellationToken 취소) => throw new NotImplementedException();
}
