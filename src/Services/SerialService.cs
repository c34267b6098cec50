using System.Globalization;
using DorvoVex.Models;

namespace DorvoVex.Services;

/// <summary>일련번호 개체의 번호 계산(WPF 없음).</summary>
public static class SerialService
{
    /// <summary>
    /// 순번째 라벨의 번호 — 번호마다 반복횟수만큼 되풀이하고, 최대값이 있으면 넘을 때 시작값으로 돌아간다.
    /// </summary>
    public static long 값계산(SerialObject 개체, int 순번)
    {
        long 단계 = 순번 / Math.Max(1, 개체.반복횟수);
        if (개체.최대값 > 0 && 개체.증가값 != 0)
            단계 %= Math.Max(1, (개체.최대값 - 개체.시작값) / 개체.증가값 + 1);
        return 개체.시작값 + 단계 * 개체.증가값;
    }

    /// <summary>번호를 자릿수만큼 0으로 채우고 형식패턴의 {0}에 넣은 글. 패턴이 틀리면 번호만.</summary>
    public static string 번호만들기(SerialObject 개체, int 순번)
    {
        long 값 = 값계산(개체, 순번);
        string 번호 = 개체.앞자리0채우기
            ? 값.ToString("D" + 개체.자릿수, CultureInfo.InvariantCulture)
            : 값.ToString(CultureInfo.InvariantCulture);
        try { return string.Format(CultureInfo.InvariantCulture, 개체.형식패턴, 번호); }
        catch (FormatException) { return 번호; }
    }

    /// <summary>
    /// 이 칸의 번호 차례. "페이지별"은 장마다 새로 세고, 그 밖은 인쇄 전체를 잇는다.
    /// 선택칸들 밖의 칸은 −1(번호를 찍지 않음).
    /// </summary>
    public static int 순번계산(string 적용범위, 출력문맥 문맥)
    {
        if (문맥.선택칸들 != null && !문맥.선택칸들.Contains(문맥.셀번호)) return -1;
        return 적용범위 == "페이지별" ? 문맥.인쇄순번 : 문맥.장시작순번 + 문맥.인쇄순번;
    }
}
