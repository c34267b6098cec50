namespace DorvoVex.Services;

// SKELETON (issue 8): to be written for real.
public static class 사용기한
{
    public static DateTime? 끝날 => null;
    public static int? 남은날 => null;
    public static bool 지났나 => false;
    public static string 막힌안내 => "";
}
