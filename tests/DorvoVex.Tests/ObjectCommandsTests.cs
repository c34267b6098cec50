/*
 * Checks ObjectCommands on model objects: which format fields each type supports, reading and
 * applying formats over mixed selections, style toggles, z-order, alignment, spacing, flipping,
 * rotating and locking. Locked objects are left unchanged by every command exercised here except
 * 잠금 itself.
 */
using System.Globalization;
using DorvoVex.Models;
using DorvoVex.Services;
using Xunit;

namespace DorvoVex.Tests;

public class ObjectCommandsTests
{
    /// <summary>
    /// Sets position and size in one call and returns the object, so it can be used inline.
    /// </summary>
    private static T 놓기<T>(T 개체, double x, double y, double w, double h) where T : LabelObject
    {
        개체.위치X = x; 개체.위치Y = y; 개체.너비 = w; 개체.높이 = h;
        return 개체;
    }

    [Fact]
    public void 서식대상과_서식읽기_종류별()
    {
        // Each type maps to nine flags. A null object reads the same as an image, with every flag
        // false.
        Assert.Equal(new 서식대상(true, true, true, true, true, true, true, false, false), ObjectCommands.서식대상읽기(new TextObject()));
        Assert.Equal(new 서식대상(true, true, true, false, false, true, true, false, false), ObjectCommands.서식대상읽기(new SerialObject()));
        Assert.Equal(new 서식대상(false, false, false, false, false, false, true, true, true), ObjectCommands.서식대상읽기(new ShapeObject()));
        Assert.Equal(new 서식대상(false, false, false, false, false, false, false, false, false), ObjectCommands.서식대상읽기(new ImageObject()));
        Assert.Equal(ObjectCommands.서식대상읽기(new ImageObject()), ObjectCommands.서식대상읽기(null));

        // 섞인 한 쌍: 글자와 도형은 서로 없는 칸을 null로 읽는다; 채움 "없음"의 채움색도 null
        var 글 = new TextObject { 글꼴 = "돋움", 글자크기 = 12, 글자색 = "#FF0000", 굵게 = true };
        var 도형 = new ShapeObject { 테두리두께 = 0.5, 테두리색 = "#00FF00" };
        Assert.Equal(new 서식값("돋움", 12, null, "#FF0000", null), ObjectCommands.서식읽기(글));
        Assert.Equal(new 서식값(null, null, 0.5, "#00FF00", null), ObjectCommands.서식읽기(도형));
        Assert.Equal(new 글자스타일(true, false, false), ObjectCommands.글자스타일읽기(글));
        Assert.Equal(new 글자스타일(false, false, false), ObjectCommands.글자스타일읽기(도형));
        // A default barcode reads 맑은 고딕, 8 and #111111.
        Assert.Equal(new 서식값("맑은 고딕", 8, null, "#111111", null), ObjectCommands.서식읽기(new BarcodeObject()));
    }

    [Fact]
    public void 서식적용하고_다시읽기()
    {
        var 문화 = CultureInfo.CurrentCulture;
        // Under de-DE the decimal separator is a comma, yet "10.5" and "0.5 mm" are read as 10.5
        // and 0.5. The culture is restored before any assert runs.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        var 도형 = new ShapeObject();
        var 선 = new LineObject();
        var 표 = new TableObject();
        var 글 = new TextObject();
        var 잠긴글 = new TextObject { 잠금여부 = true };
        var 그림 = new ImageObject();
        LabelObject[] 선택 = { 도형, 선, 표, 글, 잠긴글, 그림 };

        ObjectCommands.서식적용(선택, "선두께", "0.5 mm");
        ObjectCommands.서식적용(선택, "채움색", "#ABCDEF");
        ObjectCommands.서식적용(선택, "글자색", "#123456");
        ObjectCommands.서식적용(선택, "글자크기", "10.5");
        // Unreadable sizes are ignored, so the size stays 10.5.
        ObjectCommands.서식적용(선택, "글자크기", "abc");
        ObjectCommands.서식적용(선택, "글꼴", "굴림");
        CultureInfo.CurrentCulture = 문화;

        // "글자색" also sets the shared color slot on shapes and lines. Setting a fill color switches
        // 채움 to 단색.
        Assert.Equal(new 서식값(null, null, 0.5, "#123456", "#ABCDEF"), ObjectCommands.서식읽기(도형));
        Assert.Equal("단색", 도형.채움);
        Assert.Equal(new 서식값(null, null, 0.5, "#123456", null), ObjectCommands.서식읽기(선));
        // A table takes all five values, and the fill color clears 배경투명.
        Assert.Equal(new 서식값("굴림", 10.5, 0.5, "#123456", "#ABCDEF"), ObjectCommands.서식읽기(표));
        Assert.False(표.배경투명);
        Assert.Equal(new 서식값("굴림", 10.5, null, "#123456", null), ObjectCommands.서식읽기(글));
        // The locked text keeps its defaults: 맑은 고딕, 10, #111111.
        Assert.Equal(new 서식값("맑은 고딕", 10, null, "#111111", null), ObjectCommands.서식읽기(잠긴글));

        // 선의 서식을 다른 선에 입히면 두께·색·점선·투명도도 옮는다
        선.점선여부 = true; 선.투명도 = 40;
        var 다른선 = new LineObject();
        선.서식만입히기(다른선);
        Assert.Equal((0.5, "#123456", true, 40), (다른선.두께, 다른선.색, 다른선.점선여부, 다른선.투명도));
    }

    [Fact]
    public void 글자스타일_토글과_정렬()
    {
        var 가 = new TextObject { 굵게 = true };
        var 나 = new SerialObject();
        var 도형 = new ShapeObject();
        LabelObject[] 선택 = { 가, 나, 도형 };
        // 명령 returns true when it handles the name. With one bold object in the mix, the first
        // toggle makes every text object bold and the second clears them all. The shape is
        // unaffected.
        Assert.True(ObjectCommands.명령("굵게", 선택, 50, 30));
        Assert.True(가.굵게 && 나.굵게);
        ObjectCommands.명령("굵게", 선택, 50, 30);
        Assert.False(가.굵게 || 나.굵게);
        ObjectCommands.명령("글자가운데정렬", 선택, 50, 30);
        Assert.Equal("가운데", 가.정렬);
        Assert.Equal("가운데", 나.정렬);
        // An unknown command name returns false.
        Assert.False(ObjectCommands.명령("저장", 선택, 50, 30));
    }

    [Fact]
    public void 순서바꾸기_네방식()
    {
        // List order runs from back to front, so the end of the list is the front.
        var 개체 = Enumerable.Range(0, 5).Select(_ => (LabelObject)new ShapeObject()).ToArray();
        var (a, b, c, d, e) = (개체[0], 개체[1], 개체[2], 개체[3], 개체[4]);
        var 선택 = new HashSet<LabelObject> { b, d };
        List<LabelObject> 바꿈(string 방식)
        {
            var 목록 = 개체.ToList();
            ObjectCommands.순서바꾸기(목록, 선택, 방식);
            return 목록;
        }
        Assert.Equal(new[] { a, c, e, b, d }, 바꿈("맨앞으로"));
        Assert.Equal(new[] { b, d, a, c, e }, 바꿈("맨뒤로"));
        // Each selected object swaps with the next unselected object in front of it.
        Assert.Equal(new[] { a, c, b, e, d }, 바꿈("앞으로"));
        Assert.Equal(new[] { b, a, d, c, e }, 바꿈("뒤로"));
        선택 = new HashSet<LabelObject> { d, e };
        // Objects already at the front stay where they are.
        Assert.Equal(new[] { a, b, c, d, e }, 바꿈("앞으로"));
        d.잠금여부 = true;
        // The locked d stays at the front, and only e moves to the back.
        Assert.Equal(new[] { e, a, b, c, d }, 바꿈("맨뒤로"));
    }

    [Fact]
    public void 맞춤_하나는_칸에_여럿은_공통상자에_잠긴것은_그대로()
    {
        var 하나 = 놓기(new TextObject(), 5, 5, 10, 4);
        // A single object aligns to the 50×30 cell. Right gives x = 50 - 10 = 40, and middle gives
        // y = (30 - 4)/2 = 13.
        ObjectCommands.명령("오른쪽맞춤", new[] { 하나 }, 50, 30);
        ObjectCommands.명령("중간맞춤", new[] { 하나 }, 50, 30);
        Assert.Equal((40.0, 13.0), (하나.위치X, 하나.위치Y));

        var 가 = 놓기(new ShapeObject(), 10, 0, 10, 10);
        var 나 = 놓기(new ShapeObject(), 30, 20, 20, 10);
        var 잠김 = 놓기(new ShapeObject { 잠금여부 = true }, 0, 0, 5, 5);
        LabelObject[] 여럿 = { 가, 나, 잠김 };
        // The common box spans only the unlocked objects, 10 to 50, with its centre at 30. 가 moves
        // to 30 - 5 = 25 and 나 to 30 - 10 = 20. If the locked one were included, the box would
        // start at 0.
        ObjectCommands.명령("가운데맞춤", 여럿, 100, 100);
        Assert.Equal((25.0, 20.0), (가.위치X, 나.위치X));
        // The box bottom is 30, and both objects are 10 high, so both land at 20.
        ObjectCommands.명령("아래맞춤", 여럿, 100, 100);
        Assert.Equal((20.0, 20.0), (가.위치Y, 나.위치Y));
        // Rotating skips the locked shape, so its angle and size stay the same.
        ObjectCommands.명령("회전", 여럿, 100, 100);
        Assert.Equal((0.0, 0.0, 0.0, 5.0), (잠김.위치X, 잠김.위치Y, 잠김.회전각, 잠김.너비));
    }

    [Fact]
    public void 가로간격_고르기()
    {
        var 가 = 놓기(new ShapeObject(), 0, 0, 10, 5);
        var 나 = 놓기(new ShapeObject(), 12, 0, 20, 5);
        var 다 = 놓기(new ShapeObject(), 70, 0, 10, 5);
        // Objects are ordered by X, not selection order. The span is 0 to 80 and the widths sum to
        // 40, so each gap is 20, which puts 나 at 10 + 20 = 30.
        ObjectCommands.명령("가로간격", new LabelObject[] { 다, 가, 나 }, 100, 100);
        Assert.Equal((0.0, 30.0, 70.0), (가.위치X, 나.위치X, 다.위치X));

        // 둘이면 움직이지 않는다
        ObjectCommands.명령("세로간격", new LabelObject[] { 놓기(new ShapeObject(), 0, 40, 1, 1), 가 }, 100, 100);
        Assert.Equal(0.0, 가.위치Y);
    }

    [Fact]
    public void 뒤집기와_회전()
    {
        var 가 = 놓기(new TextObject { 회전각 = 30 }, 0, 0, 10, 5);
        var 선 = 놓기(new LineObject(), 30, 10, 10, 10);
        // Flipping within the box 0 to 40 puts 가 at 40 - 0 - 10 = 30 and turns its angle from 30
        // to 360 - 30.
        ObjectCommands.명령("좌우뒤집기", new LabelObject[] { 가, 선 }, 100, 100);
        Assert.Equal((30.0, 330.0), (가.위치X, 가.회전각));
        // "\" 선분(45°)이 "/"가 된다: 회전 270°
        Assert.Equal((0.0, 10.0, 270.0), (선.위치X, 선.위치Y, 선.회전각), new 근사());

        var 하나 = 놓기(new ShapeObject { 회전각 = 90 }, 7, 3, 10, 5);
        // A single object flips in place, and 90° becomes 270°.
        ObjectCommands.명령("상하뒤집기", new[] { 하나 }, 100, 100);
        Assert.Equal((7.0, 3.0, 270.0), (하나.위치X, 하나.위치Y, 하나.회전각));
        // Rotating adds 90°, so 270 becomes 360, which wraps to 0.
        ObjectCommands.명령("회전", new[] { 하나 }, 100, 100);
        Assert.Equal(0.0, 하나.회전각);

        // 잠금 locks every object when none is locked, and the second call unlocks them.
        ObjectCommands.명령("잠금", new LabelObject[] { 가, 하나 }, 100, 100);
        Assert.True(가.잠금여부 && 하나.잠금여부);
        ObjectCommands.명령("잠금", new LabelObject[] { 가, 하나 }, 100, 100);
        Assert.False(가.잠금여부 || 하나.잠금여부);
    }

    /// <summary>
    /// Treats two triples as equal when their summed absolute differences are under 1e-9. The
    /// constant hash code leaves every comparison to Equals.
    /// </summary>
    private sealed class 근사 : IEqualityComparer<(double, double, double)>
    {
        public bool Equals((double, double, double) x, (double, double, double) y) =>
            Math.Abs(x.Item1 - y.Item1) + Math.Abs(x.Item2 - y.Item2) + Math.Abs(x.Item3 - y.Item3) < 1e-9;
        public int GetHashCode((double, double, double) obj) => 0;
    }
}
