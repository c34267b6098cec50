namespace DorvoVex.Services;

// SKELETON (issue 7): to be written for real.
public static class AddressService
{
    public record 주소(string 우편번호, string 도로명, string 지번, string 영문);
    public record 검색결과(IReadOnlyList<주소> 목록, string 알림);
    public static Task<검색결과> 검색(string 검색어) => throw new NotImplementedException();
}
