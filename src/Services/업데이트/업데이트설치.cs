#nullable enable

using System.Diagnostics;
using System.IO;
using System.Text.Json;
using DorvoVex.Logging;

namespace DorvoVex.Services.업데이트;

/// <summary>
/// 받아 둔 MSI를 <c>msiexec /i /passive</c>로 설치하고, 설치가 끝나면 프로그램을 다시 띄운다.
/// 시도한 목표 버전을 기록해 두었다가 다음 실행 때 설치가 끝났는지 점검한다.
/// </summary>
public static class 업데이트설치
{
    /// <summary>시도한 업데이트를 적어 두는 파일.</summary>
    private static string 기록경로 => Path.Combine(설치파일받기.기본폴더, "attempt.json");

    /// <param name="설치파일">받아 확인을 마친 MSI.</param>
    /// <param name="목표버전">설치하려는 버전.</param>
    /// <returns>설치를 시작했으면 true.</returns>
    public static bool 시작(string 설치파일, string 목표버전)
    {
        try
        {
            string? 프로그램 = Environment.ProcessPath;
            if (string.IsNullOrEmpty(프로그램) || !File.Exists(설치파일)) return false;
            Directory.CreateDirectory(설치파일받기.기본폴더);
            // The attempt is recorded before msiexec starts, so the next run can tell whether the
            // install finished.
            File.WriteAllText(기록경로, JsonSerializer.Serialize(new 시도기록(목표버전, DateTime.Now)));
            // cmd runs msiexec and then, once it exits, relaunches the app, even if the install
            // failed.
            var 시작정보 = new ProcessStartInfo("cmd.exe", 명령만들기("msiexec", 설치파일, 프로그램))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            Process.Start(시작정보);
            Logger.Instance.Info($"업데이트 설치를 시작합니다: {목표버전}");
            return true;
        }
        catch (Exception ex)
        {
            Logger.Instance.LogException(ex, "업데이트 설치 시작");
            return false;
        }
    }

    /// <summary>설치한 뒤 프로그램을 다시 띄우는 cmd.exe 인자를 만든다.</summary>
    public static string 명령만들기(string 설치기, string 설치파일, string 프로그램) =>
        $"/d /s /c \"{설치기} /i \"{설치파일}\" /passive /norestart & start \"\" \"{프로그램}\"\"";

    /// <summary>
    /// 지난번 업데이트 시도가 끝났는지 본다. 끝났으면 받아 둔 파일을 치우고 null,
    /// 아직 옛 버전이면 사용자에게 보일 안내 글을 돌려준다.
    /// </summary>
    public static string? 지난시도점검(string 현재버전)
    {
        try
        {
            if (!File.Exists(기록경로)) return null;
            var 기록 = JsonSerializer.Deserialize<시도기록>(File.ReadAllText(기록경로));
            // The record is deleted before it is judged, so the notice appears at most once per
            // attempt.
            File.Delete(기록경로);
            if (기록 == null) return null;
            // A current version equal to or newer than the target, or an unreadable label, counts
            // as finished.
            if (!버전비교.새것인가(현재버전, 기록.목표버전))
            {
                정리();
                Logger.Instance.Info($"업데이트 완료: {기록.목표버전}");
                return null;
            }
            Logger.Instance.Warning($"업데이트가 끝나지 않았습니다: 목표 {기록.목표버전}, 지금 {현재버전}");
            return $"지난번 업데이트(v{기록.목표버전})가 끝나지 않았습니다.\n\n" +
                   $"지금은 v{현재버전}을 쓰고 있습니다. 설치 중 취소했거나 권한 확인 창에서 허용하지 않았다면 이렇게 됩니다.\n" +
                   "다시 하시려면 [프로그램 정보]에서 [업데이트 확인]을 눌러 주세요.";
        }
        catch (Exception ex)
        {
            Logger.Instance.LogException(ex, "지난 업데이트 점검");
            return null;
        }
    }

    /// <summary>설치가 끝난 뒤 받아 둔 설치 파일을 치운다.</summary>
    public static void 정리()
    {
        try
        {
            if (!Directory.Exists(설치파일받기.기본폴더)) return;
            // The pattern also matches leftover .msi.part files.
            foreach (string 파일 in Directory.GetFiles(설치파일받기.기본폴더, "*.msi*"))
                File.Delete(파일);
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning($"받아 둔 설치 파일을 지우지 못했습니다: {ex.Message}");
        }
    }

    private sealed record 시도기록(string 목표버전, DateTime 시각);
}
