/*
 * Captures one log record, stamping it with local time at construction, and formats it as a single
 * bracketed text line.
 */
using System;

namespace DorvoVex.Logging;

/// <summary>
/// 로그 한 줄
/// </summary>
public class LogEntry
{
    public DateTime 시각 { get; }
    public LogLevel 수준 { get; }
    public string? 분류 { get; }
    public string 메시지 { get; }

    public LogEntry(LogLevel 수준, string 메시지, string? 분류 = null)
    {
        시각 = DateTime.Now;
        this.수준 = 수준;
        this.메시지 = 메시지;
        this.분류 = 분류;
    }

    public override string ToString()
    {
        // A null category drops its bracket entirely; an empty string still prints empty brackets.
        if (분류 != null)
        {
            return $"[{시각:yyyy-MM-dd HH:mm:ss.fff}] [{수준}] [{분류}] {메시지}";
        }
        return $"[{시각:yyyy-MM-dd HH:mm:ss.fff}] [{수준}] {메시지}";
    }
}
