using DorvoVex.Models;

namespace DorvoVex.Services;

// SKELETON (issue 10): to be written for real.
public record 출력장(int 시트인덱스, int 시작칸, int 장시작순번);

public static class 출력페이지
{
    public static List<출력장> 장목록(LabelProject 프로젝트) => throw new NotImplementedException();
}
