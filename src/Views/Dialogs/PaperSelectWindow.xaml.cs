/*
 * Drives a paper picker dialog in which three linked selectors narrow the library's specs from
 * paper category to product category to a single spec, and the chosen spec is drawn on the right
 * with its layout figures. Changes cascade one way: 제품구분채우기, then 규격채우기, then 미리보기갱신, and each
 * fill method calls the next once its own list is built. The shared _채우는중 flag mutes the selection
 * handlers while lists are filled, so a selection made in code never starts a second, overlapping
 * refill. The search box and 규격으로이동 jump straight to a spec by walking the same cascade, and 선택규격
 * is set before DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DorvoVex.Interop;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// 용지 선택 창
///
///  · 검색어          → 규격코드·이름·제품구분으로 검색
///  · 용지 구분 목록  → 어떤 용지에 쓸지
///  · 제품 구분 목록  → 용지별 라벨 종류
///  · 규격 목록       → 세부 규격 (클릭하면 미리보기)
///  · 오른쪽          → 선택한 용지 그림 + 배열 정보
///
/// 용지를 고르면 DialogResult=true 로 닫고 호출한 쪽이 선택규격을 읽는다.
/// </summary>
public partial class PaperSelectWindow : Window
{
    private readonly 용지라이브러리 _라이브러리;

    /// <summary>선택한 규격. 고르지 않고 닫으면 null.</summary>
    public PaperSpec? 선택규격 { get; private set; }

    /// <summary>
    /// Starts true, so every selection and checkbox event raised by InitializeComponent and the
    /// first fill is ignored; the constructor clears it once the paper combo is filled.
    /// </summary>
    private bool _채우는중 = true;

    // 제품구분 목록의 맨 위 항목
    private const string 전체선택 = "\u0001전체라벨";

    /// <param name="라이브러리">용지 데이터</param>
    /// <param name="처음선택코드">
    ///   편집창에서 연 경우 지금 사용자가 쓰는 용지의 코드.
    ///   해당 용지와 그 용지의 제품구분 목록을 미리 선택해 둔다.
    ///   null 이면 맨 앞 용지를 선택한다.
    /// </param>
    public PaperSelectWindow(용지라이브러리 라이브러리, string? 처음선택코드 = null)
    {
        InitializeComponent();
        창꾸미기.크롬테두리(this);
        _라이브러리 = 라이브러리;

        출처문구.Text = $"용지목록 {라이브러리.규격목록.Count}종";
        // Setting IsChecked raises the checkbox event, but the flag is still true here, so the
        // setting is not written back while the window opens.
        켤때보이기.IsChecked = AppSettings.Current.켤때용지선택;

        용지구분채우기();
        _채우는중 = false;

        // When the starting code is found, 규격으로이동 runs the whole cascade itself and the
        // constructor returns early; a null or unknown code falls through to filling the lists for
        // the first paper category.
        if (처음선택코드 != null)
        {
            PaperSpec? 찾은 = _라이브러리.코드로찾기(처음선택코드);
            if (찾은 != null)
            {
                규격으로이동(찾은);
                return;
            }
        }
        제품구분채우기();
    }

    // ──────────────────────────────────────────────────────────
    //  목록 채우기
    // ──────────────────────────────────────────────────────────
    private void 용지구분채우기()
    {
        foreach (string 이름 in _라이브러리.카테고리.용지구분목록)
        {
            용지구분선택.Items.Add(new ComboBoxItem { Content = 이름 });
        }

        if (용지구분선택.Items.Count > 0)
        {
            // Selecting index 0 fires 용지구분_변경, which returns at once because the flag is still
            // set; the constructor fills the product list afterwards by itself.
            용지구분선택.SelectedIndex = 0;
        }
    }

    private string 현재용지구분
        => (용지구분선택.SelectedItem as ComboBoxItem)?.Content as string ?? "";

    private void 제품구분채우기()
    {
        // Saves and restores the flag rather than clearing it, so a call made while an outer
        // caller holds the mute leaves that mute in effect.
        bool 되돌림 = _채우는중; _채우는중 = true;
        try
        {
            제품구분목록.Items.Clear();

            string 용지구분 = 현재용지구분;

            // 맨 위: 이 용지로 고를 수 있는 전체
            int 전체 = _라이브러리.규격목록.Count(s => s.용지구분 == 용지구분);
            // The top row and its divider appear only when the current paper category has at least
            // one spec; its Tag is the constant, and 현재제품구분 compares Tags, not the display text.
            if (전체 > 0)
            {
                var 맨위 = 항목만들기("전체 라벨", $"{전체}종", 굵게: true);
                맨위.Tag = 전체선택;
                제품구분목록.Items.Add(맨위);
                제품구분목록.Items.Add(구분선());
            }

            foreach (string 이름 in _라이브러리.카테고리.제품구분목록)
            {
                int 개수 = _라이브러리.규격찾기(용지구분, 이름).Count;
                // Product categories with no specs for this paper are left out of the list.
                if (개수 == 0) continue;

                제품구분목록.Items.Add(항목만들기(이름, $"{개수}종"));
            }

            if (제품구분목록.Items.Count > 0)
            {
                제품구분목록.SelectedIndex = 0;
            }
        }
        finally { _채우는중 = 되돌림; }
        // Called after the finally, so the flag is already restored; the index-0 selection above
        // was muted, so this is the single refresh of the spec list.
        규격채우기();
    }

    private string 현재제품구분
        => (제품구분목록.SelectedItem as ListBoxItem)?.Tag as string ?? "";

    private void 규격채우기()
    {
        bool 되돌림 = _채우는중; _채우는중 = true;
        try
        {
            규격목록.Items.Clear();

            // "전체 라벨"이면 선택한 용지의 규격을 규격코드 순으로 모두 모은다
            IEnumerable<PaperSpec> 보여줄것 =
                현재제품구분 == 전체선택
                    ? _라이브러리.규격목록
                        .Where(s => s.용지구분 == 현재용지구분)
                        .OrderBy(s => s.규격코드, 코드정렬)
                    : _라이브러리.규격찾기(현재용지구분, 현재제품구분);

            // Each spec runs through LayoutEngine.계산 only to show its cell count on the badge; the
            // spec itself goes into Tag, where 현재규격 reads it back.
            foreach (PaperSpec 규격 in 보여줄것)
            {
                var 배치 = LayoutEngine.계산(규격);
                var 항목 = 항목만들기(규격.규격코드, $"{배치.총칸수}칸", 규격.제품구분);
                항목.Tag = 규격;
                규격목록.Items.Add(항목);
            }

            if (규격목록.Items.Count > 0)
            {
                규격목록.SelectedIndex = 0;
            }
        }
        finally { _채우는중 = 되돌림; }
        // Same pattern as above: the muted index-0 selection is followed by one explicit preview
        // refresh.
        미리보기갱신();
    }

    // 숫자가 들어 있는 문자열은 숫자 크기로 비교한다.
    // 그대로 비교하면 "신권명함 10칸"이 "2칸"보다 앞에 온다.
    private static readonly IComparer<string> 코드정렬 =
        Comparer<string>.Create(StrCmpLogicalW);

    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int StrCmpLogicalW(string a, string b);

    /// <summary>목록의 한 줄. 오른쪽에 칸수 같은 보조 정보를 단다.</summary>
    private static ListBoxItem 항목만들기(string 이름, string 배지, string? 보조 = null, bool 굵게 = false)
    {
        var 줄 = new DockPanel { LastChildFill = true };

        // 칸수 배지 (accent 배경 + 흰 글씨)
        var 칸수틀 = new Border
        {
            Background = (Brush)Application.Current.FindResource("Accent"),
            CornerRadius = new CornerRadius(5), Padding = new Thickness(9, 2, 9, 2),
            MinWidth = 42, VerticalAlignment = VerticalAlignment.Center,
        };
        칸수틀.Child = new TextBlock
        {
            Text = 배지, Foreground = Brushes.White, FontSize = 10,
            TextAlignment = TextAlignment.Center,
        };
        // The badge is added first and docked right; with LastChildFill, the name part added after
        // it takes the remaining width and trims with an ellipsis.
        DockPanel.SetDock(칸수틀, Dock.Right);
        줄.Children.Add(칸수틀);

        var 이름표 = new TextBlock
        {
            Text = 이름, FontSize = 12.5,
            FontWeight = 굵게 ? FontWeights.Bold : FontWeights.Normal,
            VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
        };

        if (보조 == null)
        {
            이름표.Margin = new Thickness(0, 0, 8, 0);
            줄.Children.Add(이름표);
        }
        else
        {
            var 이름칸 = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 0, 8, 0) };
            DockPanel.SetDock(이름표, Dock.Left);
            이름칸.Children.Add(이름표);
            이름칸.Children.Add(new TextBlock
            {
                Text = 보조, FontSize = 11, Foreground = (Brush)Application.Current.FindResource("Text3"),
                VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(8, 0, 0, 0),
            });
            줄.Children.Add(이름칸);
        }

        // Tag defaults to the display name, which is what product rows are matched by; spec rows
        // and the top row overwrite it afterwards.
        return new ListBoxItem { Content = 줄, Tag = 이름, Padding = new Thickness(10, 7, 10, 7) };
    }

    /// <summary>제품구분 목록 맨 위 "전체 라벨" 아래에 두는 구분선</summary>
    private static ListBoxItem 구분선()
    {
        // Disabled, unfocusable and not hit-testable, so the divider cannot be chosen with mouse
        // or keyboard.
        var 칸 = new ListBoxItem { IsEnabled = false, Focusable = false, IsHitTestVisible = false, Padding = new Thickness(12, 3, 12, 3) };
        칸.Content = new Border
        {
            Height = 1, Background = (Brush)Application.Current.FindResource("Line"),
        };
        return 칸;
    }

    private PaperSpec? 현재규격
        => (규격목록.SelectedItem as ListBoxItem)?.Tag as PaperSpec;

    private void 규격으로이동(PaperSpec 규격)
    {
        // The paper category is selected under the mute so 용지구분_변경 does not refill; 제품구분채우기 is
        // then called once by hand.
        _채우는중 = true;
        try
        {
            foreach (ComboBoxItem 항목 in 용지구분선택.Items)
            {
                if ((항목.Content as string) == 규격.용지구분)
                {
                    항목.IsSelected = true; break;
                }
            }
        }
        finally { _채우는중 = false; }
        제품구분채우기();

        _채우는중 = true;
        try
        {
            // Product rows are matched on Tag against the spec's product category; if none
            // matches, the row selected by the fill stays selected.
            foreach (ListBoxItem 항목 in 제품구분목록.Items)
            {
                if (항목.Tag as string == 규격.제품구분)
                {
                    제품구분목록.SelectedItem = 항목; break;
                }
            }
        }
        finally { _채우는중 = false; }
        규격채우기();

        // This last selection is not muted, so 규격_변경 fires and redraws the preview for the matched
        // spec instead of the first row.
        foreach (ListBoxItem 항목 in 규격목록.Items)
        {
            if (항목.Tag is PaperSpec s && s.규격코드 == 규격.규격코드)
            {
                규격목록.SelectedItem = 항목; break;
            }
        }
    }

    // ──────────────────────────────────────────────────────────
    //  오른쪽 미리보기 갱신
    // ──────────────────────────────────────────────────────────
    private void 미리보기갱신()
    {
        var 규격 = 현재규격;
        선택버튼.IsEnabled = 규격 != null;

        if (규격 == null)
        {
            선택코드.Text = "—";
            선택이름.Text = "용지를 선택하세요";
            선택칸수틀.Visibility = Visibility.Collapsed;
            칸수오버레이.Text = "";
            미리보기호스트.Content = null;
            // A zero size hides the paper shadow while nothing is selected.
            용지그림자.Width = 용지그림자.Height = 0;
            규격표.Children.Clear();
            return;
        }

        var 배치 = LayoutEngine.계산(규격);

        선택코드.Text = 규격.규격코드;
        선택이름.Text = 규격.용지구분 + " · " + 규격.제품구분;
        선택칸수.Text = $"{배치.총칸수}칸";
        선택칸수틀.Visibility = Visibility.Visible;
        칸수오버레이.Text = $"{배치.총칸수}칸";

        // 미리보기: 비주얼을 만들어 프레임워크 요소로 감싸 배율을 건다
        var 그림 = new ContainerVisual();
        그림.Children.Add(SheetRenderer.용지배열그리기(규격, 배치.셀목록, 0));
        // The renderer draws in millimetres; this scale turns them into device-independent units
        // that match the host size set below.
        그림.Transform = new ScaleTransform(SheetRenderer.MM_TO_DIP, SheetRenderer.MM_TO_DIP);

        double 가로 = 규격.용지.너비 * SheetRenderer.MM_TO_DIP;
        double 세로 = 규격.용지.높이 * SheetRenderer.MM_TO_DIP;

        // Fits the paper inside a 250×330 box while keeping its proportions: for a paper of
        // 800×1100 units, 250/800 = 0.3125 and 330/1100 = 0.3, so 0.3 is used and the preview is
        // 240×330.
        double 축소 = Math.Min(250 / 가로, 330 / 세로);   // 250×330 에 맞춘다
        // A LayoutTransform is used, so the surrounding layout measures the scaled size rather
        // than the full paper size.
        var 호스트 = new 미리보기호스트틀(그림)
        {
            Width = 가로, Height = 세로,
            LayoutTransform = new ScaleTransform(축소, 축소),
        };
        미리보기호스트.Content = 호스트;

        // The shadow gets the scaled paper size so that it sits exactly behind the preview.
        용지그림자.Width = 가로 * 축소;
        용지그림자.Height = 세로 * 축소;

        규격표채우기(규격, 배치);
    }

    private void 규격표채우기(PaperSpec 규격, 배치결과 배치)
    {
        규격표.Children.Clear();

        void 줄추가(string 이름, string 값)
        {
            // A divider goes before every row except the first, so the four rows get three
            // dividers.
            if (규격표.Children.Count > 0)
            {
                규격표.Children.Add(new Border { Height = 1, Background = (Brush)Application.Current.FindResource("Line") });
            }
            var 칸 = new Grid { Margin = new Thickness(0, 7, 0, 7) };
            칸.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
            칸.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var 이름표 = new TextBlock
            {
                Text = 이름, FontSize = 11.5, Foreground = (Brush)Application.Current.FindResource("Text3"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            var 값표 = new TextBlock
            {
                Text = 값, FontSize = 11.5, FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(값표, 1);
            칸.Children.Add(이름표); 칸.Children.Add(값표);
            규격표.Children.Add(칸);
        }

        줄추가("용지 크기", N(규격.용지.너비) + " × " + N(규격.용지.높이) + " mm");
        줄추가("라벨 크기", 규격.둥근형태
            ? "지름 " + N(규격.라벨.너비) + " mm"
            : N(규격.라벨.너비) + " × " + N(규격.라벨.높이) + " mm");
        줄추가("배열", $"{배치.열} × {배치.행} = {배치.총칸수}칸");
        줄추가("여백", $"상 {N(규격.여백값.상)} · 하 {N(규격.여백값.하)} · " +
                    $"좌 {N(규격.여백값.좌)} · 우 {N(규격.여백값.우)} mm");
    }

    /// <summary>
    /// Formats with at most two decimals, drops trailing zeros and always uses a dot: 10 gives
    /// "10", 12.5 gives "12.5" and 3.456 gives "3.46".
    /// </summary>
    private static string N(double 값)
        => 값.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    // ──────────────────────────────────────────────────────────
    //  이벤트
    // ──────────────────────────────────────────────────────────
    private void 검색_Click(object sender, RoutedEventArgs e) => 검색실행();

    private void 검색어_변경(object sender, TextChangedEventArgs e) => 검색실행();

    private void 검색실행()
    {
        // Ignored while lists are being filled.
        if (_채우는중) return;

        string 낱말 = 검색어.Text.Trim();
        if (낱말.Length == 0)
        {
            검색결과틀.Visibility = Visibility.Collapsed;
            검색결과.Items.Clear();
            return;
        }

        // A case-insensitive substring match on code, name or product category; only the first 30
        // hits, in library order, are kept.
        var 맞는것 = _라이브러리.규격목록
            .Where(s => s.규격코드.Contains(낱말, StringComparison.OrdinalIgnoreCase)
                     || s.규격명.Contains(낱말, StringComparison.OrdinalIgnoreCase)
                     || s.제품구분.Contains(낱말, StringComparison.OrdinalIgnoreCase))
            .Take(30).ToList();

        // Clearing and refilling the results would otherwise raise 검색결과_변경 for rows that are being
        // replaced.
        bool 되돌림 = _채우는중; _채우는중 = true;
        try
        {
            검색결과.Items.Clear();
            foreach (var 규격 in 맞는것)
            {
                var 배치 = LayoutEngine.계산(규격);
                var 항목 = 항목만들기(규격.규격코드 + "   " + 규격.제품구분, $"{배치.총칸수}칸");
                항목.Tag = 규격;
                검색결과.Items.Add(항목);
            }
            // With no hits, a disabled message row is shown; its Tag is null, so it can never move
            // the lists.
            if (맞는것.Count == 0)
            {
                검색결과.Items.Add(new ListBoxItem
                {
                    Content = new TextBlock { Text = "'" + 낱말 + "'에 해당하는 용지가 없습니다.", FontSize = 12, Foreground = (Brush)Application.Current.FindResource("Text3") },
                    IsEnabled = false, Padding = new Thickness(10, 7, 10, 7),
                });
            }
        }
        finally { _채우는중 = 되돌림; }

        검색결과틀.Visibility = Visibility.Visible;
    }

    private void 검색결과_변경(object sender, SelectionChangedEventArgs e)
    {
        if (_채우는중) return;
        // Only rows that carry a spec in Tag jump to it; the message row is skipped.
        if (검색결과.SelectedItem is ListBoxItem 항목 && 항목.Tag is PaperSpec 규격)
        {
            규격으로이동(규격);
        }
    }

    private void 용지구분_변경(object sender, SelectionChangedEventArgs e)
    {
        if (_채우는중) return;
        제품구분채우기();
    }

    private void 제품구분_변경(object sender, SelectionChangedEventArgs e)
    {
        if (_채우는중) return;
        규격채우기();
    }

    private void 규격_변경(object sender, SelectionChangedEventArgs e)
    {
        if (_채우는중) return;
        미리보기갱신();
    }

    private void 규격_더블클릭(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // A double click takes the same path as the select button, but only while a spec row is
        // selected.
        if (현재규격 != null) 선택_Click(sender, e);
    }

    private void 선택_Click(object sender, RoutedEventArgs e)
    {
        var 규격 = 현재규격;
        if (규격 == null) return;
        // 선택규격 is set before DialogResult, which closes the dialog, so the caller can read the
        // choice once the dialog returns.
        선택규격 = 규격;
        DialogResult = true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void 켤때보이기_바뀜(object sender, RoutedEventArgs e)
    {
        if (_채우는중) return;
        // IsChecked is nullable, and only true counts as on; the setting is saved on every change.
        AppSettings.Current.켤때용지선택 = 켤때보이기.IsChecked == true;
        AppSettings.저장();
    }
}

/// <summary>프레임워크 요소(미리보기) 안에 비주얼을 넣기 위한 얇은 틀</summary>
public class 미리보기호스트틀 : FrameworkElement
{
    /// <summary>
    /// Holds the single preview visual; creating the VisualCollection with this as parent makes the
    /// visual a child of this element.
    /// </summary>
    private readonly VisualCollection _자식들;

    public 미리보기호스트틀(Visual 비주얼)
    {
        _자식들 = new VisualCollection(this) { 비주얼 };
        // Hit testing is turned off, so the preview never takes mouse input.
        IsHitTestVisible = false;
    }

    /// <summary>
    /// WPF finds and renders the child visual through these two overrides; without them the drawing
    /// would not appear.
    /// </summary>
    protected override int VisualChildrenCount => _자식들.Count;
    protected override Visual GetVisualChild(int index) => _자식들[index];
}
