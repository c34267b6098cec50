using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace DorvoVex.Services.업데이트;

/// <summary>
/// 받아 둔 설치 파일이 올바른 서명을 달았는지, 그 서명자가 허용 목록에 있는지 본다.
/// 서명 확인은 화면 없이 WinVerifyTrust에 맡기고, 서명자 이름은 서명에 든 인증서에서 꺼낸다.
/// </summary>
public static class 서명검사
{
    /// <summary>서명자 이름이 이 가운데 하나와 같아야 한다.</summary>
    public static readonly string[] 허용서명자 = { "TALMEZO SOFT SOLUTIONS" };

    /// <summary>
    /// The WinVerifyTrust action that checks a file's Authenticode signature.
    /// </summary>
    private static readonly Guid _일반검증 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    /// <summary>
    /// Values for the WINTRUST_DATA fields: no UI, a file choice, revocation checks over the whole
    /// chain, and a provider flag that checks the chain except its root.
    /// </summary>
    private const uint 화면없음 = 2;
    private const uint 파일로검증 = 1;
    private const uint 사슬전체폐기확인 = 1;
    private const uint 뿌리빼고폐기확인 = 0x80;

    [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern uint WinVerifyTrust(nint 창, [MarshalAs(UnmanagedType.LPStruct)] Guid 동작, ref 검증자료 자료);

    /// <returns>문제가 없으면 빈 글, 있으면 사용자에게 보일 이유.</returns>
    public static string 검사(string 파일경로)
    {
        // Zero means the signature chain verified; any other value is a failure code shown to the
        // user in hex.
        uint 결과 = 윈도우서명확인(파일경로);
        if (결과 != 0) return $"설치 파일의 서명이 올바르지 않습니다(코드 0x{결과:X8}).";

        string 서명자 = 서명자이름(파일경로);
        // The signer name must equal an allowed name, ignoring case.
        if (!허용서명자.Any(이름 => 서명자.Equals(이름, StringComparison.OrdinalIgnoreCase)))
            return "설치 파일의 서명자가 세모네모가 아닙니다.";
        return "";
    }

    private static string 서명자이름(string 파일경로)
    {
        try
        {
            using var 인증서 = new X509Certificate2(X509Certificate.CreateFromSignedFile(파일경로));
            return 인증서.GetNameInfo(X509NameType.SimpleName, false);
        }
        catch (Exception)
        {
            // A file with no readable certificate gives an empty name, which then fails the
            // allow-list check instead of throwing.
            return "";
        }
    }

    private static uint 윈도우서명확인(string 파일경로)
    {
        nint 경로 = Marshal.StringToHGlobalUni(파일경로);
        nint 파일자료 = IntPtr.Zero;
        try
        {
            var 파일 = new 파일정보 { 크기 = (uint)Marshal.SizeOf<파일정보>(), 파일경로 = 경로 };
            // The file info must sit in unmanaged memory because WINTRUST_DATA holds only a
            // pointer to it.
            파일자료 = Marshal.AllocHGlobal(Marshal.SizeOf<파일정보>());
            Marshal.StructureToPtr(파일, 파일자료, false);
            var 자료 = new 검증자료
            {
                크기 = (uint)Marshal.SizeOf<검증자료>(),
                화면선택 = 화면없음,
                폐기확인 = 사슬전체폐기확인,
                자료종류 = 파일로검증,
                파일 = 파일자료,
                제공자옵션 = 뿌리빼고폐기확인
            };
            return WinVerifyTrust(IntPtr.Zero, _일반검증, ref 자료);
        }
        finally
        {
            // Both buffers are freed after the call returns, so WinVerifyTrust may use them only
            // during the call.
            if (파일자료 != IntPtr.Zero) Marshal.FreeHGlobal(파일자료);
            Marshal.FreeHGlobal(경로);
        }
    }

    /// <summary>
    /// Field order and types mirror the native WINTRUST_DATA layout; reordering them breaks the
    /// call.
    /// </summary>
    private struct 검증자료
    {
        public uint 크기;
        public nint 정책자료;
        public nint SIP자료;
        public uint 화면선택;
        public uint 폐기확인;
        public uint 자료종류;
        public nint 파일;
        public uint 상태동작;
        public nint 상태핸들;
        public nint 주소참조;
        public uint 제공자옵션;
        public uint 화면맥락;
        public nint 서명설정;
    }

    /// <summary>
    /// Mirrors the native WINTRUST_FILE_INFO layout.
    /// </summary>
    private struct 파일정보
    {
        public uint 크기;
        public nint 파일경로;
        public nint 파일핸들;
        public nint 알려진주체;
    }
}
