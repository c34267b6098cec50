/*
 * Tests the project file round trip and the edit history on one sample project. 예제 builds a
 * two-sheet project with one object of each kind, a merged table, an empty cell, attached data
 * rows and print settings. The first test saves it, reads the raw file and reloads it. The second
 * records, undoes and redoes snapshots through 편집이력.
 */
using DorvoVex.Models;
using DorvoVex.Services;
using Xunit;

namespace DorvoVex.Tests;

public class ProjectFileTests
{
    private static LabelProject 예제()
    {
        LabelProject 프로젝트 = LabelProject.새로만들기(new PaperSpec { 규격코드 = "T-21", 규격명 = "시험 용지" }, "T-21");
        TableObject 표 = new() { 행 = 3, 열 = 3 };
        표.병합하기(0, 0, 1, 1);
        표.셀글자쓰기(2, 2, "끝칸");
        프로젝트.시트목록[0].셀확보(1).개체목록.AddRange(new LabelObject[]
        {
            new TextObject { 내용 = "이름", 연결필드 = "이름" }, new LineObject(), new ShapeObject { 도형종류 = "원타원" },
            new ImageObject { 이미지데이터 = "AAEC" }, new BarcodeObject { 값 = "123" }, new QrObject { 내용 = "큐" },
            new SerialObject { 시작값 = 7 }, new PostalObject { 우편번호 = "04524" }, new CircleTextObject(), 표,
        });
        프로젝트.시트추가().셀확보(3).개체목록.Add(new TextObject { 내용 = "둘째" });
        프로젝트.시트목록[1].셀확보(5);   // 빈 칸 — 저장하면 빠진다
        프로젝트.데이터 = new 데이터연결 { 필드목록캐시 = ["이름", "주소"], 행 = [["가", "서울"], ["나", "부산"]], 출력행 = [1] };
        프로젝트.인쇄 = new 인쇄설정 { 매수 = 2, 인쇄범위 = "2", 시작칸 = 4, 보정오프셋X = 0.5, 보정오프셋Y = -1.25 };
        프로젝트.용지방향 = "가로";
        return 프로젝트;
    }

    [Fact]
    public void 저장하고_불러오면_개체종류_병합_시트_자료_인쇄설정이_남는다()
    {
        LabelProject 원본 = 예제();
        // A unique temp path with the project extension; the finally block deletes it even when an
        // assertion fails.
        string 경로 = Path.Combine(Path.GetTempPath(), $"dvx-{Guid.NewGuid():N}{프로젝트파일.확장자}");
        try
        {
            프로젝트파일.저장(원본, 경로);
            string 글 = File.ReadAllText(경로);
            // The expected text has a space after the colon, so this check relies on the saved
            // JSON being indented.
            foreach (string 종류 in new[] { "문자", "선", "도형", "이미지", "바코드", "큐알", "일련번호", "우편번호", "원형글자", "표" })
                Assert.Contains($"\"종류\": \"{종류}\"", 글);

            LabelProject 읽음 = 프로젝트파일.불러오기(경로);
            // Comparing the types in order shows that every object comes back as its own subclass.
            Assert.Equal(원본.시트목록[0].셀목록[0].개체목록.Select(o => o.GetType()),
                         읽음.시트목록[0].셀목록[0].개체목록.Select(o => o.GetType()));
            TableObject 표 = 읽음.시트목록[0].셀목록[0].개체목록.OfType<TableObject>().Single();
            // The merge made with 병합하기(0, 0, 1, 1) is expected back as 병합영역(0, 0, 2, 2).
            Assert.Equal([new 병합영역(0, 0, 2, 2)], 표.병합목록);
            Assert.Equal("끝칸", 표.셀글자(2, 2));
            Assert.Equal("이름", 읽음.시트목록[0].셀목록[0].개체목록.OfType<TextObject>().Single().연결필드);
            Assert.Equal(["1", "2"], 읽음.시트목록.Select(s => s.시트명));
            // The empty cell is tidied in the file only; the project being edited keeps it.
            Assert.Equal([3], 읽음.시트목록[1].셀목록.Select(c => c.셀번호));
            Assert.Equal(2, 원본.시트목록[1].셀목록.Count);
            Assert.Equal(["나", "부산"], 읽음.데이터!.행[1]);
            Assert.Equal([1], 읽음.데이터.출력행);
            Assert.Equal((2, "2", 4, 0.5, -1.25), (읽음.인쇄.매수, 읽음.인쇄.인쇄범위, 읽음.인쇄.시작칸, 읽음.인쇄.보정오프셋X, 읽음.인쇄.보정오프셋Y));
            // 용지방향 "가로" is expected to load as 눕힘 true.
            Assert.True(읽음.눕힘);
            Assert.Equal("T-21", 읽음.용지규격.규격코드);
        }
        finally { File.Delete(경로); }
    }

    [Fact]
    public void 되돌리면_앞의_프로젝트가_돌아오고_새_기록은_다시하기를_버린다()
    {
        LabelProject 프로젝트 = 예제();
        편집이력 이력 = new();
        이력.처음(프로젝트);
        Assert.False(이력.기록(프로젝트));   // 바뀐 것이 없으면 단계가 생기지 않는다
        string 경로 = Path.Combine(Path.GetTempPath(), $"dvx-{Guid.NewGuid():N}{프로젝트파일.확장자}");
        프로젝트파일.저장(프로젝트, 경로);
        File.Delete(경로);
        Assert.False(이력.기록(프로젝트));   // 저장은 고친 것이 아니다
        프로젝트.시트목록[0].셀확보(9);
        Assert.False(이력.기록(프로젝트));   // 빈 칸을 연 것도
        Assert.False(이력.되돌리기가능);

        TextObject 글 = (TextObject)프로젝트.시트목록[0].셀목록[0].개체목록[0];
        string 아이디 = 글.개체ID;
        글.위치X = 12;
        // Moving an object is a real change, so this time a step is recorded.
        Assert.True(이력.기록(프로젝트));
        프로젝트.시트추가();
        이력.기록(프로젝트);

        // Undo steps back past the added sheet, so two sheets remain and X is still 12.
        LabelProject 한단계전 = 이력.되돌리기()!;
        Assert.Equal(2, 한단계전.시트목록.Count);
        Assert.Equal(12, 한단계전.시트목록[0].셀목록[0].개체목록[0].위치X);
        LabelProject 처음 = 이력.되돌리기()!;
        Assert.Equal(0, 처음.시트목록[0].셀목록[0].개체목록[0].위치X);
        Assert.Equal(아이디, 처음.시트목록[0].셀목록[0].개체목록[0].개체ID);
        Assert.Null(이력.되돌리기());

        // Redo moves forward one step to the two-sheet state and leaves the three-sheet step still
        // redoable.
        Assert.Equal(2, 이력.다시하기()!.시트목록.Count);
        Assert.True(이력.다시하기가능);
        처음.인쇄.매수 = 5;
        // Recording an edit made on the project that undo returned starts a new branch and drops
        // the redo step.
        이력.기록(처음);
        Assert.False(이력.다시하기가능);
        이력.되돌리기();
        Assert.Equal(5, 이력.다시하기()!.인쇄.매수);
    }
}
