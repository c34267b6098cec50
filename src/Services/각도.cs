namespace DorvoVex.Services;

public static class 각도
{
    /// <summary>같은 각을 [0, 360)으로 돌려 놓는다.</summary>
    public static double 정규화(double 값)
    {
        double 나머지 = 값 % 360;
        return 나머지 < 0 ? 나머지 + 360 : 나머지;
    }
}
