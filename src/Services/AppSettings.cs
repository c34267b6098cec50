using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using DorvoVex.Logging;

[assembly: InternalsVisibleTo("DorvoVex.Tests")]

namespace DorvoVex.Services;

/// <summary>
/// 프로그램 설정. %AppData%\DorvoVex\settings.json에서 한 번 읽고, 저장()으로 다시 쓴다.
/// 파일이 없거나 읽지 못하면 기본값으로 시작한다.
/// </summary>
public class AppSettings
{
    /// <summary>설정 파일 위치. 시험은 임시 폴더로 돌린다.</summary>
    internal static string 파일경로 { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorvoVex", "settings.json");

    private static readonly Lazy<AppSettings> _현재 = new(읽기);

    public static AppSettings Current => _현재.Value;

    /// <summary>프로그램을 켤 때 용지 선택 창을 먼저 띄운다.</summary>
    public bool 켤때용지선택 { get; set; } = true;

    /// <summary>주소 검색 API 승인키.</summary>
    public 주소키 주소키 { get; set; } = new("", "");

    /// <summary>도로명주소 검색 API의 주소.</summary>
    public string 주소검색주소 { get; set; } = "https://business.juso.go.kr/addrlink/addrLinkApi.do";

    /// <summary>업데이트 목록(JSON)의 주소.</summary>
    public string 업데이트주소 { get; set; } = "https://update.dorvovex.example/latest.json";

    /// <summary>지금 설정을 파일에 쓴다. 쓰지 못하면 로그에만 남긴다.</summary>
    public static void 저장()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(파일경로)!);
            File.WriteAllText(파일경로, JsonSerializer.Serialize(Current, 프로젝트파일.옵션));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Logger.Instance.Warning($"설정을 저장하지 못했습니다: {ex.Message}");
        }
    }

    /// <summary>파일에서 설정을 읽는다. 없거나 못 읽으면 기본값.</summary>
    internal static AppSettings 읽기()
    {
        try
        {
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(파일경로)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new();
        }
    }
}
