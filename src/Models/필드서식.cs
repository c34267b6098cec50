using System;
using System.Collections.Generic;
using System.Linq;

namespace DorvoVex.Models;

/// <summary>
/// 카드의 필드 하나에 주는 글자 서식.
///
/// 서식(위치·칸·글꼴)은 필드마다 따로 둔다.
/// 그래서 라벨 도면(LabelObject)을 고치지 않고도 필드별로 따로 놓을 수 있다.
/// </summary>
public class 필드서식
{
    /// <summary>줄 높이 대비 글자 높이 비</summary>
    private const double 줄높이비 = 1.4;
    /// <summary>1 mm = 72/25.4 pt</summary>
    private const double MM_TO_PT = 72 / 25.4;
    /// <summary>기본 글자 크기(pt)</summary>
    private const double 기본글자크기 = 9.0;

    public string 필드명 { get; set; } = "";
    public double 위치X { get; set; }
    public double 위치Y { get; set; }
    public double 너비 { get; set; } = 40;
    public double 높이 { get; set; } = 5;
    public string 글꼴 { get; set; } = "맑은 고딕";
    public double 글자크기 { get; set; } = 기본글자크기;
    public bool 굵게 { get; set; }
    public bool 기울임 { get; set; }
    public bool 밑줄 { get; set; }
    public string 글자색 { get; set; } = "#111111";
    public string 정렬 { get; set; } = "왼쪽";
    public string 쓰기방향 { get; set; } = "가로";

    /// <summary>값을 이 서식대로 그릴 글자 개체를 만든다.</summary>
    public TextObject 개체만들기(string 값)
    {
        return new TextObject
        {
            위치X = 위치X,
            위치Y = 위치Y,
            너비 = 너비,
            높이 = 높이,
            내용 = 값,
            글꼴 = 글꼴,
            글자크기 = 글자크기,
            굵게 = 굵게,
            기울임 = 기울임,
            밑줄 = 밑줄,
            글자색 = 글자색,
            정렬 = 정렬,
            쓰기방향 = 쓰기방향,
            자료에서박음 = true,
        };
    }

    /// <summary>
    /// 라벨 안쪽에 필드들을 위에서 아래로 한 줄씩 놓는다.
    /// 한 줄 몫은 안쪽 높이를 줄 수로 나눈 값(최대 6.2mm)이고, 글자 크기는 그 높이에 맞춘다.
    /// </summary>
    public static List<필드서식> 기본배치(IReadOnlyList<string> 필드들, 라벨크기 라벨)
    {
        // A 3 mm margin is left on each side; width never drops below 10 mm even on very small
        // labels.
        double 너비 = Math.Max(10, 라벨.너비 - 6);
        int 줄수 = Math.Max(1, 필드들.Count);
        double 안쪽높이 = Math.Max(5, 라벨.높이 - 6);
        // Example: a 30 mm tall label with 4 fields gives inner 24 mm, 6 mm per line; with one
        // field the 6.2 mm cap applies.
        double 한줄몫 = Math.Min(6.2, 안쪽높이 / 줄수);
        // The box takes about 81% of each line step, so a 6.2 mm step gives a 5 mm box.
        double 높이 = Math.Max(1.5, 한줄몫 * (5 / 6.2));
        // Height divided by the line ratio, converted mm to pt and rounded down to 0.1 pt, kept
        // within 4..9 pt. A 5 mm box gives about 10.1 pt, capped at 9.
        double 글자크기 = Math.Clamp(Math.Floor(높이 / 줄높이비 * MM_TO_PT * 10) / 10, 4, 기본글자크기);
        return 필드들.Select((이름, i) => new 필드서식
        {
            필드명 = 이름,
            위치X = 3,
            위치Y = 3 + (i * 한줄몫),
            너비 = 너비,
            높이 = 높이,
            글자크기 = 글자크기,
        }).ToList();
    }
}
