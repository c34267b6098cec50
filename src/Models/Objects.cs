/*
 * Defines the base of every placeable label element and the cell that holds them. The base carries
 * position, size, rotation and lock in mm, and it tags each subtype with a discriminator in the
 * saved JSON. There are two copy paths: 복제 creates a new element with a fresh ID, and 서식만입히기
 * pushes geometry and subtype styling onto an existing element of the same type. A cell
 * deep-copies its list through each element's own 복제.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DorvoVex.Models;

/// <summary>
/// The 종류 value read from JSON picks which subtype is created on load, so changing a tag string
/// stops older files from loading into that type.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "종류")]
[JsonDerivedType(typeof(TextObject), "문자")]
[JsonDerivedType(typeof(LineObject), "선")]
[JsonDerivedType(typeof(ShapeObject), "도형")]
[JsonDerivedType(typeof(ImageObject), "이미지")]
[JsonDerivedType(typeof(BarcodeObject), "바코드")]
[JsonDerivedType(typeof(QrObject), "큐알")]
[JsonDerivedType(typeof(SerialObject), "일련번호")]
[JsonDerivedType(typeof(PostalObject), "우편번호")]
[JsonDerivedType(typeof(CircleTextObject), "원형글자")]
[JsonDerivedType(typeof(TableObject), "표")]
public abstract class LabelObject
{
    /// <summary>
    /// A new GUID is written as 32 hex digits without dashes; every copy path assigns another one
    /// so IDs stay distinct.
    /// </summary>
    public string 개체ID { get; set; } = System.Guid.NewGuid().ToString("N");

    // 위치·크기 단위는 mm
    public double 위치X { get; set; }
    public double 위치Y { get; set; }
    public double 너비 { get; set; } = 20;
    public double 높이 { get; set; } = 10;
    public double 회전각 { get; set; }
    public bool 잠금여부 { get; set; }

    // 자료 행이 채운 개체
    public bool 자료에서박음 { get; set; }

    public abstract LabelObject 복제();

    /// <summary>
    /// Copies the shared geometry and lock flag and gives the target a new ID rather than the
    /// source's.
    /// </summary>
    protected void 공통속성복사(LabelObject 대상)
    {
        대상.개체ID = System.Guid.NewGuid().ToString("N");
        대상.위치X = 위치X;
        대상.위치Y = 위치Y;
        대상.너비 = 너비;
        대상.높이 = 높이;
        대상.회전각 = 회전각;
        대상.잠금여부 = 잠금여부;
    }

    // 같은 종류의 개체에 위치·크기·회전·잠금과 종류별 서식을 옮긴다
    public void 서식만입히기(LabelObject 대상)
    {
        // The runtime types must match exactly, so a sibling type or a different subclass is left
        // untouched. Unlike copying, the target keeps its own ID.
        if (대상.GetType() != GetType())
        {
            return;
        }

        대상.위치X = 위치X;
        대상.위치Y = 위치Y;
        대상.너비 = 너비;
        대상.높이 = 높이;
        대상.회전각 = 회전각;
        대상.잠금여부 = 잠금여부;
        종류별서식입히기(대상);
    }

    /// <summary>
    /// Does nothing by default; a subtype overrides it to copy its own styling after the shared
    /// fields are set.
    /// </summary>
    protected virtual void 종류별서식입히기(LabelObject 대상)
    {
    }
}

public class Cell
{
    public int 셀번호 { get; set; }
    public bool 사용여부 { get; set; } = true;
    public List<LabelObject> 개체목록 { get; set; } = new();

    /// <summary>
    /// Only a cell that is in use and has no elements counts as empty; a disabled cell is never
    /// empty.
    /// </summary>
    public bool 비어있음 => 개체목록.Count == 0 && 사용여부;

    public Cell 복제(int 새셀번호)
    {
        // The caller supplies the cell number, while the usage flag and the deep-copied elements
        // come from the source.
        Cell 복제본 = new() { 셀번호 = 새셀번호, 사용여부 = 사용여부 };
        foreach (LabelObject 개체 in 개체목록)
        {
            복제본.개체목록.Add(개체.복제());
        }

        return 복제본;
    }
}

public class LineObject : LabelObject
{
    public double 두께 { get; set; } = 0.3;
    public string 색 { get; set; } = "#232A30";
    public bool 점선여부 { get; set; }
    public int 투명도 { get; set; } = 100;

    public override LabelObject 복제() => new LineObject
    {
        두께 = 두께, 색 = 색, 점선여부 = 점선여부, 투명도 = 투명도,
        개체ID = System.Guid.NewGuid().ToString("N"), 위치X = 위치X, 위치Y = 위치Y, 너비 = 너비, 높이 = 높이,
        회전각 = 회전각, 잠금여부 = 잠금여부
    };

    protected override void 종류별서식입히기(LabelObject 대상)
    {
        // The base has already matched the types, so this pattern check always succeeds when
        // reached through 서식만입히기.
        if (대상 is LineObject 선)
        {
            선.두께 = 두께;
            선.색 = 색;
            선.점선여부 = 점선여부;
            선.투명도 = 투명도;
        }
    }
}
