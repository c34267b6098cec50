using System.IO;

namespace DorvoVex.Logging;

public enum LogLevel
{
    Info,
    Warning,
    Error
}

/// <summary>
/// 로그를 그날의 파일(%LocalAppData%\DorvoVex\logs\yyyy-MM-dd.log)에 한 건씩 덧붙인다.
/// 여러 스레드에서 불러도 되고, 쓰지 못해도 부른 쪽으로 예외를 던지지 않는다.
/// </summary>
public sealed class Logger
{
    public static Logger Instance { get; } = new();

    /// <summary>로그 파일을 두는 폴더. 시험은 임시 폴더로 돌린다.</summary>
    public static string 로그폴더 { get; internal set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorvoVex", "logs");

    private readonly object _잠금 = new();

    public void Info(string 메시지) => 쓰기(new LogEntry(LogLevel.Info, 메시지));

    public void Warning(string 메시지) => 쓰기(new LogEntry(LogLevel.Warning, 메시지));

    /// <summary>예외의 형식·메시지·호출 스택을 오류로 남긴다.</summary>
    public void LogException(Exception 예외, string 분류) =>
        쓰기(new LogEntry(LogLevel.Error, $"{예외.GetType().FullName}: {예외.Message}{Environment.NewLine}{예외.StackTrace}", 분류));

    private void 쓰기(LogEntry 항목)
    {
        try
        {
            lock (_잠금)
            {
                Directory.CreateDirectory(로그폴더);
                File.AppendAllText(Path.Combine(로그폴더, $"{항목.시각:yyyy-MM-dd}.log"), 항목 + Environment.NewLine);
            }
        }
        catch
        {
            // 로그를 못 써도 프로그램은 계속한다.
        }
    }
}
