using DorvoVex.Models;
using DorvoVex.Services;
using Xunit;

namespace DorvoVex.Tests;

public class PrintPagesTests
{
    private static LabelProject 세장(string 범위, int 시작칸)
    {
        var 프로젝트 = LabelProject.새로만들기(new PaperSpec(), "");
        프로젝트.시트추가();
        프로젝트.시트추가();
        프로젝트.인쇄.인쇄범위 = 범위;
        프로젝트.인쇄.시작칸 = 시작칸;
        return 프로젝트;
    }

    [Fact]
    public void 전체는_모든시트_순번이_이어진다()
    {
        Assert.Equal(
            new[] { new 출력장(0, 1, 0), new 출력장(1, 1, 21), new 출력장(2, 1, 42) },
            출력페이지.장목록(세장("전체", 1), 21));
    }

    [Fact]
    public void 시작칸은_첫장만_순번은_찍은칸수만큼()
    {
        // 21칸 용지에 5번 칸부터: 첫 장은 17칸을 찍고, 다음 장은 1번 칸·순번 17부터.
        Assert.Equal(
            new[] { new 출력장(1, 5, 0), new 출력장(2, 1, 17) },
            출력페이지.장목록(세장("2-3", 5), 21));
        // 범위 밖 시트는 1번 칸부터, 앞 시트들이 모두 찍힌 것처럼
        Assert.Equal(new 출력장(2, 1, 17), 출력페이지.시트의장(세장("2-3", 5), 21, 2));
        Assert.Equal(new 출력장(0, 1, 0), 출력페이지.시트의장(세장("2-3", 5), 21, 0));
        Assert.Equal(new 출력장(2, 1, 42), 출력페이지.시트의장(세장("1", 5), 21, 2));
        Assert.Empty(출력페이지.장목록(세장("7, x", 1), 21));
        Assert.Empty(출력페이지.장목록(세장("", 1), 21));
    }
}
