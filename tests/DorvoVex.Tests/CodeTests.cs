/*
 * Checks barcode, serial-number and postal-code services through their outputs: module grids and
 * widths, display text, error messages and numbering sequences. Linear-barcode widths in these
 * asserts include 20 quiet-zone modules.
 */
using DorvoVex.Models;
using DorvoVex.Services;
using Xunit;

namespace DorvoVex.Tests;

public class CodeTests
{
    [Fact]
    public void 기본_바코드개체는_Code128로_그려진다()
    {
        // "ALBELIX": start + 7 글자 + check 각 11모듈, stop 13모듈 = 112, 양쪽 여백 10씩.
        var 결과 = BarcodeService.인코딩(new BarcodeObject(), null);
        Assert.True(결과.성공);
        // Linear codes have a single row, and the width is 112 + 20 = 132.
        Assert.Equal((132, 1), (결과.가로모듈, 결과.세로모듈));
        // Column 9 is the last quiet-zone module and column 10 is the first dark module of the
        // start character.
        Assert.False(결과.모듈[9, 0]);
        Assert.True(결과.모듈[10, 0]);
        Assert.Equal("ALBELIX", 결과.표시값);
        var 연결 = BarcodeService.인코딩(new BarcodeObject { 심볼로지 = "CODE_128" }, "A1");
        // The second argument supplies the value. "A1" takes 4 symbols of 11 modules (start, A, 1,
        // check) plus a 13-module stop plus 20, which makes 77.
        Assert.Equal(("A1", 20 + 11 * 4 + 13), (연결.표시값, 연결.가로모듈));
    }

    [Fact]
    public void EAN_체크디지트와_거부사유()
    {
        var 열둘 = BarcodeService.인코딩(new BarcodeObject { 심볼로지 = "EAN_13", 값 = "590123412345" }, null);
        // Twelve digits get the check digit appended. Weighted sum 5+27+0+3+2+9+4+3+2+9+4+15 = 83,
        // so the check digit is 90 - 83 = 7. Width is 95 + 20.
        Assert.Equal(("5901234123457", 95 + 20), (열둘.표시값, 열둘.가로모듈));
        Assert.Contains("7", BarcodeService.체크디지트안내("EAN_13", "590123412345"));
        Assert.DoesNotContain("틀립니다", BarcodeService.체크디지트안내("EAN_13", "5901234123457"));

        // Thirteen digits with a wrong last digit are refused rather than corrected. CODE_128 has
        // no check-digit advice, so it gets an empty string.
        var 틀림 = BarcodeService.인코딩(new BarcodeObject { 심볼로지 = "EAN_13", 값 = "5901234123458" }, null);
        Assert.False(틀림.성공);
        Assert.Contains("틀립니다", 틀림.오류);
        Assert.Contains("틀립니다", BarcodeService.체크디지트안내("EAN_13", "5901234123458"));
        Assert.Equal("", BarcodeService.체크디지트안내("CODE_128", "5901234123458"));

        // EAN_8 rejects letters and too few digits. Seven digits give 67 + 20 = 87 modules.
        var 글자 = BarcodeService.인코딩(new BarcodeObject { 심볼로지 = "EAN_8", 값 = "12A4567" }, null);
        Assert.False(글자.성공);
        Assert.Contains("숫자만", 글자.오류);
        Assert.False(BarcodeService.인코딩(new BarcodeObject { 심볼로지 = "EAN_8", 값 = "12345" }, null).성공);
        Assert.Equal(67 + 20, BarcodeService.인코딩(new BarcodeObject { 심볼로지 = "EAN_8", 값 = "9638507" }, null).가로모듈);
        // CODE_39 refuses Hangul, and an empty value fails for the default symbology.
        Assert.False(BarcodeService.인코딩(new BarcodeObject { 심볼로지 = "CODE_39", 값 = "가나" }, null).성공);
        Assert.False(BarcodeService.인코딩(new BarcodeObject { 값 = "" }, null).성공);
    }

    [Fact]
    public void QR_vCard와_한글이_만들어지고_내용검사가_문제를_짚는다()
    {
        // The vCard text uses CRLF line breaks, and the comma in ORG is escaped as "\,".
        var 명함 = new QrObject { 값종류 = "vCard", 이름 = "홍길동", 전화 = "010-1234-5678", 회사 = "가나, 다라" };
        var 결과 = BarcodeService.인코딩(명함, null);
        Assert.True(결과.성공);
        Assert.Equal(결과.가로모듈, 결과.세로모듈);
        Assert.StartsWith("BEGIN:VCARD\r\nVERSION:3.0\r\nN:홍길동", 결과.표시값);
        Assert.Contains("ORG:가나\\, 다라", 결과.표시값);
        // The grid has 4 light quiet-zone modules on each side, so (4,4) is the first dark finder
        // module.
        Assert.False(결과.모듈[3, 3]);
        Assert.True(결과.모듈[4, 4]);
        Assert.Equal("", BarcodeService.QR내용검사(명함));

        // Long Hangul text at the highest error correction level still encodes.
        var 한글 = BarcodeService.인코딩(new QrObject { 내용 = "서울특별시 중구 세종대로 110", 오류정정 = "H" }, null);
        Assert.True(한글.성공);
        // The phone type strips the spaces and prefixes the number with "tel:".
        Assert.Equal("tel:0212345678",
            BarcodeService.인코딩(new QrObject { 값종류 = "전화번호", 내용 = "02 1234 5678" }, null).표시값);

        // An empty QR and a vCard with only an email are both flagged. A URL with spaces is
        // flagged, while a bare host with no scheme passes.
        Assert.NotEqual("", BarcodeService.QR내용검사(new QrObject()));
        Assert.NotEqual("", BarcodeService.QR내용검사(new QrObject { 값종류 = "vCard", 이메일 = "a@b.kr" }));
        Assert.NotEqual("", BarcodeService.QR내용검사(new QrObject { 값종류 = "URL", 내용 = "주소 아님" }));
        Assert.Equal("", BarcodeService.QR내용검사(new QrObject { 값종류 = "URL", 내용 = "www.example.com" }));
        Assert.NotEqual("", BarcodeService.QR내용검사(new QrObject { 값종류 = "전화번호", 내용 = "010-ABCD" }));
        // 3000 Hangul characters are over capacity, and the message reports the text as too long.
        Assert.Contains("너무 길어", BarcodeService.QR내용검사(new QrObject { 내용 = new string('가', 3000) }));
    }

    [Fact]
    public void 판독성경고는_좁은_모듈만()
    {
        // 50 over 132 modules draws no warning. 20 over the same count draws a warning naming
        // 26mm.
        Assert.Equal("", BarcodeService.판독성경고(50, 132));
        Assert.Contains("26mm", BarcodeService.판독성경고(20, 132));
    }

    [Fact]
    public void 일련번호_채움_패턴_반복_최대값()
    {
        // Index i gives 7 + 2·i, padded to 4 digits, so index 2 gives 11 and then "0011". With
        // this object, both {0} and {1} come out as the padded number.
        var 번호 = new SerialObject { 시작값 = 7, 증가값 = 2, 자릿수 = 4, 앞자리0채우기 = true, 형식패턴 = "A-{0}" };
        Assert.Equal("A-0007", SerialService.번호만들기(번호, 0));
        Assert.Equal("A-0011", SerialService.번호만들기(번호, 2));
        번호.형식패턴 = "{1}";
        Assert.Equal("0007", SerialService.번호만들기(번호, 0));

        var 반복 = new SerialObject { 반복횟수 = 3 };
        // 반복횟수 3 repeats each value three times. 최대값 3 wraps back to the start after 3.
        Assert.Equal(new long[] { 1, 1, 1, 2 }, Enumerable.Range(0, 4).Select(i => SerialService.값계산(반복, i)));
        var 돌기 = new SerialObject { 최대값 = 3 };
        Assert.Equal(new long[] { 1, 2, 3, 1, 2 }, Enumerable.Range(0, 5).Select(i => SerialService.값계산(돌기, i)));
    }

    [Fact]
    public void 순번계산_전체_페이지별_선택칸들()
    {
        // "전체" and "전체 라벨" give the same count, and "페이지별" gives a different one. Two selected
        // cells give -1, while a single selected cell leaves the count unchanged.
        var 문맥 = new 출력문맥(1, 5, 4, 21, 1);
        Assert.Equal(25, SerialService.순번계산("전체", 문맥));
        Assert.Equal(25, SerialService.순번계산("전체 라벨", 문맥));
        Assert.Equal(4, SerialService.순번계산("페이지별", 문맥));
        Assert.Equal(-1, SerialService.순번계산("전체", 문맥 with { 선택칸들 = [1, 2] }));
        Assert.Equal(25, SerialService.순번계산("전체", 문맥 with { 선택칸들 = [5] }));
    }

    [Fact]
    public void 우편_숫자_체크숫자_거부()
    {
        // Keeps only the digits, in order.
        Assert.Equal("06236", PostalService.숫자만("우 06236-가"));
        // 006236: 합 17 → 체크숫자 3. 끝자리부터 6,3,2,6,0,0 (24모듈씩) 다음 3의 마지막 막대가 21모듈에서 끝난다.
        var 막대 = PostalService.막대만들기("06236");
        Assert.True(막대.성공);
        // 28 bars in 165 modules, with 3 as the check digit from the comment above.
        Assert.Equal((3, 28, 165), (막대.체크숫자, 막대.막대목록.Count, 막대.총모듈));
        Assert.Equal((0, 1), 막대.막대목록[0]);
        Assert.Equal(49.5, PostalService.규격너비mm("06236"), 6);
        // Seven digits and letters are both refused.
        Assert.False(PostalService.막대만들기("1234567").성공);
        Assert.False(PostalService.막대만들기("12a").성공);
    }
}
