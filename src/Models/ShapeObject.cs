/*
 * Adds outline, fill and transparency styling to the shared element fields for a basic shape, and
 * copies all of them into a new shape with a fresh ID.
 */
namespace DorvoVex.Models;

public class ShapeObject : LabelObject
{
    public string 도형종류 { get; set; } = "사각형";
    public double 모서리반지름 { get; set; } = 1.2;
    public double 테두리두께 { get; set; } = 0.3;
    public string 테두리색 { get; set; } = "#232A30";
    public string 채움 { get; set; } = "없음";
    public string 채움색 { get; set; } = "#FFFFFF";
    public string 채움색2 { get; set; } = "#FFFFFF";
    public int 투명도 { get; set; } = 100;

    /// <summary>
    /// The shared geometry is set inline here rather than through 공통속성복사.
    /// </summary>
    public override LabelObject 복제() => new ShapeObject
    {
        도형종류 = 도형종류, 모서리반지름 = 모서리반지름, 테두리두께 = 테두리두께, 테두리색 = 테두리색,
        채움 = 채움, 채움색 = 채움색, 채움색2 = 채움색2, 투명도 = 투명도,
        개체ID = System.Guid.NewGuid().ToString("N"), 위치X = 위치X, 위치Y = 위치Y, 너비 = 너비, 높이 = 높이,
        회전각 = 회전각, 잠금여부 = 잠금여부
    };
}
