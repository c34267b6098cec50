using DorvoVex.Models;

namespace DorvoVex.Services;

/// <summary>용지 위 라벨 한 칸의 자리. 셀번호는 1부터, 좌표·크기는 용지 왼쪽 위에서 mm.</summary>
public record 셀좌표(int 셀번호, double X, double Y, double 너비, double 높이);

/// <summary>한 장의 배치. 셀목록은 1번 칸부터 행 단위로 늘어선다.</summary>
public record 배치결과(IReadOnlyList<셀좌표> 셀목록, int 열, int 행)
{
    public int 총칸수 => 셀목록.Count;
}

/// <summary>규격에서 라벨 칸들이 용지 어디에 놓이는지 계산한다.</summary>
public static class LayoutEngine
{
    public static 배치결과 계산(PaperSpec 규격)
    {
        var 라벨 = 규격.라벨;
        var 배치 = 규격.배치값;
        var 여백 = 규격.여백값;
        // 피치가 주어지면 피치를, 아니면 라벨 크기 + 간격을 쓴다
        double 가로피치 = 배치.가로피치 > 0 ? 배치.가로피치 : 라벨.너비 + 배치.가로간격;
        double 세로피치 = 배치.세로피치 > 0 ? 배치.세로피치 : 라벨.높이 + 배치.세로간격;
        int 열 = 배치.열 > 0 ? 배치.열 : 들어가는수(규격.용지.너비, 라벨.너비, 가로피치, 여백.최소);
        int 행 = 배치.행 > 0 ? 배치.행 : 들어가는수(규격.용지.높이, 라벨.높이, 세로피치, 여백.최소);

        double 시작X = 여백.좌, 시작Y = 여백.상;
        if (배치.방식 == "auto" && 배치.정렬 == "center")
        {
            시작X = (규격.용지.너비 - ((열 - 1) * 가로피치 + 라벨.너비)) / 2;
            시작Y = (규격.용지.높이 - ((행 - 1) * 세로피치 + 라벨.높이)) / 2;
        }

        int 칸수 = 배치.총칸수 > 0 ? Math.Min(배치.총칸수, 열 * 행) : 열 * 행;
        var 목록 = new List<셀좌표>(칸수);
        for (int i = 0; i < 칸수; i++)
        {
            목록.Add(new 셀좌표(i + 1, 시작X + i % 열 * 가로피치, 시작Y + i / 열 * 세로피치, 라벨.너비, 라벨.높이));
        }
        return new 배치결과(목록, 열, 행);
    }

    /// <summary>floor((용지 − 2×최소여백 + 간격) / 피치), 적어도 1. 작은 오차로 한 칸을 잃지 않게 조금 더한다.</summary>
    private static int 들어가는수(double 용지, double 크기, double 피치, double 최소여백)
        => Math.Max(1, (int)Math.Floor((용지 - 2 * 최소여백 + 피치 - 크기) / 피치 + 1e-9));
}
