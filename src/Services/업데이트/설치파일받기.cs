#nullable enable

using System.IO;
using System.Net.Http;
using System.Security.Cryptography;

namespace DorvoVex.Services.업데이트;

/// <summary>
/// 설치 파일(MSI)을 받아 알려 준 크기·SHA-256·서명을 확인한 뒤 제자리에 둔다.
/// SHA-256은 모든 바이트를 다시 읽어야 하므로 받기가 끝난 뒤 한 번만 계산한다.
/// 정해진 시간 동안 데이터가 한 조각도 오지 않으면 받기를 멈춘다.
/// </summary>
public sealed class 설치파일받기
{
    /// <summary>데이터가 이만큼 오지 않으면 받기를 멈추는 기본 한도.</summary>
    public static readonly TimeSpan 기본정체한도 = TimeSpan.FromSeconds(30);

    private readonly HttpClient _통신;
    private readonly string _폴더;
    private readonly TimeSpan _정체한도;

    /// <param name="통신">서버에 연결할 때 쓰는 HttpClient.</param>
    /// <param name="저장폴더">없으면 %LocalAppData%\DorvoVex\update.</param>
    /// <param name="정체한도">데이터 없이 기다릴 가장 긴 시간. 없으면 기본정체한도.</param>
    public 설치파일받기(HttpClient 통신, string? 저장폴더 = null, TimeSpan? 정체한도 = null)
    {
        _통신 = 통신;
        _폴더 = 저장폴더 ?? 기본폴더;
        _정체한도 = 정체한도 ?? 기본정체한도;
    }

    /// <summary>받은 설치 파일을 두는 폴더(%LocalAppData%\DorvoVex\update).</summary>
    public static string 기본폴더 =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                     "DorvoVex", "update");

    /// <param name="진행">(받은 바이트, 전체 바이트)를 알린다.</param>
    /// <param name="서명검사함">false면 서명 검사를 건너뛴다.</param>
    /// <returns>확인을 마친 설치 파일의 위치.</returns>
    /// <exception cref="업데이트실패">받거나 확인하지 못했을 때.</exception>
    public async Task<string> 받기(업데이트정보 정보, IProgress<(long, long)>? 진행, CancellationToken 취소,
                               bool 서명검사함 = true)
    {
        Directory.CreateDirectory(_폴더);
        // The version is stripped to ASCII letters, digits, '-' and '.', so it cannot add path
        // separators to the file name.
        string 최종 = Path.Combine(_폴더, $"AlbelixLabelV2-Setup-{안전한이름(정보.버전)}.msi");
        string 임시 = 최종 + ".part";
        // Leftovers from an earlier attempt are removed first, so a stale file is never taken as
        // already verified.
        File.Delete(임시);
        File.Delete(최종);
        try
        {
            await 내려받기(정보, 임시, 진행, 취소);
            string 해시 = await 해시계산(임시, 취소);
            if (!string.Equals(해시, 정보.해시, StringComparison.OrdinalIgnoreCase))
                throw new 업데이트실패("받은 파일이 손상되었거나 달라서 설치하지 않았습니다. 잠시 뒤 다시 시도해 주세요.");
            if (서명검사함)
            {
                string 문제 = 서명검사.검사(임시);
                if (문제.Length > 0) throw new 업데이트실패($"{문제} 설치하지 않았습니다.");
            }
            // The final name appears only after the size, hash and signature checks pass; failed
            // downloads stay as .part and get deleted.
            File.Move(임시, 최종);
            return 최종;
        }
        catch
        {
            // Any failure, including cancellation, removes the partial file before rethrowing.
            File.Delete(임시);
            throw;
        }
    }

    private async Task 내려받기(업데이트정보 정보, string 저장경로, IProgress<(long, long)>? 진행, CancellationToken 취소)
    {
        try
        {
            // ResponseHeadersRead lets the body be streamed instead of buffered in memory.
            using var 응답 = await _통신.GetAsync(정보.받을주소,
                                              HttpCompletionOption.ResponseHeadersRead, 취소);
            if (!응답.IsSuccessStatusCode)
                throw new 업데이트실패($"설치 파일을 받지 못했습니다(HTTP {(int)응답.StatusCode}).");

            await using Stream 입력 = await 응답.Content.ReadAsStreamAsync(취소);
            await using var 출력 = new FileStream(저장경로, FileMode.Create, FileAccess.Write,
                                                 FileShare.None, 81920, FileOptions.Asynchronous);
            var 조각 = new byte[81920];
            long 받음 = 0;
            while (true)
            {
                // A fresh linked timer is made for each read, so the limit bounds the gap between
                // chunks, not the whole download.
                using var 정체 = CancellationTokenSource.CreateLinkedTokenSource(취소);
                정체.CancelAfter(_정체한도);
                int 길이;
                // A cancel that is not the caller's own comes from the stall timer and becomes a
                // stall failure; the caller's cancel passes through unchanged.
                try { 길이 = await 입력.ReadAsync(조각, 정체.Token); }
                catch (OperationCanceledException) when (!취소.IsCancellationRequested)
                {
                    throw new 업데이트실패("30초 동안 데이터가 오지 않아 중단했습니다. 인터넷 연결을 확인하고 다시 시도해 주세요.");
                }
                if (길이 == 0) break;
                받음 += 길이;
                // Stops as soon as the stream passes the announced size, before the extra bytes
                // are written.
                if (받음 > 정보.크기) throw new 업데이트실패("받는 파일이 알려 준 크기보다 커서 중단했습니다.");
                await 출력.WriteAsync(조각.AsMemory(0, 길이), 취소);
                진행?.Report((받음, 정보.크기));
            }
            // A short stream is rejected here, before any hash is computed.
            if (받음 != 정보.크기) throw new 업데이트실패("파일을 끝까지 받지 못했습니다. 다시 시도해 주세요.");
        }
        catch (HttpRequestException)
        {
            throw new 업데이트실패("업데이트 서버에 연결하지 못했습니다. 인터넷 연결을 확인해 주세요.");
        }
        catch (IOException ex) when (ex.InnerException is System.Net.Sockets.SocketException)
        {
            throw new 업데이트실패("받는 중에 연결이 끊어졌습니다. 다시 시도해 주세요.");
        }
    }

    private static async Task<string> 해시계산(string 경로, CancellationToken 취소)
    {
        await using Stream 파일 = File.OpenRead(경로);
        byte[] 해시값 = await SHA256.HashDataAsync(파일, 취소);
        // Lowercase hex; the comparison with the server value ignores case.
        return Convert.ToHexStringLower(해시값);
    }

    private static string 안전한이름(string 버전) =>
        new(버전.Where(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.').ToArray());
}
