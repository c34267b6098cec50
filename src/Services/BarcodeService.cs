/*
 * Turns label objects into module grids for drawing. 인코딩 sends a QrObject through QR내용, which
 * shapes its text by value kind, and then into QR만들기. A BarcodeObject whose symbology normalises
 * to QRCODE also goes to QR만들기, always at level M with a 4-module margin. Every other
 * BarcodeObject goes to 일차원. 일차원 checks the value before calling the ZXing writer, and each path
 * ends in a 바코드결과 that holds either a grid or an error text. The guidance and check helpers below
 * reuse the same normalising and check-digit code, and QR내용검사 ends by running 인코딩 itself.
 */
using System.Globalization;
using DorvoVex.Models;
using ZXing;
using ZXing.OneD;
using ZXing.QrCode.Internal;

namespace DorvoVex.Services;

/// <summary>바코드·QR을 모듈 격자로 만든 결과. 모듈[x, y]가 true면 검은 칸이다.</summary>
public class 바코드결과
{
    public bool 성공 { get; init; }
    public string 오류 { get; init; } = "";
    public bool[,] 모듈 { get; init; } = new bool[0, 0];
    public int 가로모듈 { get; init; }
    public int 세로모듈 { get; init; }
    /// <summary>막대 아래 사람이 읽는 글 — EAN은 체크디지트까지 붙는다.</summary>
    public string 표시값 { get; init; } = "";
}

/// <summary>ZXing.Net으로 바코드·QR 모듈을 만들고, 입력 안내와 검사 글을 준다(WPF 없음).</summary>
public static class BarcodeService
{
    /// <summary>손 스캐너가 읽는 가장 좁은 모듈 폭(7.5 mil).</summary>
    private const double 최소모듈mm = 0.19;

    /// <summary>바코드 개체의 QR_CODE가 쓰는 조용한 여백(QR 규격 4모듈).</summary>
    private const int QR여백 = 4;

    /// <summary>"Code128"과 "CODE_128"을 같은 이름으로 본다.</summary>
    private static string 종류(string 심볼로지) => 심볼로지.Replace("_", "").ToUpperInvariant();

    private static string 이름(string 종류) => 종류 switch
    {
        "CODE128" => "CODE 128", "CODE39" => "CODE 39", "EAN13" => "EAN-13", "EAN8" => "EAN-8", _ => 종류
    };

    /// <summary>
    /// A failure result keeps 성공 false and the empty 0×0 grid, so callers must test 성공 before
    /// reading 모듈.
    /// </summary>
    private static 바코드결과 실패(string 오류) => new() { 오류 = 오류 };

    /// <summary>바코드·QR 개체를 모듈 격자로 만든다. 연결값이 있으면 개체의 값 대신 쓴다.</summary>
    public static 바코드결과 인코딩(LabelObject 개체, string? 연결값) => 개체 switch
    {
        QrObject 큐알 => QR만들기(QR내용(큐알, 연결값 ?? 큐알.내용), 큐알.오류정정, 큐알.여백모듈),
        BarcodeObject 바코드 when 종류(바코드.심볼로지) == "QRCODE" => QR만들기(연결값 ?? 바코드.값, "M", QR여백),
        BarcodeObject 바코드 => 일차원(종류(바코드.심볼로지), 연결값 ?? 바코드.값, 바코드.여백모듈),
        _ => 실패("바코드를 만들 수 없는 개체입니다.")
    };

    private static 바코드결과 일차원(string 종류, string 값, int 여백)
    {
        if (값.Length == 0) return 실패("값이 비어 있습니다.");
        // Each known kind pairs a writer with its pre-check message. An unknown kind pairs a null
        // writer with a message, so the return below happens before the null writer could be
        // called.
        var (막대만들기, 문제) = 종류 switch
        {
            "CODE128" => ((Func<string, bool[]>)new Code128Writer().encode, 아스키문제(종류, 값)),
            "CODE39" => (new Code39Writer().encode, 아스키문제(종류, 값)),
            "EAN13" => (new EAN13Writer().encode, EAN문제(값, 13)),
            "EAN8" => (new EAN8Writer().encode, EAN문제(값, 8)),
            _ => (null, $"알 수 없는 바코드 종류입니다: {종류}")
        };
        if (문제 != null) return 실패(문제);
        bool[] 막대;
        // An ArgumentException from the writer, for content the pre-checks let through, becomes a
        // failure result that names the symbology.
        try { 막대 = 막대만들기!(값); }
        catch (ArgumentException) { return 실패($"{이름(종류)}로 만들 수 없는 값입니다."); }

        // The margin is added on both ends of a single row. For example, 95 bars with a margin of
        // 10 give 115 columns and 1 row.
        var 모듈 = new bool[막대.Length + 2 * 여백, 1];
        for (int x = 0; x < 막대.Length; x++) 모듈[x + 여백, 0] = 막대[x];
        // The check digit is appended only for the short EAN forms (12 or 7 digits). A full-length
        // value has already passed EAN문제, so it is shown as entered.
        string 표시값 = 종류 is "EAN13" or "EAN8" && 값.Length is 12 or 7 ? 값 + 체크디지트(값) : 값;
        return new 바코드결과 { 성공 = true, 모듈 = 모듈, 가로모듈 = 모듈.GetLength(0), 세로모듈 = 1, 표시값 = 표시값 };
    }

    /// <summary>
    /// Any character above 127 is rejected here with a Korean message, before the writer sees it.
    /// </summary>
    private static string? 아스키문제(string 종류, string 값) =>
        값.Any(글자 => 글자 > 127) ? $"{이름(종류)}에는 영문·숫자·기호만 넣을 수 있습니다(한글 등은 안 됩니다)." : null;

    /// <summary>EAN 값의 문제 — 숫자 아닌 글자, 자릿수, 틀린 체크디지트. 없으면 null.</summary>
    private static string? EAN문제(string 값, int 전체자리)
    {
        string 이름 = 전체자리 == 13 ? "EAN-13" : "EAN-8";
        if (!값.All(char.IsAsciiDigit)) return $"{이름}에는 숫자만 넣을 수 있습니다.";
        if (값.Length != 전체자리 && 값.Length != 전체자리 - 1)
            return $"{이름}은 숫자 {전체자리 - 1}자리(체크디지트 자동) 또는 {전체자리}자리여야 합니다.";
        // A full-length value must end in the digit computed from all the digits before it.
        if (값.Length == 전체자리 && 체크디지트(값[..^1]) != 값[^1] - '0')
            return $"체크디지트가 틀립니다. 마지막 자리는 {체크디지트(값[..^1])}이어야 합니다.";
        return null;
    }

    /// <summary>GS1 체크디지트 — 오른쪽 끝부터 3, 1 가중치를 번갈아 곱한 합을 10의 배수로 채운다.</summary>
    private static int 체크디지트(string 본문)
    {
        int 합 = 0;
        for (int i = 0; i < 본문.Length; i++)
            합 += (본문[본문.Length - 1 - i] - '0') * (i % 2 == 0 ? 3 : 1);
        // The final % 10 turns a sum that is already a multiple of 10 into 0 rather than 10.
        // Example: for 590123412345 the weighted sum is 83, so the check digit is (10 − 3) % 10 =
        // 7.
        return (10 - 합 % 10) % 10;
    }

    /// <summary>값 종류에 맞춘 QR 내용 — 전화번호는 tel: 주소, vCard는 vCard 3.0 글.</summary>
    private static string QR내용(QrObject 개체, string 내용) => 개체.값종류 switch
    {
        "전화번호" => "tel:" + string.Concat(내용.Where(글자 => !char.IsWhiteSpace(글자))),
        "vCard" => string.Join("\r\n", new[]
        {
            "BEGIN:VCARD", "VERSION:3.0", "N:" + vCard글(개체.이름), "FN:" + vCard글(개체.이름),
            개체.회사.Length > 0 ? "ORG:" + vCard글(개체.회사) : null,
            개체.전화.Length > 0 ? "TEL:" + vCard글(개체.전화) : null,
            개체.이메일.Length > 0 ? "EMAIL:" + vCard글(개체.이메일) : null,
            "END:VCARD"
        }.Where(줄 => 줄 != null)),
        _ => 내용
    };

    /// <summary>
    /// Backslashes are escaped first, so the backslashes added for commas, semicolons and newlines
    /// are not doubled. CR is dropped and LF becomes the two characters \n.
    /// </summary>
    private static string vCard글(string 글) =>
        글.Trim().Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\n", "\\n").Replace("\r", "");

    private static 바코드결과 QR만들기(string 내용, string 오류정정, int 여백)
    {
        // Content made only of whitespace fails, but non-empty content is encoded untrimmed.
        if (내용.Trim().Length == 0) return 실패("내용이 비어 있습니다.");
        var 수준 = 오류정정 switch
        {
            "L" => ErrorCorrectionLevel.L, "Q" => ErrorCorrectionLevel.Q, "H" => ErrorCorrectionLevel.H, _ => ErrorCorrectionLevel.M
        };
        ByteMatrix 격자;
        try
        {
            // The UTF-8 character-set hint lets Hangul and other non-Latin text be stored as
            // bytes.
            격자 = Encoder.encode(내용, 수준,
                new Dictionary<EncodeHintType, object> { [EncodeHintType.CHARACTER_SET] = "UTF-8" }).Matrix;
        }
        catch (WriterException) { return 실패("내용이 너무 길어 QR코드에 담을 수 없습니다."); }

        // The quiet zone surrounds all four sides. For example, a 21×21 matrix with a margin of 4
        // becomes 29×29, and a matrix cell of 1 marks a dark module.
        var 모듈 = new bool[격자.Width + 2 * 여백, 격자.Height + 2 * 여백];
        for (int y = 0; y < 격자.Height; y++)
            for (int x = 0; x < 격자.Width; x++)
                모듈[x + 여백, y + 여백] = 격자[x, y] == 1;
        return new 바코드결과
        {
            성공 = true, 모듈 = 모듈, 가로모듈 = 모듈.GetLength(0), 세로모듈 = 모듈.GetLength(1), 표시값 = 내용
        };
    }

    /// <summary>심볼로지가 받는 값을 한 줄로 알려 준다.</summary>
    public static string 바코드입력안내(string 심볼로지) => 종류(심볼로지) switch
    {
        "CODE128" => "영문·숫자·기호를 길이 제한 없이 넣을 수 있습니다.",
        "CODE39" => "영문·숫자·기호를 80자까지 넣을 수 있습니다(대문자·숫자가 가장 짧게 찍힙니다).",
        "EAN13" => "숫자 12자리를 넣으면 체크디지트가 붙고, 13자리면 마지막 자리를 검사합니다.",
        "EAN8" => "숫자 7자리를 넣으면 체크디지트가 붙고, 8자리면 마지막 자리를 검사합니다.",
        "QRCODE" => "한글을 포함한 글을 넣을 수 있습니다.",
        _ => ""
    };

    /// <summary>EAN 값에 붙을 체크디지트, 또는 다 넣은 값의 체크디지트가 맞는지. 다른 심볼로지는 "".</summary>
    public static string 체크디지트안내(string 심볼로지, string 값)
    {
        int 전체자리 = 종류(심볼로지) switch { "EAN13" => 13, "EAN8" => 8, _ => 0 };
        // Non-EAN symbologies and values with any non-digit give no hint at all. For those values
        // the error comes from EAN문제 at encode time.
        if (전체자리 == 0 || !값.All(char.IsAsciiDigit)) return "";
        if (값.Length == 전체자리 - 1) return $"체크디지트 {체크디지트(값)}이(가) 붙습니다.";
        if (값.Length != 전체자리) return "";
        int 맞는값 = 체크디지트(값[..^1]);
        return 맞는값 == 값[^1] - '0'
            ? $"체크디지트 {맞는값}이(가) 맞습니다."
            : $"체크디지트가 틀립니다. 마지막 자리는 {맞는값}이어야 합니다.";
    }

    /// <summary>모듈 한 칸이 너무 좁아 찍히거나 읽히지 않을 때의 경고. 괜찮으면 "".</summary>
    public static string 판독성경고(double 너비mm, int 가로모듈)
    {
        // The guard avoids dividing by zero when no grid has been built.
        if (가로모듈 <= 0) return "";
        double 모듈폭 = 너비mm / 가로모듈;
        if (모듈폭 >= 최소모듈mm) return "";
        // Example: 15 mm over 95 modules is 0.158 mm, below 0.19 mm, so the suggested width is
        // ceiling(95 × 0.19 = 18.05) = 19 mm.
        return string.Create(CultureInfo.InvariantCulture,
            $"모듈 폭이 {모듈폭:0.00}mm로 좁아 스캐너가 못 읽을 수 있습니다. 너비를 {Math.Ceiling(가로모듈 * 최소모듈mm)}mm 이상으로 늘려 주세요.");
    }

    /// <summary>QR 값 종류별로 넣을 내용을 알려 준다.</summary>
    public static string QR입력안내(string 값종류) => 값종류 switch
    {
        "텍스트" => "한글·영문·숫자 등 아무 글이나 넣을 수 있습니다.",
        "URL" => "웹 주소를 넣습니다. 예: https://example.com",
        "전화번호" => "숫자와 - 로 전화번호를 넣습니다. 스캔하면 전화 걸기로 열립니다.",
        _ => ""
    };

    /// <summary>QR 내용의 문제를 한 문장으로 준다. 문제가 없으면 "".</summary>
    public static string QR내용검사(QrObject 개체)
    {
        string 내용 = 개체.내용.Trim();
        // A vCard is built from the name, company, phone and email fields, so the 내용 text is not
        // checked for it.
        if (개체.값종류 == "vCard")
        {
            if (개체.이름.Trim().Length == 0 && 개체.전화.Trim().Length == 0)
                return "vCard에는 이름이나 전화번호 가운데 하나는 있어야 합니다.";
        }
        else if (내용.Length == 0) return "내용이 비어 있습니다.";
        else if (개체.값종류 == "URL"
            && !(Uri.TryCreate(내용.Contains("://") ? 내용 : "http://" + 내용, UriKind.Absolute, out var 주소)
                 && 주소.Host.Contains('.')))
            return "웹 주소 모양이 아닙니다.";
        else if (개체.값종류 == "전화번호" && !내용.All(글자 => char.IsAsciiDigit(글자) || "+-() ".Contains(글자)))
            return "전화번호에는 숫자와 + - ( ) 만 넣을 수 있습니다.";
        // Encoding last catches content that is too long to fit in a QR code, which the text
        // checks above cannot see.
        var 결과 = 인코딩(개체, null);
        return 결과.성공 ? "" : 결과.오류;
    }
}
