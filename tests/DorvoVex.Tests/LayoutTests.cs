/*
 * Checks LayoutEngine.계산 grids for the default paper, manual and gap-fitted layouts, and the
 * shipped spec library. Cell coordinates are rounded to two decimals before record equality.
 */
using DorvoVex.Models;
using DorvoVex.Services;
using Xunit;

namespace DorvoVex.Tests;

public class LayoutTests
{
    [Fact]
    public void 기본규격은_가운데_3x7()
    {
        // Centring gives (210 - 190.5)/2 = 9.75 and (297 - 266.7)/2 = 15.15. Cell 21 is at 9.75 +
        // 2·63.5 = 136.75 and 15.15 + 6·38.1 = 243.75.
        var 배치 = LayoutEngine.계산(new PaperSpec());
        Assert.Equal((3, 7, 21), (배치.열, 배치.행, 배치.총칸수));
        // 190.5 × 266.7 grid centred on 210 × 297
        Assert.Equal(new 셀좌표(1, 9.75, 15.15, 63.5, 38.1), 반올림(배치.셀목록[0]));
        Assert.Equal(new 셀좌표(21, 136.75, 243.75, 63.5, 38.1), 반올림(배치.셀목록[20]));
        // Cells are numbered row by row, so cell 4 starts the second row.
        Assert.Equal(new 셀좌표(4, 9.75, 53.25, 63.5, 38.1), 반올림(배치.셀목록[3]));
    }

    [Fact]
    public void 주어진_열행_피치_여백기준_칸수제한_간격맞춤()
    {
        var 규격 = new PaperSpec();
        // Two columns and three rows would make 6 cells, but 총칸수 5 caps it.
        규격.배치값 = new 배치 { 방식 = "manual", 열 = 2, 행 = 3, 가로피치 = 70, 세로간격 = 5, 총칸수 = 5 };
        var 배치 = LayoutEngine.계산(규격);
        Assert.Equal((2, 3, 5), (배치.열, 배치.행, 배치.총칸수));
        Assert.Equal(new 셀좌표(1, 7, 16, 63.5, 38.1), 반올림(배치.셀목록[0]));
        // Row 3 sits at 16 + 2·(38.1 + 5) = 102.2. The second column's X is 7 + the pitch of 70.
        Assert.Equal(new 셀좌표(5, 7, 102.2, 63.5, 38.1), 반올림(배치.셀목록[4]));
        Assert.Equal(77, 배치.셀목록[1].X, 6);

        // fit with gaps: floor((210 − 6 + 10) / 60) = 3, floor((297 − 6 + 10) / 60) = 5; a count above the grid is no limit
        규격.배치값 = new 배치 { 가로간격 = 10, 세로간격 = 10, 총칸수 = 99 };
        규격.라벨 = new 라벨크기 { 너비 = 50, 높이 = 50 };
        배치 = LayoutEngine.계산(규격);
        Assert.Equal((3, 5, 15), (배치.열, 배치.행, 배치.총칸수));
        // Centring the fitted grid gives x = (210 - 170)/2 = 20 and y = (297 - 290)/2 = 3.5.
        Assert.Equal(new 셀좌표(1, 20, 3.5, 50, 50), 반올림(배치.셀목록[0]));

        // a label larger than the page still gives one cell
        규격.라벨 = new 라벨크기 { 너비 = 300, 높이 = 400 };
        Assert.Equal(1, LayoutEngine.계산(규격).총칸수);
    }

    [Fact]
    public void 배포된_라이브러리()
    {
        // Loads the spec library that ships with the program.
        var 라이브러리 = 용지라이브러리.불러오기();
        Assert.Contains("A4", 라이브러리.카테고리.용지구분목록);
        Assert.True(라이브러리.카테고리.제품구분목록.Count >= 3);

        var 규격 = 라이브러리.코드로찾기("A4-21")!;
        var 배치 = LayoutEngine.계산(규격);
        Assert.Equal(21, 배치.총칸수);
        Assert.Equal(new 셀좌표(21, 139.29, 243.75, 63.5, 38.1), 반올림(배치.셀목록[20]));
        Assert.Null(라이브러리.코드로찾기("없는코드"));

        var 주소 = 라이브러리.규격찾기("A4", "주소라벨");
        // Specs come back in library order.
        Assert.Equal(["A4-21", "A4-14", "A4-8", "A4-24"], 주소.Select(s => s.규격코드));
        Assert.Single(라이브러리.규격찾기("레터", "주소라벨"));
        Assert.Contains(라이브러리.규격목록, s => s.둥근형태 && s.안쪽도형있음);
        // every shipped spec fits its page
        Assert.All(라이브러리.규격목록, s => Assert.All(LayoutEngine.계산(s).셀목록, 칸 =>
            Assert.True(칸.X >= 0 && 칸.Y >= 0 && 칸.X + 칸.너비 <= s.용지.너비 + 0.01 && 칸.Y + 칸.높이 <= s.용지.높이 + 0.01, s.규격코드)));
    }

    /// <summary>
    /// Rounds every coordinate so that tiny floating errors do not break exact record comparison.
    /// </summary>
    private static 셀좌표 반올림(셀좌표 칸)
        => 칸 with { X = Math.Round(칸.X, 2), Y = Math.Round(칸.Y, 2), 너비 = Math.Round(칸.너비, 2), 높이 = Math.Round(칸.높이, 2) };
}
