using DorvoVex.Models;

namespace DorvoVex.Services;

// SKELETON (issue 3): to be written for real.
public class 용지라이브러리
{
    public List<PaperSpec> 규격목록 { get; set; } = new();
    public 용지카테고리 카테고리 { get; set; } = new();
    public List<PaperSpec> 규격찾기(string 용지구분, string 제품구분) => throw new NotImplementedException();
    public PaperSpec? 코드로찾기(string 코드) => throw new NotImplementedException();
    public static 용지라이브러리 불러오기() => throw new NotImplementedException();
}

public class 용지카테고리
{
    public List<string> 용지구분목록 { get; set; } = new();
    public List<string> 제품구분목록 { get; set; } = new();
}
