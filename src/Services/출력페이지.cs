using DorvoVex.Models;

namespace DorvoVex.Services;

/// <summary>출력할 한 장 — 몇 번째 시트를, 몇 번째 칸부터, 앞 장들이 찍은 칸 수 다음부터 찍는다.</summary>
public record 출력장(int 시트인덱스, int 시작칸, int 장시작순번);

/// <summary>프로젝트의 인쇄 설정을 출력할 장 목록으로 푼다.</summary>
public static class 출력페이지
{
    /// <summary>
    /// "전체"면 모든 시트, 아니면 인쇄범위를 페이지 번호로 읽는다. 시작칸은 첫 장에만 쓰고,
    /// 장시작순번은 앞 장들이 찍은 칸 수(시작칸부터 총칸수까지)를 더해 자료·일련번호가 장을 넘어 이어진다.
    /// </summary>
    public static List<출력장> 장목록(LabelProject 프로젝트, int 총칸수)
    {
        int 시트수 = 프로젝트.시트목록.Count;
        List<int> 번호들 = 프로젝트.인쇄.인쇄범위 == "전체"
            ? Enumerable.Range(1, 시트수).ToList()
            : 페이지범위.풀기(프로젝트.인쇄.인쇄범위, 시트수);
        List<출력장> 장들 = new();
        int 시작칸 = Math.Max(1, 프로젝트.인쇄.시작칸);
        int 순번 = 0;
        foreach (int 번호 in 번호들)
        {
            장들.Add(new 출력장(번호 - 1, 시작칸, 순번));
            순번 += Math.Max(0, 총칸수 - 시작칸 + 1);
            시작칸 = 1;
        }
        return 장들;
    }

    /// <summary>
    /// 그 시트가 인쇄될 장. 인쇄 범위 밖의 시트는 모든 시트를 1번 칸부터 찍을 때의 장
    /// (시작칸이 1이면 자료 박기가 행을 놓은 자리와 같다) — 미리보기와 이미지 내보내기가 함께 쓴다.
    /// </summary>
    public static 출력장 시트의장(LabelProject 프로젝트, int 총칸수, int 시트인덱스) =>
        장목록(프로젝트, 총칸수).Find(장 => 장.시트인덱스 == 시트인덱스) ?? new 출력장(시트인덱스, 1, 시트인덱스 * 총칸수);
}
