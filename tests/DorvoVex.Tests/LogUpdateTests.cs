/*
 * Checks log-line format, expiry-date arithmetic, version parsing and ordering, and the update
 * check and download against a local server script. It also checks the leftover-attempt record
 * handling after an install.
 */
using System.Net.Http;
using DorvoVex.Logging;
using DorvoVex.Services;
using DorvoVex.Services.업데이트;
using Xunit;

namespace DorvoVex.Tests;

public class LogUpdateTests
{
    /// <summary>
    /// One HttpClient is shared by every test.
    /// </summary>
    private static readonly HttpClient 통신 = new();

    [Fact]
    public void 로그_수준과_분류를_한줄로()
    {
        Logger.Instance.Warning("경고 시험");
        Logger.Instance.LogException(new InvalidOperationException("펑"), "시험분류");

        // Reads every .log file in the folder, so the lines are found whichever file they went to.
        string 글 = string.Concat(Directory.GetFiles(Logger.로그폴더, "*.log").Select(File.ReadAllText));
        Assert.Contains("[Warning] 경고 시험", 글);
        Assert.Contains("[Error] [시험분류] System.InvalidOperationException: 펑", 글);
    }

    [Fact]
    public void 사용기한_지남_오늘_남음_없음()
    {
        var 끝 = new DateTime(2030, 5, 10);
        // The whole end day still counts as in time, and expiry starts the next day. A null end
        // means no limit.
        Assert.True(사용기한.지났는가(끝, new DateTime(2030, 5, 11)));
        Assert.False(사용기한.지났는가(끝, new DateTime(2030, 5, 10, 23, 59, 0)));
        Assert.False(사용기한.지났는가(끝, new DateTime(2030, 5, 1)));
        Assert.False(사용기한.지났는가(null, DateTime.MaxValue));
        Assert.Equal(0, 사용기한.남은날수(끝, new DateTime(2030, 5, 10, 8, 0, 0)));
        // From May 1 to May 10 is 9 days. The same day is 0, and no limit gives null.
        Assert.Equal(9, 사용기한.남은날수(끝, new DateTime(2030, 5, 1)));
        Assert.Null(사용기한.남은날수(null, DateTime.Today));
    }

    [Fact]
    public void 버전비교_꼬리_빌드표식_못읽는이름()
    {
        Assert.Equal(1, 버전비교.비교("1.0", "1.0-rc1"));
        // The text after the numbers is not compared numerically, so rc10 sorts before rc2.
        Assert.Equal(-1, 버전비교.비교("1.0-rc10", "1.0-rc2"));
        // A leading "v", a "+build" tail and a trailing ".0" do not affect equality.
        Assert.Equal(0, 버전비교.비교("v1.4.47+abc", "1.4.47.0+def"));
        Assert.True(버전비교.읽기("1.2-beta+abc", out var 숫자, out var 꼬리));
        Assert.Equal(new[] { 1, 2 }, 숫자);
        Assert.Equal("beta", 꼬리);
        Assert.True(버전비교.새것인가("2.0.0", "2.0.1"));
        // 2.0 equals 2.0.0, so it is not newer.
        Assert.False(버전비교.새것인가("2.0.0", "2.0"));
        // Unreadable names are never reported as newer, while 비교 throws on them.
        foreach (string 못읽음 in new[] { "", "vv1.0", "1..2", "1.2.3.4.5", "1.-2", "abc" })
            Assert.False(버전비교.새것인가("1.0", 못읽음));
        Assert.Throws<ArgumentException>(() => 버전비교.비교("1.0", "x"));
    }

    [Fact]
    public async Task 업데이트_확인하고_받기_대역서버()
    {
        // The server folder holds two installers. The check reports the higher one, 2.1.0, with
        // its 300000-byte size.
        string 서버폴더 = Directory.CreateTempSubdirectory("DorvoVexUpd").FullName;
        File.WriteAllBytes(Path.Combine(서버폴더, "DorvoVex-Setup-1.9.0.msi"), new byte[10]);
        File.WriteAllBytes(Path.Combine(서버폴더, "DorvoVex-Setup-2.1.0.msi"), Enumerable.Range(0, 300_000).Select(i => (byte)i).ToArray());
        string 저장폴더 = Directory.CreateTempSubdirectory("DorvoVexGot").FullName;
        var 받기 = new 설치파일받기(통신, 저장폴더);

        using (var 서버 = new 대역서버("update-server/server.py", 서버폴더))
        {
            AppSettings.Current.업데이트주소 = $"http://127.0.0.1:{서버.포트}/latest.json";
            var 정보 = await 업데이트확인.확인(통신, "2.0.0", default);
            Assert.NotNull(정보);
            Assert.Equal("2.1.0", 정보.버전);
            Assert.Equal(300_000, 정보.크기);
            // When the running version is already the latest, the check returns null.
            Assert.Null(await 업데이트확인.확인(통신, "2.1.0", default));

            // The file is plain bytes, so the signature check is turned off.
            string 파일 = await 받기.받기(정보, null, default, 서명검사함: false);
            Assert.EndsWith("-Setup-2.1.0.msi", 파일);
            Assert.Equal(300_000, new FileInfo(파일).Length);

            // A wrong hash or size throws 업데이트실패 and leaves nothing in the save folder.
            await Assert.ThrowsAsync<업데이트실패>(() => 받기.받기(정보 with { 해시 = new string('0', 64) }, null, default, false));
            Assert.Empty(Directory.GetFiles(저장폴더));
            await Assert.ThrowsAsync<업데이트실패>(() => 받기.받기(정보 with { 크기 = 정보.크기 + 1 }, null, default, false));
            Assert.Empty(Directory.GetFiles(저장폴더));
        }

        // Once the using block has stopped the server, the check fails with a connection message.
        var 실패 = await Assert.ThrowsAsync<업데이트실패>(() => 업데이트확인.확인(통신, "2.0.0", default));
        Assert.Contains("연결하지 못했습니다", 실패.Message);
    }

    [Fact]
    public void 지난시도점검_끝나지않음_끝남()
    {
        // 기본폴더는 LocalApplicationData 아래라 리눅스에서만(XDG_DATA_HOME) 임시 폴더로 돌릴 수 있다.
        string 폴더 = 설치파일받기.기본폴더;
        if (!폴더.StartsWith(임시프로필.폴더)) return;
        Directory.CreateDirectory(폴더);
        string 기록 = Path.Combine(폴더, "attempt.json");
        string 받은파일 = Path.Combine(폴더, "DorvoVex-Setup-2.1.0.msi");

        // With no attempt record, there is nothing to report.
        Assert.Null(업데이트설치.지난시도점검("2.0.0"));

        // A record for 2.1.0 while 2.0.0 is running means the install did not finish. The message
        // names v2.1.0, the record is removed and the installer is kept.
        File.WriteAllText(기록, "{\"목표버전\":\"2.1.0\",\"시각\":\"2030-01-01T00:00:00\"}");
        File.WriteAllText(받은파일, "msi");
        Assert.Contains("v2.1.0", 업데이트설치.지난시도점검("2.0.0"));
        Assert.False(File.Exists(기록));
        Assert.True(File.Exists(받은파일));

        // When the running version matches the target, the install finished. It reports nothing
        // and deletes the installer.
        File.WriteAllText(기록, "{\"목표버전\":\"2.1.0\",\"시각\":\"2030-01-01T00:00:00\"}");
        Assert.Null(업데이트설치.지난시도점검("2.1.0"));
        Assert.False(File.Exists(받은파일));
    }
}
