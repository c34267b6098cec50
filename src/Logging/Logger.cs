namespace DorvoVex.Logging;

// SKELETON (issue 8): to be written for real.
public enum LogLevel
{
    Info,
    Warning,
    Error
}

public sealed class Logger
{
    public static Logger Instance { get; } = new();
    public static string 로그폴더 => "";
    public void Info(string 메시지) { }
    public void Warning(string 메시지) { }
    public void LogException(Exception 예외, string 분류) { }
}
