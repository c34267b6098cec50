/*
 * Describes a label paper product read from JSON with English property names: paper size, label
 * size with an optional inner shape, margins, grid layout and print options, all in mm. By default
 * it is an A4 sheet of 63.5 x 38.1 mm labels with 16 mm top and bottom margins and 7 mm side
 * margins. Derived properties are marked JsonIgnore and are never saved. They turn the shape
 * string into a rounded flag and clamp the inner shape to the outer label size.
 */
using System.Text.Json.Serialization;

namespace DorvoVex.Models;

public class PaperSpec
{
    [JsonPropertyName("code")] public string 규격코드 { get; set; } = "";
    [JsonPropertyName("name")] public string 규격명 { get; set; } = "";
    [JsonPropertyName("maker")] public string 제조사 { get; set; } = "";
    [JsonPropertyName("paperType")] public string 용지구분 { get; set; } = "A4";
    [JsonPropertyName("category")] public string 제품구분 { get; set; } = "미분류";
    [JsonPropertyName("shape")] public string 형태 { get; set; } = "사각";

    // 용지·라벨·여백·배치는 mm
    [JsonPropertyName("paper")] public 용지크기 용지 { get; set; } = new();
    [JsonPropertyName("label")] public 라벨크기 라벨 { get; set; } = new();
    [JsonPropertyName("margin")] public 여백 여백값 { get; set; } = new();
    [JsonPropertyName("layout")] public 배치 배치값 { get; set; } = new();
    [JsonPropertyName("print")] public 인쇄옵션 인쇄 { get; set; } = new();

    // 형태에서 파생한 값 — 저장하지 않는다
    [JsonIgnore] public bool 둥근형태 => 형태 is "원형" or "타원";
    /// <summary>
    /// Both inner sizes must be positive; if either is zero or negative, the inner shape is off
    /// entirely.
    /// </summary>
    [JsonIgnore] public bool 안쪽도형있음 => 라벨.안너비 > 0 && 라벨.안높이 > 0;

    // 안쪽 도형 크기는 겉 라벨 크기를 넘지 않는다
    [JsonIgnore] public double 안쪽너비 => 안쪽도형있음 ? Math.Min(라벨.안너비, 라벨.너비) : 0;
    [JsonIgnore] public double 안쪽높이 => 안쪽도형있음 ? Math.Min(라벨.안높이, 라벨.높이) : 0;
    /// <summary>
    /// Inner offsets pass through unclamped and keep their value even when no inner shape exists.
    /// </summary>
    [JsonIgnore] public double 안쪽좌 => 라벨.안좌;
    [JsonIgnore] public double 안쪽상 => 라벨.안상;
}

public class 용지크기
{
    [JsonPropertyName("width")] public double 너비 { get; set; } = 210;
    [JsonPropertyName("height")] public double 높이 { get; set; } = 297;
}

public class 라벨크기
{
    [JsonPropertyName("width")] public double 너비 { get; set; } = 63.5;
    [JsonPropertyName("height")] public double 높이 { get; set; } = 38.1;
    [JsonPropertyName("corner")] public double 코너 { get; set; } = 1.2;
    /// <summary>
    /// Both inner sizes default to 0, so a spec whose JSON omits them has no inner shape.
    /// </summary>
    [JsonPropertyName("innerW")] public double 안너비 { get; set; }
    [JsonPropertyName("innerH")] public double 안높이 { get; set; }
    [JsonPropertyName("innerLeft")] public double 안좌 { get; set; }
    [JsonPropertyName("innerTop")] public double 안상 { get; set; }
}

public class 여백
{
    [JsonPropertyName("top")] public double 상 { get; set; } = 16;
    [JsonPropertyName("bottom")] public double 하 { get; set; } = 16;
    [JsonPropertyName("left")] public double 좌 { get; set; } = 7;
    [JsonPropertyName("right")] public double 우 { get; set; } = 7;
    [JsonPropertyName("min")] public double 최소 { get; set; } = 3;
}

public class 배치
{
    [JsonPropertyName("mode")] public string 방식 { get; set; } = "auto";
    [JsonPropertyName("align")] public string 정렬 { get; set; } = "center";
    [JsonPropertyName("columns")] public int 열 { get; set; }
    [JsonPropertyName("rows")] public int 행 { get; set; }
    [JsonPropertyName("gapX")] public double 가로간격 { get; set; }
    [JsonPropertyName("gapY")] public double 세로간격 { get; set; }
    [JsonPropertyName("pitchX")] public double 가로피치 { get; set; }
    [JsonPropertyName("pitchY")] public double 세로피치 { get; set; }
    [JsonPropertyName("count")] public int 총칸수 { get; set; }
}

public class 인쇄옵션
{
    [JsonPropertyName("bleed")] public double 블리드 { get; set; }
    [JsonPropertyName("safe")] public double 안전영역 { get; set; }
    /// <summary>
    /// Created up front, so a spec whose JSON omits this object still has zero X and Y offsets.
    /// </summary>
    [JsonPropertyName("calibrationOffset")] public 보정오프셋 보정 { get; set; } = new();
}

public class 보정오프셋
{
    [JsonPropertyName("x")] public double X { get; set; }
    [JsonPropertyName("y")] public double Y { get; set; }
}
