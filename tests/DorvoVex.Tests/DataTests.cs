/*
 * Checks DataSource file reading and DataService value mapping. Input files are written into a
 * temp folder that Dispose deletes. xUnit makes a new instance per test, so each test gets its own
 * folder and provider registration.
 */
using System.Text;
using DorvoVex.Models;
using DorvoVex.Services;
using Xunit;

namespace DorvoVex.Tests;

public class DataTests : IDisposable
{
    private readonly string _폴더 = Directory.CreateTempSubdirectory("dorvovex-data-").FullName;

    /// <summary>
    /// On .NET Core, Encoding.GetEncoding(949) throws unless the code-pages provider is registered
    /// first.
    /// </summary>
    public DataTests() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public void Dispose() => Directory.Delete(_폴더, true);

    private string 파일(string 이름, string 글, Encoding 인코딩)
    {
        var 경로 = Path.Combine(_폴더, 이름);
        File.WriteAllText(경로, 글, 인코딩);
        return 경로;
    }

    [Fact]
    public void CSV_따옴표_쉼표_줄바꿈_빈줄_짧은줄()
    {
        // The file is UTF-8 with a BOM. It has a quoted field holding doubled quotes and a CRLF, a
        // line of empty fields that is dropped, and a short row padded with "".
        var 경로 = 파일("a.csv", "이름,메모,전화\r\n홍길동,\"쉼표, \"\"따옴표\"\"\r\n줄바꿈\",010\r\n,,\r\n김철수\r\n", new UTF8Encoding(true));
        // A CSV has no sheets, so the list is empty.
        Assert.Empty(DataSource.시트목록(경로));
        var 표 = DataSource.읽기(경로, new 읽기옵션());
        Assert.Equal(new[] { "이름", "메모", "전화" }, 표.필드명);
        Assert.Equal(2, 표.행수);
        Assert.Equal(new[] { "홍길동", "쉼표, \"따옴표\"\r\n줄바꿈", "010" }, 표.행[0]);
        Assert.Equal(new[] { "김철수", "", "" }, 표.행[1]);
    }

    [Fact]
    public void CP949_세미콜론_제목줄()
    {
        var 경로 = 파일("b.csv", "회원 명단;;\r\n\r\n이름;주소;전화\r\n김철수;서울;010\r\n이영희;부산;011\r\n", Encoding.GetEncoding(949));
        Assert.Equal(949, DataSource.인코딩짐작(경로).CodePage);
        var 표 = DataSource.읽기(경로, new 읽기옵션());
        Assert.Equal(new[] { "이름", "주소", "전화" }, 표.필드명);
        Assert.Equal(new[] { "이영희", "부산", "011" }, 표.행[1]);

        // Without a header, fields are named 필드1 to 필드3. The 4 rows are the title, the header line
        // and the two people, since the blank line is dropped.
        var 그대로 = DataSource.읽기(경로, new 읽기옵션 { 첫행이필드명 = false });
        Assert.Equal(new[] { "필드1", "필드2", "필드3" }, 그대로.필드명);
        Assert.Equal(4, 그대로.행수);
        Assert.Equal(new[] { "회원 명단", "", "" }, 그대로.행[0]);

        // 머리글줄 counts from 1 and includes the blank line, so 4 picks the 김철수 line, leaving one
        // data row.
        var 고른줄 = DataSource.읽기(경로, new 읽기옵션 { 머리글줄 = 4 });
        Assert.Equal(new[] { "김철수", "서울", "010" }, 고른줄.필드명);
        Assert.Equal(1, 고른줄.행수);
    }

    [Fact]
    public void 엑셀_두시트()
    {
        // This is a fixture file copied to the output folder. With no sheet named, the first sheet
        // is read; an empty cell reads as "" and a number as "1200.5".
        var 경로 = Path.Combine(AppContext.BaseDirectory, "Data", "sheets.xlsx");
        Assert.Equal(new[] { "회원", "상품" }, DataSource.시트목록(경로));
        var 첫시트 = DataSource.읽기(경로, new 읽기옵션());
        Assert.Equal(new[] { "이름", "전화" }, 첫시트.필드명);
        Assert.Equal(new[] { "이영희", "" }, 첫시트.행[1]);
        var 상품 = DataSource.읽기(경로, new 읽기옵션 { 시트명 = "상품" });
        Assert.Equal(new[] { "사과", "1200.5" }, 상품.행.Single());
    }

    /// <summary>
    /// Builds 행수 rows: 사람i, i·1000 and a fixed date.
    /// </summary>
    private static 데이터연결 연결(int 행수) => new()
    {
        필드목록캐시 = ["이름", "금액", "날짜"],
        행 = Enumerable.Range(1, 행수).Select(i => new[] { $"사람{i}", $"{i * 1000}", "2024-03-05" }).ToList(),
    };

    [Fact]
    public void 값_갈래마다()
    {
        var 행 = DataService.출력할행들(연결(1))[0];
        var 문맥 = new 출력문맥(0, 1, 0, 0, 0, null, 행, true);
        // With no field, the fixed content is returned and the format ignored.
        Assert.Equal("고정", DataService.값(null, "#,##0", "고정", 문맥));
        Assert.Equal("1,000원", DataService.값("금액", "#,##0원", "", 문맥));
        Assert.Equal("2024.03.05", DataService.값("날짜", "yyyy.MM.dd", "", 문맥));
        // A number format on non-numeric text leaves the text as is.
        Assert.Equal("사람1", DataService.값("이름", "0.00", "", 문맥));
        // A bound field with data present but no row gives "". A null context shows the field
        // placeholder, and with no data at all the content stands in as the sample text.
        Assert.Equal("", DataService.값("이름", null, "내용", 문맥 with { 행 = null }));
        Assert.Equal("{이름}", DataService.값("이름", null, "", null));
        Assert.Equal("견본", DataService.값("이름", null, "견본", 문맥 with { 행 = null, 자료있음 = false }));
    }

    [Fact]
    public void 출력행_거르기()
    {
        Assert.Empty(DataService.출력할행들(null));
        var 자료 = 연결(5);
        Assert.Equal(5, DataService.출력할행들(자료).Count);
        // Indices are zero-based and kept in the listed order (3 then 0). The out-of-range 9 is
        // dropped.
        자료.출력행 = [3, 0, 9];
        Assert.Equal(new[] { "사람4", "사람1" }, DataService.출력할행들(자료).Select(행 => 행.값("이름")));
    }

    [Fact]
    public void 자료박기_25건은_두시트_다시박으면_바뀜()
    {
        var 프로젝트 = LabelProject.새로만들기(new PaperSpec(), "");
        var 손개체 = new TextObject { 내용 = "손으로" };
        프로젝트.시트목록[0].셀확보(1).개체목록.Add(손개체);
        var 서식 = 필드서식.기본배치(["이름", "금액"], new 라벨크기());

        // The default paper has 21 cells, so 25 rows spill onto a second sheet. Row 25 lands in
        // cell 25 - 21 = 4 of sheet 2.
        DataService.자료박기(프로젝트, 서식, DataService.출력할행들(연결(25)));
        Assert.Equal(2, 프로젝트.시트목록.Count);
        var 끝칸 = 프로젝트.시트목록[1].셀확보(4).개체목록.Cast<TextObject>().ToList();
        Assert.Equal(new[] { "사람25", "25000" }, 끝칸.Select(개체 => 개체.내용));
        Assert.All(끝칸, 개체 => Assert.True(개체.자료에서박음));
        // Each filled cell gets one object per format field, which is 2 here.
        Assert.Equal(2, 프로젝트.시트목록[0].셀확보(21).개체목록.Count);

        // A refill removes only objects flagged 자료에서박음. The hand-placed object stays first, and
        // the total drops to 3.
        DataService.자료박기(프로젝트, 서식, DataService.출력할행들(연결(1)));
        Assert.Equal(new[] { "손으로", "사람1", "1000" }, 프로젝트.시트목록[0].셀확보(1).개체목록.Cast<TextObject>().Select(개체 => 개체.내용));
        Assert.Equal(3, 프로젝트.시트목록.SelectMany(시트 => 시트.셀목록).Sum(셀 => 셀.개체목록.Count));

        // 쓰던 용지(시작칸 5): 인쇄가 건너뛰는 앞 네 칸은 비우고, 첫 행은 5번 칸에서 시트를 넘어 이어진다.
        프로젝트.인쇄.시작칸 = 5;
        DataService.자료박기(프로젝트, 서식, DataService.출력할행들(연결(25)));
        Assert.Empty(프로젝트.시트목록[0].셀확보(4).개체목록);
        Assert.Equal("사람1", ((TextObject)프로젝트.시트목록[0].셀확보(5).개체목록[0]).내용);
        // Sheet 1 holds rows 1 to 17 in cells 5 to 21 (21 - 5 + 1 = 17). Row 18 starts sheet 2 at
        // cell 1, and row 25 lands in cell 25 - 17 = 8.
        Assert.Equal("사람18", ((TextObject)프로젝트.시트목록[1].셀확보(1).개체목록[0]).내용);
        Assert.Equal("사람25", ((TextObject)프로젝트.시트목록[1].셀확보(8).개체목록[0]).내용);
    }
}
