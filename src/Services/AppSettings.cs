namespace DorvoVex.Services;

// SKELETON (issue 7): to be written for real.
public class AppSettings
{
    public static AppSettings Current { get; } = new();
    public bool 켤때용지선택 { get; set; } = true;
    public 주소키 주소키 { get; set; } = new("", "");
    public string 주소검색주소 { get; set; } = "";
    public string 업데이트주소 { get; set; } = "";
    public static void 저장() => throw new NotImplementedException();
}
