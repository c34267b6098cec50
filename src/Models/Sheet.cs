using System.Collections.Generic;
using System.Linq;

namespace DorvoVex.Models;

/// <summary>
/// 시트(탭 하나) 한 장 분량의 값 묶음.
/// 시트명과 셀목록(셀 번호와 글자)을 가진다.
/// </summary>
public class Sheet
{
    /// <summary>셀 1칸 가져오기 -- 없으면 만들어 둔다.</summary>
    public Cell 셀확보(int 셀번호)
    {
        // Cell numbers are not kept unique by Add elsewhere; this returns the first match, so a
        // duplicate number would shadow later cells.
        Cell? 찾은셀 = 셀목록.FirstOrDefault(c => c.셀번호 == 셀번호);

        if (찾은셀 == null)
        {
            찾은셀 = new Cell { 셀번호 = 셀번호 };
            셀목록.Add(찾은셀);
        }

        return 찾은셀;
    }

    /// <summary>빈 칸을 빼고 셀 번호 차례로 정렬</summary>
    public void 빈칸정리()
    {
        // Sort runs after removal so the result is both compact and ordered by cell number; empty
        // cells never survive this call.
        셀목록.RemoveAll(c => c.비어있음);
        셀목록.Sort((a, b) => a.셀번호.CompareTo(b.셀번호));
    }

    /// <summary>이쪽저쪽 고쳐 쓰지 않도록 시트만 따로 베낀 것</summary>
    public Sheet 복제(string 새시트명)
    {
        Sheet 시트본 = new() { 시트명 = 새시트명 };

        foreach (Cell c in 셀목록)
        {
            // Each cell is copied rather than shared, so editing the copy's cells leaves this
            // sheet unchanged.
            시트본.셀목록.Add(c.복제(c.셀번호));
        }

        return 시트본;
    }

    /// <summary>시트 이름</summary>
    public string 시트명 { get; set; } = "";

    /// <summary>셀 번호와 글자</summary>
    public List<Cell> 셀목록 { get; set; } = new();
}
