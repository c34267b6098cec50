/*
 * Holds one saved label project: the source paper spec, an ordered sheet list, print settings and
 * an optional imported data table. Everything is serialized except the orientation-derived work
 * size. 새로만들기 builds a project from a spec and seeds it with one sheet. The sheet methods add at
 * the end, copy next to the source, and refuse to delete the last sheet.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using DorvoVex.Services;

namespace DorvoVex.Models;

public class LabelProject
{
    public int 파일버전 { get; set; } = 1;
    public string 프로젝트명 { get; set; } = "새 라벨";
    public DateTimeOffset 생성일시 { get; set; } = DateTimeOffset.Now;
    public DateTimeOffset 수정일시 { get; set; } = DateTimeOffset.Now;
    public string 원본규격코드 { get; set; } = "";
    public PaperSpec 용지규격 { get; set; } = new();
    public List<Sheet> 시트목록 { get; set; } = new();
    public 인쇄설정 인쇄 { get; set; } = new();
    public 데이터연결? 데이터 { get; set; }

    // 용지 규격은 세로 기준으로 저장하고, 화면과 출력은 작업판만 눕힌다.
    public string 용지방향 { get; set; } = "세로";

    /// <summary>
    /// Only the exact string "가로" lays the board down; any other value keeps the portrait size.
    /// </summary>
    [JsonIgnore] public bool 눕힘 => 용지방향 == "가로";
    /// <summary>
    /// When laid down, width and height swap: a 63.5 x 38.1 mm label gives a board 38.1 mm wide and
    /// 63.5 mm high, while the stored spec stays as it is.
    /// </summary>
    [JsonIgnore] public double 작업너비 => 눕힘 ? 용지규격.라벨.높이 : 용지규격.라벨.너비;
    [JsonIgnore] public double 작업높이 => 눕힘 ? 용지규격.라벨.너비 : 용지규격.라벨.높이;

    public static LabelProject 새로만들기(PaperSpec 규격, string 원본코드)
    {
        LabelProject 프로젝트 = new() { 원본규격코드 = 원본코드, 용지규격 = 규격 };
        // An empty spec name falls back to the default project name.
        프로젝트.프로젝트명 = 규격.규격명.Length > 0 ? 규격.규격명 : "새 라벨";
        프로젝트.시트추가();
        return 프로젝트;
    }

    public Sheet 시트추가()
    {
        // The name is the count after adding, so with sheets 1 and 2 the new one is "3". After
        // deleting sheet 2 of three, the next sheet is also named "3".
        Sheet 시트 = new() { 시트명 = (시트목록.Count + 1).ToString() };
        시트목록.Add(시트);
        return 시트;
    }

    public Sheet 시트복제(int 시트인덱스)
    {
        // The copy is inserted right after its source but named by the new count. An index outside
        // the list throws from the list indexer.
        Sheet 복제본 = 시트목록[시트인덱스].복제((시트목록.Count + 1).ToString());
        시트목록.Insert(시트인덱스 + 1, 복제본);
        return 복제본;
    }

    public bool 시트삭제(int 시트인덱스)
    {
        // The caller gets false instead of losing the last sheet; an out-of-range index still
        // throws from RemoveAt.
        if (시트목록.Count <= 1)
        {
            return false;
        }

        시트목록.RemoveAt(시트인덱스);
        return true;
    }
}

// 인쇄 위치 보정값은 mm 단위
public class 인쇄설정
{
    public int 매수 { get; set; } = 1;
    public string 인쇄범위 { get; set; } = "전체";
    public int 시작칸 { get; set; } = 1;
    /// <summary>
    /// These mm offsets belong to the project and sit apart from the calibration offset inside the
    /// paper spec.
    /// </summary>
    public double 보정오프셋X { get; set; }
    public double 보정오프셋Y { get; set; }
}

/// <summary>
/// 엑셀·CSV 자료 연결 — 가져온 시점의 표(필드·행)를 프로젝트가 직접 담는다.
/// </summary>
public class 데이터연결
{
    public string 소스종류 { get; set; } = "csv";
    public string 파일경로 { get; set; } = "";
    public string 시트명 { get; set; } = "";
    public List<string> 필드목록캐시 { get; set; } = new();
    public List<int> 출력행 { get; set; } = new();
    public bool 첫행이필드명 { get; set; } = true;
    public string 인코딩 { get; set; } = "";
    public string 구분자 { get; set; } = "";
    public List<string> 사용필드 { get; set; } = new();

    /// <summary>가져온 자료 행.</summary>
    public List<string[]> 행 { get; set; } = new();

    /// <summary>
    /// Builds a new 자료표 on each call from only the cached field names and stored rows.
    /// </summary>
    public 자료표 자료표() => new(필드목록캐시, 행);

    /// <summary>표시용 요약.</summary>
    public string 요약 => $"데이터 {행.Count}건 연결";
}
