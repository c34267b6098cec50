/*
 * Runs the address search and settings tests against a temporary profile and a local Python stub
 * server. A module initializer sends the settings, log and XDG data paths into one temp folder
 * before any test runs. 대역서버 picks a free loopback port, starts the stub script with it and waits
 * until the port accepts connections. It kills the process on dispose, which lets the search test
 * check the disconnected case afterwards. Both tests change the shared AppSettings.Current, and
 * the settings test sets its flag back at the end.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using DorvoVex.Logging;
using DorvoVex.Services;
using Xunit;

namespace DorvoVex.Tests;

/// <summary>설정·로그·받은 업데이트가 실제 사용자 폴더에 쓰이지 않게 임시 폴더로 돌린다.</summary>
internal static class 임시프로필
{
    /// <summary>
    /// Created once per test run, so each run gets a new folder under the system temp directory.
    /// </summary>
    public static readonly string 폴더 = Directory.CreateTempSubdirectory("DorvoVexTests").FullName;

    [ModuleInitializer]
    internal static void 돌리기()
    {
        // 리눅스에서 LocalApplicationData(설치파일받기.기본폴더)는 XDG_DATA_HOME을 따른다.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", 폴더);
        Logger.로그폴더 = Path.Combine(폴더, "logs");
        AppSettings.파일경로 = Path.Combine(폴더, "settings.json");
    }
}

/// <summary>stubs/의 대역 서버를 127.0.0.1의 빈 포트에 띄운다.</summary>
internal sealed class 대역서버 : IDisposable
{
    private readonly Process _프로세스;
    public int 포트 { get; }

    public 대역서버(string 스크립트, params string[] 인자)
    {
        // Binding port 0 lets the OS choose a free port; the listener is then stopped so the stub
        // can bind that port.
        var 듣기 = new TcpListener(IPAddress.Loopback, 0);
        듣기.Start();
        포트 = ((IPEndPoint)듣기.LocalEndpoint).Port;
        듣기.Stop();

        string 폴더 = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(폴더, "stubs"))) 폴더 = Path.GetDirectoryName(폴더)!;
        var 시작 = new ProcessStartInfo("python3") { UseShellExecute = false };
        foreach (string 인자하나 in new[] { Path.Combine(폴더, "stubs", 스크립트), 포트.ToString() }.Concat(인자))
            시작.ArgumentList.Add(인자하나);
        _프로세스 = Process.Start(시작)!;
        for (int 번 = 0; ; 번++)
        {
            // Up to 101 connection attempts with 100 ms pauses between them; once the filter is
            // false, the last SocketException escapes and fails the test.
            try { using var 접속 = new TcpClient("127.0.0.1", 포트); return; }
            catch (SocketException) when (번 < 100) { Thread.Sleep(100); }
        }
    }

    public void Dispose()
    {
        _프로세스.Kill();
        // Waiting for the exit means the port is closed before the next request runs.
        _프로세스.WaitForExit();
    }
}

public class SettingsAddressTests
{
    [Fact]
    public async Task 주소검색_대역서버_찾음_없음_키없음_끊김()
    {
        var 설정 = AppSettings.Current;
        using (var 서버 = new 대역서버("address-api/server.py"))
        {
            설정.주소검색주소 = $"http://127.0.0.1:{서버.포트}/addrlink/addrLinkApi.do";
            설정.주소키 = new("시험키", "");

            var 찾음 = await AddressService.검색("종로구 세종대로");
            Assert.Equal("", 찾음.알림);
            Assert.Equal(2, 찾음.목록.Count);
            Assert.Equal(new AddressService.주소("03171", "서울특별시 종로구 세종대로 209 (세종로)",
                "서울특별시 종로구 세종로 77-6", "209, Sejong-daero, Jongno-gu, Seoul"), 찾음.목록[0]);
            Assert.All(찾음.목록, 주 => Assert.DoesNotContain("", new[] { 주.우편번호, 주.도로명, 주.지번, 주.영문 }));

            var 없음 = await AddressService.검색("없는동네 999");
            Assert.Empty(없음.목록);
            Assert.Equal("", 없음.알림);

            var 빈검색어 = await AddressService.검색("  ");
            Assert.Empty(빈검색어.목록);
            Assert.Equal("", 빈검색어.알림);

            설정.주소키 = new("", "");
            var 키없음 = await AddressService.검색("세종대로");
            Assert.Empty(키없음.목록);
            Assert.Contains("승인되지 않은 KEY", 키없음.알림);
        }

        // The server has been disposed by now, so this request finds nothing listening.
        var 끊김 = await AddressService.검색("세종대로");
        Assert.Empty(끊김.목록);
        Assert.Contains("연결하지 못했습니다", 끊김.알림);
    }

    [Fact]
    public void 설정_파일로_저장하고_다시읽기()
    {
        var 설정 = AppSettings.Current;
        설정.켤때용지선택 = false;
        설정.주소키 = new("도로명키", "인증키");
        AppSettings.저장();

        var 읽음 = AppSettings.읽기();
        Assert.False(읽음.켤때용지선택);
        Assert.Equal(new 주소키("도로명키", "인증키"), 읽음.주소키);
        Assert.Contains("\"켤때용지선택\": false", File.ReadAllText(AppSettings.파일경로));

        // 못 읽는 파일은 기본값으로 돌아간다.
        File.WriteAllText(AppSettings.파일경로, "{깨짐");
        Assert.True(AppSettings.읽기().켤때용지선택);
        // Puts the shared Current back, because other tests read the same instance.
        설정.켤때용지선택 = true;
    }
}
