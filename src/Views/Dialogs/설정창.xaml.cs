/*
 * Shows the project's print settings and the app settings in text boxes, formatted with the
 * invariant culture. 확인 validates everything, writes the five print values back to the project and
 * saves the app settings. It then sets DialogResult to whether any print value changed, so a
 * change to the app settings alone still returns false.
 */
using System.Globalization;
using System.Windows;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// 설정 창 — 프로젝트의 인쇄 설정(매수·범위·시작 칸·보정값)과 프로그램 설정(켤 때 용지 선택·주소 검색 키).
/// 프로젝트의 인쇄 설정이 바뀌었을 때만 DialogResult가 true다.
/// </summary>
public partial class 설정창 : Window
{
    private readonly LabelProject _프로젝트;

    public 설정창(LabelProject 프로젝트)
    {
        InitializeComponent();
        _프로젝트 = 프로젝트;
        var 인쇄 = 프로젝트.인쇄;
        매수칸.Text = 인쇄.매수.ToString(CultureInfo.InvariantCulture);
        범위칸.Text = 인쇄.인쇄범위;
        시작칸칸.Text = 인쇄.시작칸.ToString(CultureInfo.InvariantCulture);
        보정X칸.Text = 인쇄.보정오프셋X.ToString(CultureInfo.InvariantCulture);
        보정Y칸.Text = 인쇄.보정오프셋Y.ToString(CultureInfo.InvariantCulture);
        켤때용지선택칸.IsChecked = AppSettings.Current.켤때용지선택;
        도로명키칸.Text = AppSettings.Current.주소키.도로명주소API키;
    }

    /// <summary>
    /// 적은 보정값으로 옮긴 보정 시트를 고른 프린터로 한 장 찍는다. 재어 본 어긋남을 보정값에 더한다.
    /// </summary>
    private void 보정시트_Click(object sender, RoutedEventArgs e)
    {
        // 보정값 has already shown its warning when it returns null, so this only has to stop.
        if (보정값() is not var (x, y)) return;
        var 규격 = _프로젝트.용지규격;
        // A cancelled printer dialog returns null and nothing is printed.
        if (출력.프린터고르기(규격, 1) is not { } 대화) return;
        var 시트 = 보정시트.그리기(규격, LayoutEngine.계산(규격), 대화.PrintQueue.FullName, x, y, 1, 1);
        대화.PrintVisual(출력.용지장면(규격, 시트, x, y), "보정 시트");
    }

    private void 확인_Click(object sender, RoutedEventArgs e)
    {
        // Checks run in order: offsets, then 매수, 시작칸, 범위. The first failure warns and returns
        // before anything in the project is written.
        if (보정값() is not var (x, y)) return;
        if (!정수(매수칸.Text, out int 매수) || 매수 < 1) { 알림("매수는 1 이상의 정수로 적으세요."); return; }
        int 총칸수 = LayoutEngine.계산(_프로젝트.용지규격).총칸수;
        // The allowed range depends on the current paper. A 21-cell sheet accepts 1 to 21.
        if (!정수(시작칸칸.Text, out int 시작칸) || 시작칸 < 1 || 시작칸 > 총칸수)
        { 알림($"시작 칸은 1부터 {총칸수} 사이의 정수로 적으세요."); return; }
        string 범위 = 범위칸.Text.Trim();
        // Only the exact text "전체" skips parsing. Any other text must resolve to at least one page
        // for the current sheet count.
        if (범위 != "전체" && 페이지범위.풀기(범위, _프로젝트.시트목록.Count).Count == 0)
        { 알림("인쇄 범위에 인쇄할 장이 없습니다. ‘전체’ 또는 ‘1-3, 5’처럼 적으세요."); return; }

        var 인쇄 = _프로젝트.인쇄;
        var 새값 = (매수, 범위, 시작칸, x, y);
        // Compares the old and new five-value tuples before assigning. Doubles are compared
        // exactly, so an offset typed as "0.50" against a stored 0.5 counts as unchanged.
        bool 바뀜 = (인쇄.매수, 인쇄.인쇄범위, 인쇄.시작칸, 인쇄.보정오프셋X, 인쇄.보정오프셋Y) != 새값;
        (인쇄.매수, 인쇄.인쇄범위, 인쇄.시작칸, 인쇄.보정오프셋X, 인쇄.보정오프셋Y) = 새값;

        AppSettings.Current.켤때용지선택 = 켤때용지선택칸.IsChecked == true;
        AppSettings.Current.주소키 = AppSettings.Current.주소키 with { 도로명주소API키 = 도로명키칸.Text.Trim() };
        AppSettings.저장();
        // Setting DialogResult closes the dialog.
        DialogResult = 바뀜;
    }

    /// <summary>보정 X·Y 칸을 mm로 읽는다(소수점은 '.'). 못 읽으면 알리고 null.</summary>
    private (double, double)? 보정값()
    {
        // Both offsets must parse. One bad box rejects the pair.
        if (실수(보정X칸.Text) is double x && 실수(보정Y칸.Text) is double y) return (x, y);
        알림("보정 X·Y는 mm 단위 숫자로 적으세요(예: -0.5).");
        return null;
    }

    /// <summary>
    /// Float style with the invariant culture also accepts "NaN" and "Infinity". IsFinite turns
    /// those into null.
    /// </summary>
    private static double? 실수(string 글) =>
        double.TryParse(글.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double 값) && double.IsFinite(값)
            ? 값 : null;

    /// <summary>
    /// The sign is allowed here. Negative or zero values are rejected by the range checks in
    /// 확인_Click.
    /// </summary>
    private static bool 정수(string 글, out int 값) =>
        int.TryParse(글.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out 값);

    private void 알림(string 글) => MessageBox.Show(this, 글, "설정", MessageBoxButton.OK, MessageBoxImage.Warning);
}
