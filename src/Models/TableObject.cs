using System;
using System.Collections.Generic;
using System.Linq;

namespace DorvoVex.Models;

/// <summary>
/// 표 개체.
///
/// 행×열 격자. 각 칸에 고정 글자(셀문자[행][열])와 자리표시자 글자(셀필드[행][열])를
/// 따로 둘 수 있고, 병합은 칸 범위 목록이다.
/// </summary>
public class TableObject : LabelObject
{
    public int 행 { get; set; } = 3;
    public int 열 { get; set; } = 3;

    /// <summary>[행][열] 고정 글자</summary>
    public string[][] 셀문자 { get; set; } = Array.Empty<string[]>();

    /// <summary>[행][열] 자리표시자 글자 -- 카드 필드 이름 (바뀌는 자리)</summary>
    public string[][] 셀필드 { get; set; } = Array.Empty<string[]>();

    /// <summary>칸 선 색 (#RRGGBB)</summary>
    public string 선색 { get; set; } = "#111111";

    /// <summary>칸 선 굵기 (mm)</summary>
    public double 선두께 { get; set; } = 0.3;

    /// <summary>칸 글자 색</summary>
    public string 글자색 { get; set; } = "#111111";

    /// <summary>배경을 비워 둘지</summary>
    public bool 배경투명 { get; set; } = true;

    /// <summary>배경 색 (#RRGGBB)</summary>
    public string 배경색 { get; set; } = "#FFFFFF";

    /// <summary>칸 속 글자 둘레 빈 줄 -- 글자와 칸 선 사이 (mm)</summary>
    public double 셀여백 { get; set; } = 1.5;

    /// <summary>병합한 칸 범위들</summary>
    public List<병합영역> 병합목록 { get; set; } = new();

    /// <summary>칸 글꼴</summary>
    public string 글꼴 { get; set; } = "맑은 고딕";

    /// <summary>칸 글자 크기 (pt)</summary>
    public double 글자크기 { get; set; } = 9.0;

    public override LabelObject 복제()
    {
        // Jagged arrays and merge records are copied row by row and with `with { }`, so the clone
        // shares no mutable rows or merge list with the source; null rows become empty rows.
        TableObject 복제본 = new()
        {
            행 = 행,
            열 = 열,
            셀문자 = 셀문자.Select(줄 => (string[])(줄 ?? Array.Empty<string>()).Clone()).ToArray(),
            셀필드 = 셀필드.Select(줄 => (string[])(줄 ?? Array.Empty<string>()).Clone()).ToArray(),
            선색 = 선색,
            선두께 = 선두께,
            글자색 = 글자색,
            배경투명 = 배경투명,
            배경색 = 배경색,
            셀여백 = 셀여백,
            글꼴 = 글꼴,
            글자크기 = 글자크기,
            병합목록 = 병합목록.Select(영역 => 영역 with { }).ToList(),
        };
        공통속성복사(복제본);
        return 복제본;
    }

    /// <summary>(행번호,열번호)가 속한 병합영역 -- 없으면 null</summary>
    public 병합영역? 병합찾기(int 행번호, int 열번호)
    {
        // Ranges are half-open: a region at row 1 with 2 rows covers rows 1 and 2 only.
        return 병합목록.FirstOrDefault(영역 =>
            행번호 >= 영역.행 && 행번호 < 영역.행 + 영역.행수
            && 열번호 >= 영역.열 && 열번호 < 영역.열 + 영역.열수);
    }

    /// <summary>그 칸을 그릴 위치인가 -- 병합 영역이면 첫 칸만 그린다</summary>
    public bool 대표칸인가(int 행번호, int 열번호)
    {
        병합영역? 영역 = 병합찾기(행번호, 열번호);
        return 영역 == null || (영역.행 == 행번호 && 영역.열 == 열번호);
    }

    /// <summary>그 칸이 차지하는 행수·열수 (병합했으면 1보다 크다)</summary>
    public (int 행수, int 열수) 칸차지(int 행번호, int 열번호)
    {
        병합영역? 영역 = 병합찾기(행번호, 열번호);
        // Only the top-left cell of a merge reports the full span; every other covered cell
        // reports (1,1) and is not drawn on its own.
        if (영역 == null || 영역.행 != 행번호 || 영역.열 != 열번호)
        {
            return (1, 1);
        }

        return (영역.행수, 영역.열수);
    }

    /// <summary>사각형 병합 -- 겹치는 기존 영역은 빼고 넓힌 범위를 넣는다</summary>
    public void 병합하기(int 행1, int 열1, int 행2, int 열2)
    {
        (int 위, int 아래, int 왼, int 오른) = 범위넓히기(행1, 열1, 행2, 열2);

        // Any existing region touching the widened rectangle is dropped, so merges never overlap
        // after this call.
        병합목록.RemoveAll(영역 =>
            영역.행 <= 아래 && 영역.행 + 영역.행수 - 1 >= 위
            && 영역.열 <= 오른 && 영역.열 + 영역.열수 - 1 >= 왼);

        // Removal happens before this check on purpose: selecting a single cell still clears
        // merges it touched, acting as an unmerge.
        if (아래 == 위 && 오른 == 왼)
        {
            return;   // 한 칸뿐이면 병합이 아니다
        }

        // Example: rows 1..2 and cols 0..3 give a region at (1,0) with 2 rows and 4 columns.
        병합목록.Add(new 병합영역(위, 왼, 아래 - 위 + 1, 오른 - 왼 + 1));
    }

    /// <summary>범위를 겹치는 병합영역 전체가 들어차도록 넓힌다</summary>
    public (int 위, int 아래, int 왼, int 오른) 범위넓히기(int 행1, int 열1, int 행2, int 열2)
    {
        // Clamped to the grid, so out-of-range or reversed corners are accepted; with 행 or 열 at 0
        // the clamp bounds invert and Math.Clamp throws.
        int 위 = Math.Clamp(Math.Min(행1, 행2), 0, 행 - 1);
        int 아래 = Math.Clamp(Math.Max(행1, 행2), 0, 행 - 1);
        int 왼 = Math.Clamp(Math.Min(열1, 열2), 0, 열 - 1);
        int 오른 = Math.Clamp(Math.Max(열1, 열2), 0, 열 - 1);

        bool 바뀜;
        // Repeats until stable, because widening to cover one region can make it overlap another
        // region checked earlier in the pass.
        do
        {
            바뀜 = false;
            foreach (병합영역 영역 in 병합목록)
            {
                bool 겹침 = 영역.행 <= 아래
                    && 영역.행 + 영역.행수 - 1 >= 위
                    && 영역.열 <= 오른
                    && 영역.열 + 영역.열수 - 1 >= 왼;
                if (!겹침)
                {
                    continue;
                }

                int 새위 = Math.Min(위, 영역.행);
                int 새아래 = Math.Max(아래, 영역.행 + 영역.행수 - 1);
                int 새왼 = Math.Min(왼, 영역.열);
                int 새오른 = Math.Max(오른, 영역.열 + 영역.열수 - 1);
                if (새위 != 위 || 새아래 != 아래 || 새왼 != 왼 || 새오른 != 오른)
                {
                    바뀜 = true;
                }

                위 = 새위;
                아래 = 새아래;
                왼 = 새왼;
                오른 = 새오른;
            }
        }
        while (바뀜);

        return (위, 아래, 왼, 오른);
    }

    /// <summary>(행번호,열번호)가 속한 병합을 푼다</summary>
    public void 병합해제(int 행번호, int 열번호)
    {
        병합영역? 영역 = 병합찾기(행번호, 열번호);
        if (영역 != null)
        {
            병합목록.Remove(영역);
        }
    }

    /// <summary>표 크기가 줄어들었을 때 칸 밖으로 나간 병합영역을 지운다</summary>
    public void 병합정리()
    {
        // Any region that reaches past the new last row or column is removed whole, not trimmed.
        병합목록.RemoveAll(영역 => 영역.행 + 영역.행수 > 행 || 영역.열 + 영역.열수 > 열);
    }

    /// <summary>(행번호,열번호) 칸 고정 글자 -- 없으면 빈 글자</summary>
    public string 셀글자(int 행번호, int 열번호)
    {
        if (행번호 < 0 || 행번호 >= 셀문자.Length)
        {
            return "";
        }

        string[] 줄 = 셀문자[행번호];
        if (줄 == null || 열번호 < 0 || 열번호 >= 줄.Length)
        {
            return "";
        }

        return 줄[열번호] ?? "";
    }

    /// <summary>(행번호,열번호) 칸 글자 고쳐쓰기</summary>
    public void 셀글자쓰기(int 행번호, int 열번호, string 글)
    {
        if (행번호 < 0 || 행번호 >= 행 || 열번호 < 0 || 열번호 >= 열)
        {
            return;
        }

        // The whole array is rebuilt at 행×열, which also resizes ragged or stale rows to the
        // current grid; missing cells become empty strings.
        string[][] 새배열 = new string[행][];
        for (int i = 0; i < 행; i++)
        {
            새배열[i] = new string[열];
            for (int j = 0; j < 열; j++)
            {
                새배열[i][j] = 셀글자(i, j);
            }
        }

        새배열[행번호][열번호] = 글;
        셀문자 = 새배열;
    }

    /// <summary>(행번호,열번호) 칸 필드 이름 -- 없거나 비었으면 null</summary>
    public string? 셀필드읽기(int 행번호, int 열번호)
    {
        if (행번호 < 0 || 행번호 >= 셀필드.Length)
        {
            return null;
        }

        string[] 줄 = 셀필드[행번호];
        if (줄 == null || 열번호 < 0 || 열번호 >= 줄.Length)
        {
            return null;
        }

        string? 글 = 줄[열번호];
        return (글 == null || 글.Length == 0) ? null : 글;
    }

    /// <summary>(행번호,열번호) 칸 필드 글자 고쳐쓰기</summary>
    public void 셀필드쓰기(int 행번호, int 열번호, string 필드)
    {
        if (행번호 < 0 || 행번호 >= 행 || 열번호 < 0 || 열번호 >= 열)
        {
            return;
        }

        // Rebuilt like 셀글자쓰기, but missing or empty fields are stored as null, since 셀필드읽기 turns
        // empty into null.
        string[][] 새배열 = new string[행][];
        for (int i = 0; i < 행; i++)
        {
            새배열[i] = new string[열];
            for (int j = 0; j < 열; j++)
            {
                새배열[i][j] = 셀필드읽기(i, j)!;
            }
        }

        새배열[행번호][열번호] = 필드;
        셀필드 = 새배열;
    }
}
