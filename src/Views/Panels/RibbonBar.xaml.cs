/*
 * A ribbon control that turns menu clicks, tab switches, view toggles and format-field edits into
 * outward events keyed by strings. In the other direction, it takes selection and history state
 * from its host to enable buttons and fill the format fields. While the host-driven 서식반영 writes
 * values into the combo boxes and color pickers, the _맞추는중 flag is set. This stops the change
 * handlers fired by those writes from echoing the values back as 서식변경. Selection-dependent buttons
 * are found by walking the logical tree under RibbonHome and matching each Tag against a fixed set
 * of command names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorvoVex.Models;
using DorvoVex.Services;
using static DorvoVex.Services.ObjectCommands;

namespace DorvoVex.Views.Panels;

/// <summary>
/// 리본 바. 파일 메뉴, 탭, 서식 칸, 보기 토글을 다루고 명령을 바깥으로 알린다.
/// </summary>
public partial class RibbonBar : UserControl
{
    public event Action<string>? 명령요청;
    public event Action<string, bool>? 보기토글;
    /// <summary>서식 칸 값이 바뀌면 (키, 값)으로 알린다 (글꼴, 글자크기, 글자색, 채움색, 선두께).</summary>
    public event Action<string, string>? 서식변경;

    // 선택이 바뀔 때 칸을 맞추는 동안 서식변경이 다시 일지 않도록 막는 깃발.
    private bool _맞추는중;

    public RibbonBar()
    {
        InitializeComponent();
        // The list is filled before the default is assigned, so the default font can be selected
        // as an existing item.
        FontCatalog.콤보채우기(글꼴선택);
        글꼴선택.SelectedItem = FontCatalog.기본글꼴;

        // Color pickers report through their own event rather than SelectionChanged, so the guard
        // flag has to be checked here too.
        글자색선택.색변경됨 += hex => { if (!_맞추는중) 서식변경?.Invoke("글자색", hex); };
        채움색선택.색변경됨 += hex => { if (!_맞추는중) 서식변경?.Invoke("채움색", hex); };
    }

    private void FileMenu_Click(object sender, RoutedEventArgs e) => FileMenuPopup.IsOpen = true;
    private void ShapeMenu_Click(object sender, RoutedEventArgs e)
    {
        // The clicked element becomes the anchor, so the popup opens beside whichever button
        // raised it.
        ShapeMenuPopup.PlacementTarget = sender as UIElement;
        ShapeMenuPopup.IsOpen = true;
    }

    private void Command_Click(object sender, RoutedEventArgs e)
    {
        // This handler serves buttons on the ribbon and inside both popups, so both popups are
        // closed first. A missing or empty Tag raises nothing.
        FileMenuPopup.IsOpen = false;
        ShapeMenuPopup.IsOpen = false;
        if ((sender as FrameworkElement)?.Tag is string 명령 && 명령.Length > 0)
            명령요청?.Invoke(명령);
    }

    private void Tab_Checked(object sender, RoutedEventArgs e)
    {
        // RibbonHome stays null until InitializeComponent assigns it, and a Checked raised before
        // then is ignored.
        if (RibbonHome == null) return;
        if ((sender as FrameworkElement)?.Tag is string tag)
        {
            // Tags "1" to "4" show exactly one of Home, Insert, Data and View. Any other tag hides
            // all four.
            RibbonHome.Visibility = tag == "1" ? Visibility.Visible : Visibility.Collapsed;
            RibbonInsert.Visibility = tag == "2" ? Visibility.Visible : Visibility.Collapsed;
            RibbonData.Visibility = tag == "3" ? Visibility.Visible : Visibility.Collapsed;
            RibbonView.Visibility = tag == "4" ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void View_Toggle(object sender, RoutedEventArgs e)
    {
        if (sender is System.Windows.Controls.Primitives.ToggleButton t && t.Tag is string key)
            보기토글?.Invoke(key, t.IsChecked == true);
    }

    private void 서식_변경(object sender, SelectionChangedEventArgs e)
    {
        if (_맞추는중) return;
        if (sender is not ComboBox cb) return;
        // The value comes from the ComboBoxItem content, a string item, any other item's ToString,
        // or, when nothing is selected, the typed text of an editable combo.
        string value = cb.SelectedItem is ComboBoxItem cbi ? cbi.Content?.ToString() ?? "" :
                       cb.SelectedItem is string s ? s :
                       cb.SelectedItem != null ? cb.SelectedItem.ToString() ?? "" : cb.IsEditable ? cb.Text.Trim() : "";
        if (value.Length == 0) return;
        // Only the three format combos map to a key, and any other sender raises nothing.
        string key = cb == 글꼴선택 ? "글꼴" : cb == 글자크기선택 ? "글자크기" : cb == 선두께선택 ? "선두께" : "";
        if (key == "") return;
        서식변경?.Invoke(key, value);
    }
    private void 글자크기_입력(object sender, KeyEventArgs e)
    {
        // The text is parsed with the invariant culture, so "10.5" reads the same on any locale.
        // Only positive sizes are sent. Enter is marked handled even when parsing fails.
        if (e.Key != Key.Enter) return;
        if (double.TryParse(글자크기선택.Text.Trim(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double v) && v > 0)
            서식변경?.Invoke("글자크기", v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        e.Handled = true;
    }

    /// <summary>용지 방향 글을 가로/세로로 바꾼다.</summary>
    public void 용지방향반영(bool 눕힘) => 용지방향글.Text = 눕힘 ? "용지방향 · 가로" : "용지방향 · 세로";

    /// <summary>선택이 있어야 하는 홈 탭 명령을 선택 수에 맞춰 켜고 끈다. 간격 맞추기는 셋 이상일 때.</summary>
    public void 선택상태반영(int 선택개수)
    {
        // For example, with two objects selected, 복사 is enabled but 가로간격 and 세로간격 stay disabled.
        // With none selected, every matched button is disabled.
        foreach (var 단추 in 선택명령단추(RibbonHome))
            단추.IsEnabled = 단추.Tag is "가로간격" or "세로간격" ? 선택개수 >= 3 : 선택개수 > 0;
    }

    private static readonly HashSet<string> _선택명령 = new()
    {
        "잘라내기", "복사", "삭제", "맨앞으로", "앞으로", "뒤로", "맨뒤로", "왼쪽맞춤", "가운데맞춤", "오른쪽맞춤",
        "위맞춤", "중간맞춤", "아래맞춤", "가로간격", "세로간격", "회전", "좌우뒤집기", "상하뒤집기", "잠금",
    };

    /// <summary>
    /// A matching Button is yielded without looking at its children. Every other node is searched
    /// recursively.
    /// </summary>
    private static IEnumerable<Button> 선택명령단추(DependencyObject 부모) =>
        LogicalTreeHelper.GetChildren(부모).OfType<DependencyObject>().SelectMany(자식 =>
            자식 is Button { Tag: string 명령 } 단추 && _선택명령.Contains(명령) ? new[] { 단추 } : 선택명령단추(자식));

    public void 서식반영(LabelObject? 개체) => 서식반영(개체 == null ? System.Array.Empty<LabelObject>() : new[] { 개체 });

    /// <summary>선택된 개체(들)의 서식을 칸에 맞춘다. 여럿이면 같은 값이 하나일 때만 보이고, 아니면 비운다.
    /// 각 서식 칸을 쓸 수 있는지도 선택에 맞춰 켜고 끈다.</summary>
    public void 서식반영(IReadOnlyList<LabelObject> 선택)
    {
        // The finally block clears the flag even on the early return for an empty selection.
        _맞추는중 = true;
        try
        {
            칸활성반영(선택);
            // With nothing selected, only the enabled state changes, and the field values are left
            // as they were.
            if (선택.Count == 0) return;
            var 값들 = 선택.Select(서식읽기).ToList();
            콤보맞추기(글꼴선택, 하나뿐(값들.Select(v => v.글꼴)) ?? "");
            // For example, sizes 10 and 10 show "10", while 10 and 12 give null and clear the
            // field. A single line width of 0.5 shows "0.5 mm".
            콤보맞추기(글자크기선택, 하나뿐(값들.Select(v => v.글자크기)) is double s ? N(s) : "");
            콤보맞추기(선두께선택, 하나뿐(값들.Select(v => v.선두께)) is double t ? N(t) + " mm" : "");
            색맞추기(글자색선택, 하나뿐(값들.Select(v => v.전경색)));
            색맞추기(채움색선택, 하나뿐(값들.Select(v => v.채움색)));
            var 스타일 = 선택.Select(글자스타일읽기).ToList();
            굵게버튼.IsChecked = 스타일.All(k => k.굵게) && 스타일.Count > 0;
            기울임버튼.IsChecked = 스타일.All(k => k.기울임) && 스타일.Count > 0;
            밑줄버튼.IsChecked = 스타일.All(k => k.밑줄) && 스타일.Count > 0;
        }
        finally { _맞추는중 = false; }
    }

    /// <summary>값이 전부 같고 비지 않으면 그 값, 아니면 null(서로 섞였거나 전부 비었을 때).</summary>
    private static T? 하나뿐<T>(IEnumerable<T?> 값들) where T : struct
    {
        // Nulls are skipped. For example, [null, 3, 3] gives 3, [3, 4] gives null, and all nulls
        // give null.
        T? 하나 = null;
        foreach (var v in 값들)
        {
            if (v == null) continue;
            if (!하나.HasValue) 하나 = v;
            else if (!EqualityComparer<T>.Default.Equals(하나.Value, v.Value)) return null;
        }
        return 하나;
    }
    private static string? 하나뿐(IEnumerable<string?> 값들)
    {
        string? 하나 = null;
        foreach (var v in 값들)
        {
            // Empty strings count as missing, just like null.
            if (v == null || v.Length == 0) continue;
            if (하나 == null) 하나 = v;
            else if (하나 != v) return null;
        }
        return 하나;
    }

    /// <summary>선택된 개체(들)에 맞춰 각 서식 칸을 쓸 수 있는지 정한다. 여럿이면 모두에 쓸 수 있는 칸만 켠다.</summary>
    private void 칸활성반영(IReadOnlyList<LabelObject> 선택)
    {
        // One selected object uses its own flags, and no selection passes null. Several selected
        // objects get the AND of every object's flags.
        var 대상 = 서식대상읽기(선택.Count == 1 ? 선택[0] : null);
        if (선택.Count > 1)
        {
            var 대상들 = 선택.Select(서식대상읽기).ToList();
            대상 = new 서식대상(
                대상들.All(t => t.글꼴),
                대상들.All(t => t.글자크기),
                대상들.All(t => t.굵게),
                대상들.All(t => t.기울임),
                대상들.All(t => t.밑줄),
                대상들.All(t => t.정렬),
                대상들.All(t => t.전경색),
                대상들.All(t => t.채움색),
                대상들.All(t => t.선두께));
        }
        글꼴선택.IsEnabled = 대상.글꼴;
        글자크기선택.IsEnabled = 대상.글자크기;
        굵게버튼.IsEnabled = 대상.굵게;
        기울임버튼.IsEnabled = 대상.기울임;
        밑줄버튼.IsEnabled = 대상.밑줄;
        정렬왼쪽버튼.IsEnabled = 대상.정렬;
        정렬가운데버튼.IsEnabled = 대상.정렬;
        정렬오른쪽버튼.IsEnabled = 대상.정렬;
        글자색선택.IsEnabled = 대상.전경색;
        채움색선택.IsEnabled = 대상.채움색;
        선두께선택.IsEnabled = 대상.선두께;
    }

    private static void 콤보맞추기(ComboBox 콤보, string 값) => Controls.콤보맞춤.고르기(콤보, 값);
    private static void 색맞추기(Controls.ColorPickerCombo 칸, string? 색)
    {
        // A null or empty color clears the picker instead of assigning a value.
        if (!string.IsNullOrEmpty(색)) 칸.색상Hex = 색; else 칸.비우기();
    }
    /// <summary>
    /// The "0.##" format keeps at most two decimals and drops trailing zeros, so 12 gives "12" and
    /// 10.5 gives "10.5".
    /// </summary>
    private static string N(double v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    public void 이력상태반영(bool 되돌리기가능, bool 다시하기가능)
    {
        실행취소버튼.IsEnabled = 되돌리기가능;
        다시실행버튼.IsEnabled = 다시하기가능;
    }
}
