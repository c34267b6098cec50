/*
 * Steps a number text box by one unit in the sign of 방향, so only its sign matters. Text containing
 * '.' moves by 0.1, rounded to one decimal ("2.5" with 방향 -3 gives "2.4"); other text moves by 1
 * ("7" with 5 gives "8"). Unparseable text is left untouched.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DorvoVex.Views.Controls;

/// <summary>숫자 칸을 한 단계 올리거나 내린다 — 정수는 1, 소수는 0.1씩.</summary>
public static class WheelNumber
{
    public static void 증감(TextBox 상자, int 방향)
    {
        string 글 = 상자.Text.Trim();
        if (!double.TryParse(글, NumberStyles.Float, CultureInfo.InvariantCulture, out double 값)) return;
        bool 소수 = 글.Contains('.');
        double 새값 = 소수 ? Math.Round(값 + 0.1 * Math.Sign(방향), 1) : 값 + Math.Sign(방향);
        상자.Text = 새값.ToString(소수 ? "0.0##" : "0", CultureInfo.InvariantCulture);
    }
}
