/*
 * A two-step WPF dialog collects table data and then lays out chosen fields on a label. In step
 * one a spreadsheet or text file is read through DataSource into `_표`, or an empty table is
 * started, and the result is copied into the DataTable `_격자` that the grid edits. The user moves
 * column names between `필드목록` and `항목목록`. `자료거두기` then gathers the grid back into `결과`, and either
 * the dialog closes or step two builds one `필드서식` per used field. Step two draws the label at
 * scale `_배율` (dip per mm) from origin `_칸원점`, and each format can be edited in the side panel or
 * by dragging its box. The flags `_채우는중` and `_서식채우는중` mute event handlers while the code itself
 * fills controls, so that filling does not trigger rereads or write-backs.
 */
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using DorvoVex.Logging;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// 자료 연결 — 두 단계입니다.
///
/// **1단계(자료)**: 파일을 고르거나 빈 표로 시작해 표로 거두고, 쓸 항목(`사용필드`)을 고릅니다.
///
/// **2단계(서식)**: 쓰기로 한 항목마다 라벨 위 위치·크기·글꼴·글자 크기·굵기·색을 따로 정합니다.
/// 칸 그림에는 표의 첫 줄 값이 보입니다. 이 대화상자는 원본을 직접 바꾸지 않고, 확인을
/// 누르면 `결과`와 `필드서식목록`을 담아 돌아갑니다.
/// </summary>
public partial class DataConnectWindow : Window
{
    /// <summary>
    /// When this is null, `연결_Click` finishes without entering step two, and `작업라벨` returns a
    /// default size.
    /// </summary>
    private DorvoVex.Models.PaperSpec? _규격;
    /// <summary>
    /// Swaps the label's width and height inside `작업라벨`, so every mm coordinate in step two is
    /// measured on the rotated label.
    /// </summary>
    private bool _눕힘;
    /// <summary>
    /// True while the step-two panel is shown; `연결_Click` then finishes instead of advancing, and
    /// `마치기` copies `_서식들` into `필드서식목록`.
    /// </summary>
    private bool _이단계중;

    /// <summary>
    /// Stays null unless `자료거두기` succeeds; it is filled before `DialogResult` is set to true.
    /// </summary>
    public 데이터연결? 결과 { get; private set; }

    /// <summary>
    /// Serves only as the source that `격자다시만들기` copies from; edits made in the grid land in `_격자`,
    /// not here.
    /// </summary>
    private DorvoVex.Services.자료표 _표 = new([], []);
    /// <summary>
    /// Bound to the grid through its DefaultView in the constructor; counts, preview values and the
    /// gathered result are all read from this table.
    /// </summary>
    private readonly DataTable _격자 = new();
    /// <summary>
    /// An empty path means the table has no file; `자료거두기` then records the source kind "직접입력" and
    /// no encoding.
    /// </summary>
    private string _파일경로 = "";
    /// <summary>
    /// Starts true so the SelectedIndex assignments in the constructor do not reach `다시읽기_Click`
    /// before a file is known.
    /// </summary>
    private bool _채우는중 = true;

    /// <summary>
    /// `라벨에 놓기`를 고르면 쓸 항목들이 담깁니다 — 항목이 있어야 2단계(서식 정하기)로 넘어갑니다.
    /// </summary>
    public List<string> 놓을필드 { get; private set; } = [];

    /// <summary>
    /// 2단계에서 정한 항목별 서식. 바로 넣기로 마치면 비어 있습니다.
    /// </summary>
    public List<DorvoVex.Models.필드서식> 필드서식목록 { get; private set; } = [];

    /// <summary>
    /// Working formats for step two, kept in the same order as the rows of `서식항목목록`; a list index
    /// selects the same field in both.
    /// </summary>
    private readonly List<DorvoVex.Models.필드서식> _서식들 = [];
    private DorvoVex.Models.필드서식? _고른서식;
    /// <summary>
    /// Maps each format object to its box on the canvas; `칸다시그리기` clears and refills it, so a
    /// lookup fails until the canvas has been drawn.
    /// </summary>
    private readonly Dictionary<DorvoVex.Models.필드서식, Border> _상자 = [];
    /// <summary>
    /// Starts at 1 and takes its real value on the first successful `칸다시그리기`.
    /// </summary>
    private double _배율 = 1; // dip/mm
    /// <summary>
    /// Every box position is computed as this origin plus the mm position times `_배율`.
    /// </summary>
    private System.Windows.Point _칸원점; // 칸판 안에서 라벨의 왼쪽 위
    /// <summary>
    /// Non-null only between a press on a box and the release or loss of capture.
    /// </summary>
    private DorvoVex.Models.필드서식? _끄는것;
    /// <summary>
    /// Drag offsets are measured from this press point against the geometry saved in
    /// `_처음X`…`_처음높이`, not step by step, so small moves do not pile up rounding.
    /// </summary>
    private System.Windows.Point _끌기시작;
    private double _처음X, _처음Y, _처음폭, _처음높이;
    private string _끄는방향 = ""; // ""=옮기기 · 그 밖은 모서리(NW NE SW SE)
    private readonly Dictionary<string, Border> _핸들 = [];
    /// <summary>
    /// While true, `서식_바뀜` and `서식항목_바뀜` ignore control events raised because the code is filling
    /// those controls.
    /// </summary>
    private bool _서식채우는중;
    /// <summary>
    /// When set by zooming, this replaces the fit-to-view scale until `맞춤_Click` clears it.
    /// </summary>
    private double? _정한배율; // null이면 칸에 맞춰 저절로 앉힙니다
    private const string _기본안내 = "상자를 끌어 옮기고, 네 모서리를 끌어 크기를 바꿉니다. 칸 밖으로도 나갈 수 있으며 나간 부분은 인쇄되지 않습니다. 값은 표의 첫 줄입니다.";

    /// <summary>
    /// Picks one of three starting points in this priority: given start fields open an empty table;
    /// a saved connection whose file still exists is re-read with its saved options; otherwise any
    /// saved rows are shown without a file.
    /// </summary>
    public DataConnectWindow(DorvoVex.Models.데이터연결? 지금연결,
        List<string>? 시작필드 = null, string 시작서식 = "",
        DorvoVex.Models.PaperSpec? 규격 = null, bool 눕힘 = false)
    {
        InitializeComponent();
        _규격 = 규격;
        _눕힘 = 눕힘;
        시트콤보.IsEnabled = false;
        인코딩콤보.SelectedIndex = 0; // 자동
        구분자콤보.SelectedIndex = 0;
        자료표.ItemsSource = _격자.DefaultView;
        // Events fired from here on are real user changes, so rereads become allowed.
        _채우는중 = false;

        if (시작필드 is { Count: > 0 })
        {
            // 새로 만들기 흐름 — 자료 없이 시작하는 한 줄짜리 표
            빈표로시작(시작필드, 시작서식);
        }
        else if (지금연결?.파일경로 is { Length: > 0 } && System.IO.File.Exists(지금연결.파일경로))
        {
            // The sheet combo must be filled before `읽어들이기`, because the read options take the
            // selected sheet from it.
            _파일경로 = 지금연결.파일경로;
            파일이름.Text = System.IO.Path.GetFileName(_파일경로);
            첫행필드명.IsChecked = 지금연결.첫행이필드명;
            시트채우기(지금연결.시트명);
            읽어들이기();
            // An empty `사용필드` means every column was used (see `자료거두기`), so the cached field list
            // puts all columns back on the used side.
            항목되살리기(지금연결.사용필드.Count > 0 ? 지금연결.사용필드 : 지금연결.필드목록캐시); // 비었으면 모든 항목
        }
        else if (지금연결?.행 is { Count: > 0 })
        {
            // 원본 파일 없이 행만 있는 자료
            _표 = 지금연결.자료표();
            // Rows come from the saved connection, and there is no path, so saving from here
            // counts as direct input.
            격자다시만들기();
            항목되살리기(지금연결.사용필드.Count > 0 ? 지금연결.사용필드 : 지금연결.필드목록캐시); // 비었으면 모든 항목
        }
        // Runs in every case, including when nothing was loaded, so the connect button and status
        // text match an empty grid.
        상태갱신();
    }

    private void 파일선택_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "자료 파일 선택",
            Filter = "자료 파일|*.xlsx;*.xlsm;*.xlsb;*.xls;*.csv;*.txt|Excel 파일|*.xlsx;*.xlsm;*.xlsb;*.xls|CSV·텍스트|*.csv;*.txt|모든 파일|*.*",
        };
        // A cancelled dialog leaves the current table, path and lists untouched.
        if (dialog.ShowDialog(this) != true) return;
        _파일경로 = dialog.FileName;
        파일이름.Text = System.IO.Path.GetFileName(_파일경로);
        시트채우기();
        읽어들이기();
        // An empty list moves every column of the new file to the unused side.
        항목되살리기([]); // 파일이 새로 오면 골라 두었던 항목의 이름이 안 맞을 수 있음
    }

    /// <summary>
    /// Refills the sheet list for `_파일경로`; a file with no sheets is treated as text, which enables
    /// the encoding and delimiter choices.
    /// </summary>
    private void 시트채우기(string? 고를시트 = null)
    {
        // Muted so that clearing and reselecting the sheet combo does not call `다시읽기_Click`
        // halfway through.
        _채우는중 = true;
        try
        {
            시트콤보.Items.Clear();
            var 시트들 = DataSource.시트목록(_파일경로);
            foreach (var 시트 in 시트들) 시트콤보.Items.Add(시트);
            시트콤보.IsEnabled = 시트들.Count > 0;
            if (시트들.Count > 0)
            {
                // A requested sheet that is missing gives IndexOf −1, and Math.Max turns that into
                // the first sheet; for example, asking for "B" among ["A","C"] selects "A".
                var i = 고를시트 is { Length: > 0 } ? 시트들.IndexOf(고를시트) : 0;
                시트콤보.SelectedIndex = Math.Max(0, i);
            }
            // A path is also required, so with no file both text options stay disabled.
            var 글자파일 = 시트들.Count == 0 && _파일경로.Length > 0;
            인코딩콤보.IsEnabled = 글자파일;
            구분자콤보.IsEnabled = 글자파일;
        }
        finally
        {
            _채우는중 = false;
        }
    }

    /// <summary>
    /// Shared by the sheet, header, encoding and delimiter controls; it does nothing while code
    /// fills controls or when there is no file.
    /// </summary>
    private void 다시읽기_Click(object sender, RoutedEventArgs e)
    {
        if (_채우는중 || _파일경로.Length == 0) return;
        읽어들이기();
    }

    /// <summary>
    /// Lets SelectionChanged events reach the same handler.
    /// </summary>
    private void 다시읽기_Click(object sender, SelectionChangedEventArgs e) => 다시읽기_Click(sender, (RoutedEventArgs)e);

    /// <summary>
    /// On any read failure, the table is emptied and rebuilt so the grid and lists drop the old
    /// columns; the error appears inline instead of in a popup.
    /// </summary>
    private void 읽어들이기()
    {
        try
        {
            var 옵션 = new 읽기옵션
            {
                시트명 = 시트콤보.SelectedItem as string,
                첫행이필드명 = 첫행필드명.IsChecked == true,
                인코딩 = 고른인코딩(),
                구분자 = 고른구분자(),
            };
            // Replaces the whole table; the column lists are reconciled later in `격자다시만들기`.
            _표 = DataSource.읽기(_파일경로, 옵션);
            격자다시만들기();
            읽기안내.Text = "Excel이 깔려 있지 않아도 읽습니다. 맨 위 제목 줄과 빈 줄은 건너뛰고 머리글을 찾습니다.";
        }
        catch (Exception ex)
        {
            DorvoVex.Logging.Logger.Instance.LogException(ex, "DataConnectWindow.읽어들이기");
            _표 = new([], []);
            격자다시만들기();
            읽기안내.Text = "⚠ 읽지 못했습니다 — " + ex.Message;
        }
        // Runs after both success and failure so the counts and connect button follow the new
        // table.
        상태갱신();
    }

    /// <summary>고른 인코딩 — 자동(null)이면 읽을 때 정합니다.</summary>
    private System.Text.Encoding? 고른인코딩() => ((인코딩콤보.SelectedItem as ComboBoxItem)?.Content as string) switch
    {
        "UTF-8" => new System.Text.UTF8Encoding(false),
        "CP949" => System.Text.Encoding.GetEncoding(949),
        _ => null,
    };

    /// <summary>고른 구분자 — 자동(null)이면 읽을 때 정합니다.</summary>
    private char? 고른구분자() => ((구분자콤보.SelectedItem as ComboBoxItem)?.Content as string) switch
    {
        "쉼표 ," => ',',
        "세미콜론 ;" => ';',
        "탭" => '\t',
        "막대 |" => '|',
        _ => null,
    };

    /// <summary>
    /// Rebuilds the DataTable and grid columns from `_표`. Empty or repeated names get their 1-based
    /// position appended; for example, ["A","","A"] becomes "A", "(2)" and "A(3)". All columns hold
    /// strings.
    /// </summary>
    private void 격자다시만들기()
    {
        _채우는중 = true;
        try
        {
            _격자.Clear();
            _격자.Columns.Clear();
            // The grid columns are added here by hand with indexer bindings, one for each
            // DataTable column.
            자료표.Columns.Clear();
            for (var i = 0; i < _표.필드명.Count; i++)
            {
                var 이름 = _표.필드명[i];
                // Names are checked against the columns added so far, so the first occurrence
                // keeps its name and later ones get the suffix.
                if (이름.Length == 0 || _격자.Columns.Contains(이름)) 이름 = $"{이름}({i + 1})";
                _격자.Columns.Add(이름, typeof(string));
                자료표.Columns.Add(new DataGridTextColumn
                {
                    Header = 이름,
                    Binding = new System.Windows.Data.Binding($"[{이름}]"),
                });
            }
            // Cell values map to columns by position.
            foreach (var 줄 in _표.행) _격자.Rows.Add(줄.Cast<object>().ToArray());
        }
        finally
        {
            _채우는중 = false;
        }
        // Runs after the flag is cleared, so the lists and preview see the finished table.
        항목목록다시맞추기();
        미리보기갱신();
    }

    /// <summary>
    /// 표의 값을 거둡니다. 값이 모두 빈 줄은 뺍니다.
    /// </summary>
    private DorvoVex.Services.자료표 격자거두기()
    {
        // Uses the grid's column names, including any suffixes, rather than the names in `_표`.
        var 필드명 = _격자.Columns.Cast<DataColumn>().Select(열 => 열.ColumnName).ToList();
        var 행들 = new List<string[]>();
        foreach (DataRow 줄 in _격자.Rows)
        {
            // Rows marked Deleted stay in Rows until AcceptChanges, and their values cannot be
            // read.
            if (줄.RowState == DataRowState.Deleted) continue; // 지운 줄
            var 칸들 = new string[필드명.Count];
            // Empty cells in new rows hold DBNull, which the cast turns into "".
            for (var i = 0; i < 필드명.Count; i++) 칸들[i] = 줄[i] as string ?? "";
            // A row made only of whitespace is dropped; for example, ["  ", ""] is skipped.
            if (칸들.All(v => v.Trim().Length == 0)) continue; // 빈 줄
            행들.Add(칸들);
        }
        return new DorvoVex.Services.자료표(필드명, 행들);
    }

    private void 자료표_선택바뀜(object sender, SelectionChangedEventArgs e) => 미리보기갱신();

    /// <summary>
    /// Deferred because when CellEditEnding fires, the new value has not yet been written to the
    /// DataTable.
    /// </summary>
    private void 자료표_칸고침(object sender, DataGridCellEditEndingEventArgs e) =>
        Dispatcher.BeginInvoke(() => { 상태갱신(); 미리보기갱신(); });

    private void 행추가_Click(object sender, RoutedEventArgs e)
    {
        // With no columns there is nothing to add a row to, so the field-definition dialog opens
        // instead.
        if (_격자.Columns.Count == 0) { 새로만들기_Click(sender, e); return; }
        _격자.Rows.Add(_격자.NewRow());
        상태갱신();
    }

    private void 행삭제_Click(object sender, RoutedEventArgs e)
    {
        // Delete marks an accepted row as Deleted, or removes a row that was just added; the count
        // and gathering code skip Deleted rows.
        if (자료표.SelectedItem is not DataRowView 줄) return;
        줄.Row.Delete();
        상태갱신();
        미리보기갱신();
    }

    private void 새로만들기_Click(object sender, RoutedEventArgs e)
    {
        var 대화 = new 필드정하기창 { Owner = this };
        if (대화.ShowDialog() != true) return;
        // Cancelling the field dialog keeps the current table.
        빈표로시작(대화.필드명, 대화.고른서식);
        상태갱신();
    }

    /// <summary>파일 없이 시작하는 표 — 필드를 더하고 값을 한 줄 적으면 곧 라벨에 넣을 자료입니다.</summary>
    private void 빈표로시작(List<string> 필드명, string 서식이름 = "")
    {
        // Clearing the path makes the table count as direct input and disables the text-file
        // options on the next sheet fill.
        _파일경로 = "";
        파일이름.Text = 서식이름.Length > 0 ? 서식이름 + " — 새로 만든 표" : "자료 없이 새로 만든 표";
        시트콤보.Items.Clear();
        시트콤보.IsEnabled = false;
        _표 = new(필드명, [new string[필드명.Count]]);
        격자다시만들기();
    }

    /// <summary>
    /// Saves what `격자거두기` gathers, so deleted and blank rows are left out; the header comes first,
    /// and the file is written as UTF-8 with a byte order mark.
    /// </summary>
    private void CSV저장_Click(object sender, RoutedEventArgs e)
    {
        var 거둔 = 격자거두기();
        // Rows alone cannot be saved; at least one column is needed.
        if (거둔.필드명.Count == 0) { 알림("저장할 자료가 없습니다."); return; }
        var 대화 = new SaveFileDialog
        {
            Title = "CSV로 저장",
            Filter = "CSV 파일|*.csv",
            FileName = _파일경로.Length > 0 ? System.IO.Path.GetFileNameWithoutExtension(_파일경로) + ".csv" : "자료.csv",
        };
        if (대화.ShowDialog(this) != true) return;
        try
        {
            var 글자 = new System.Text.StringBuilder();
            글자.AppendLine(string.Join(",", 거둔.필드명.Select(CSV칸)));
            foreach (var 줄 in 거둔.행) 글자.AppendLine(string.Join(",", 줄.Select(CSV칸)));
            System.IO.File.WriteAllText(대화.FileName, 글자.ToString(), new System.Text.UTF8Encoding(true));
            상태줄.Text = "CSV로 저장했습니다 — " + System.IO.Path.GetFileName(대화.FileName);
        }
        catch (Exception ex)
        {
            DorvoVex.Logging.Logger.Instance.LogException(ex, "DataConnectWindow.CSV저장");
            알림("저장하지 못했습니다 — " + ex.Message);
        }
    }

    /// <summary>
    /// Quotes a value only when it contains a comma, a quote, CR or LF, and doubles inner quotes;
    /// for example, a"b,c becomes "a""b,c".
    /// </summary>
    private static string CSV칸(string 값) =>
        값.IndexOfAny([',', '"', '\n', '\r']) < 0 ? 값 : "\"" + 값.Replace("\"", "\"\"") + "\"";

    /// <summary>선택한 항목을 쓸 목록으로</summary>
    private void 항목넣기_Click(object sender, RoutedEventArgs e) => 옮기기(필드목록, 항목목록);

    private void 항목전체넣기_Click(object sender, RoutedEventArgs e) => 통째로옮기기(필드목록, 항목목록);

    private void 항목빼기_Click(object sender, RoutedEventArgs e) => 옮기기(항목목록, 필드목록);

    private void 항목전체빼기_Click(object sender, RoutedEventArgs e) => 통째로옮기기(항목목록, 필드목록);

    /// <summary>
    /// Moves the selected names from one list to the other; a name already in the target is not
    /// added twice. The selection is copied first because removing items changes SelectedItems.
    /// </summary>
    private void 옮기기(ListBox 이쪽, ListBox 저쪽)
    {
        var 고른 = 이쪽.SelectedItems.Cast<object>().Select(o => o.ToString()!).ToList();
        if (고른.Count == 0) return;
        foreach (var 이름 in 고른)
        {
            이쪽.Items.Remove(이름);
            if (!저쪽.Items.Contains(이름)) 저쪽.Items.Add(이름);
        }
        // Keeps the target list in table column order, whatever order the items were moved in.
        열순서로정렬(저쪽);
        미리보기갱신();
    }

    private void 통째로옮기기(ListBox 이쪽, ListBox 저쪽)
    {
        // Copied to a list first because the source list is cleared afterwards.
        foreach (var 이름 in 이쪽.Items.Cast<object>().Select(o => o.ToString()!).ToList())
            if (!저쪽.Items.Contains(이름)) 저쪽.Items.Add(이름);
        이쪽.Items.Clear();
        열순서로정렬(저쪽);
        미리보기갱신();
    }

    /// <summary>목록은 표의 열 순서대로 — 표에 없는 이름은 뒤에 붙입니다</summary>
    private void 열순서로정렬(ListBox 목록)
    {
        // Rebuilds the list in `_격자` column order; names that are no longer columns are kept and
        // placed at the end.
        var 순서 = _격자.Columns.Cast<DataColumn>().Select(열 => 열.ColumnName).ToList();
        var 고른 = 목록.Items.Cast<object>().Select(o => o.ToString()!).ToHashSet();
        목록.Items.Clear();
        foreach (var 이름 in 순서) if (고른.Contains(이름)) 목록.Items.Add(이름);
        foreach (var 이름 in 고른) if (!순서.Contains(이름)) 목록.Items.Add(이름);
    }

    /// <summary>쓰기로 했던 항목은 쓸 목록에, 나머지 열은 필드 목록에 다시 담습니다.</summary>
    private void 항목되살리기(List<string> 사용필드)
    {
        필드목록.Items.Clear();
        항목목록.Items.Clear();
        var 고른것 = 사용필드.ToHashSet();
        foreach (DataColumn 열 in _격자.Columns)
        {
            if (고른것.Contains(열.ColumnName)) 항목목록.Items.Add(열.ColumnName);
            else 필드목록.Items.Add(열.ColumnName);
        }
        미리보기갱신();
    }

    /// <summary>표에 열이 바뀌었을 때 두 목록이 실제 열과 같게 맞춥니다.</summary>
    private void 항목목록다시맞추기()
    {
        var 모든 = _격자.Columns.Cast<DataColumn>().Select(열 => 열.ColumnName).ToList();
        var 있는 = 모든.ToHashSet();
        foreach (var 목록 in new[] { 필드목록, 항목목록 })
        {
            foreach (var 항목 in 목록.Items.Cast<object>().ToList())
                if (항목 is string 이름 && !있는.Contains(이름)) 목록.Items.Remove(항목);
        }
        var 둘 = (필드목록.Items.Cast<object>().Select(o => o.ToString()!)
            .Concat(항목목록.Items.Cast<object>().Select(o => o.ToString()!)))
            .ToHashSet();
        foreach (var 이름 in 모든)
            if (!둘.Contains(이름)) 필드목록.Items.Add(이름); // 새로 생긴 열은 필드 목록 쪽으로
        열순서로정렬(필드목록);
        열순서로정렬(항목목록);
    }

    /// <summary>
    /// Shows the used fields of the selected row, or of the first row when none is selected; used
    /// names that are not columns are skipped.
    /// </summary>
    private void 미리보기갱신()
    {
        var 줄 = (자료표.SelectedItem as DataRowView) ?? 첫줄();
        if (줄 is null)
        {
            미리보기목록.ItemsSource = null;
            미리보기안내.Text = "표에 자료가 들어오면 여기에 한 줄이 보입니다.";
            return;
        }
        // The hint text depends on whether the row was picked in the grid or taken as the first
        // row.
        미리보기안내.Text = 자료표.SelectedItem is DataRowView
            ? "표에서 고른 줄입니다. 개체에 필드를 꽂는 것은 속성창에서 합니다."
            : "표의 첫 줄입니다. 다른 줄을 보려면 표에서 그 줄을 고르세요.";
        var 쓸것 = 항목목록.Items.Cast<object>().Select(o => o.ToString()!).ToList();
        if (쓸것.Count == 0)
        {
            미리보기목록.ItemsSource = null;
            미리보기안내.Text = "가운데에서 쓸 항목을 오른쪽으로 옮기면 그 값이 여기 보입니다.";
            return;
        }
        // A null or DBNull cell is shown as "".
        미리보기목록.ItemsSource = 쓸것
            .Where(이름 => _격자.Columns.Contains(이름))
            .Select(이름 => new 미리보기줄(이름, 줄[이름] as string ?? ""))
            .ToList();
    }

    /// <summary>첫 줄 — 표에서 고른 줄이 없을 때 미리볼 줄</summary>
    private DataRowView? 첫줄()
    {
        // The DefaultView lists current rows only, so a deleted first row is passed over.
        foreach (DataRowView 줄 in _격자.DefaultView) return 줄;
        return null;
    }

    public record 미리보기줄(string 이름, string 값);

    /// <summary>
    /// Deleted rows are not counted. The connect button needs only one column, so a table with no
    /// rows can still be connected.
    /// </summary>
    private void 상태갱신()
    {
        var 줄수 = _격자.Rows.Cast<DataRow>().Count(줄 =>줄.RowState != DataRowState.Deleted);
        건수.Text = $"{줄수}건";
        연결버튼.IsEnabled = _격자.Columns.Count > 0;
        상태줄.Text = _격자.Columns.Count == 0
            ? "파일을 고르거나 자료 없이 새로 만드세요."
            : $"필드 {_격자.Columns.Count}개 · 자료 {줄수}건";
    }

    private void 알림(string 글) =>
        System.Windows.MessageBox.Show(this, 글, "데이터 연결", MessageBoxButton.OK, MessageBoxImage.Information);

    /// <summary>
    /// In step two this finishes. In step one it gathers the data, finishes when nothing is to be
    /// placed or no paper spec is known, and otherwise moves to step two.
    /// </summary>
    private void 연결_Click(object sender, RoutedEventArgs e)
    {
        if (_이단계중) { 마치기(); return; }
        if (!자료거두기()) return;
        if (놓을필드.Count == 0 || _규격 is null) { 마치기(); return; }
        이단계로();
    }

    /// <summary>
    /// Finishes from step one with an empty format list, even if `라벨에놓기` is checked.
    /// </summary>
    private void 바로넣기_Click(object sender, RoutedEventArgs e)
    {
        if (!자료거두기()) return;
        필드서식목록 = [];
        마치기();
    }

    /// <summary>
    /// In step two, formats whose box is lower than their text produce a warning, and answering
    /// anything but Yes keeps the dialog open.
    /// </summary>
    private void 마치기()
    {
        if (_이단계중)
        {
            // 상자가 글자보다 낮으면 잘려 인쇄에 아무것도 나오지 않으니 넘기기 전에 묻습니다.
            var 안나옴 = 안나올항목들();
            if (안나옴 is { Count: > 0 } &&
                System.Windows.MessageBox.Show(this,
                    string.Join(" · ", 안나옴.Select(서 => 서.필드명)) +
                    "\n\n이 항목들은 상자가 글자보다 낮아 인쇄에 아무것도 나오지 않습니다.\n" +
                    "상자 높이를 키우거나 글자 크기를 줄여 주세요.\n\n그래도 이대로 넣을까요?",
                    "서식 정하기", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            // A new list that holds the same format objects as `_서식들`.
            필드서식목록 = [.. _서식들];
        }
        // Setting DialogResult closes the dialog.
        DialogResult = true;
    }

    /// <summary>
    /// Returns false, leaving `결과` as it was, when there are no columns or no used fields;
    /// otherwise it builds `결과` and `놓을필드`.
    /// </summary>
    private bool 자료거두기()
    {
        // Commits any edit still open so a typed value is not lost.
        자료표.CommitEdit(DataGridEditingUnit.Row, true);
        // Removes deleted rows for good and marks new rows as unchanged, so later counts and reads
        // see only live rows.
        _격자.AcceptChanges();
        var 거둔 = 격자거두기();
        if (거둔.필드명.Count == 0) { 알림("연결할 자료가 없습니다."); return false; }
        if (항목목록.Items.Count == 0)
        {
            알림("쓸 항목을 골라야 연결할 수 있습니다.\n\n" +
                 "왼쪽 `파일의 필드`에서 라벨에 넣을 항목을 골라 `>`로 옮겨 주세요.\n" +
                 "전부 쓰시려면 `>>`를 누르시면 됩니다.");
            필드목록.Focus();
            return false;
        }
        // The extension is lowercased without its dot; for example, "a.XLSX" becomes "xlsx", and a
        // table with no path becomes "직접입력".
        var 종류 = System.IO.Path.GetExtension(_파일경로).ToLowerInvariant().TrimStart('.');
        결과 = new DorvoVex.Models.데이터연결
        {
            소스종류 = 종류.Length > 0 ? 종류 : "직접입력",
            파일경로 = _파일경로,
            시트명 = 시트콤보.SelectedItem as string ?? "",
            첫행이필드명 = 첫행필드명.IsChecked == true,
            인코딩 = _파일경로.Length > 0 && 시트콤보.Items.Count == 0
                ? DataSource.인코딩짐작(_파일경로).WebName : "",
            구분자 = (구분자콤보.SelectedItem as ComboBoxItem)?.Content as string ?? "",
            필드목록캐시 =거둔.필드명.ToList(),
            행 = [.. 거둔.행],
            사용필드 = 항목목록.Items.Cast<object>().Select(o => o.ToString()!).ToList(),
        };
        // Step two is reached only when this list is non-empty, which requires `라벨에놓기` to be
        // checked.
        놓을필드 = 라벨에놓기.IsChecked == true
            ? 항목목록.Items.Cast<object>().Select(o => o.ToString()!).ToList()
            : [];
        // 모든 항목을 고른 경우는 `사용필드`를 비워 둡니다.
        if (결과.사용필드.Count == 결과.필드목록캐시.Count) 결과.사용필드.Clear();
        return true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    // ─── 2단계 — 서식 정하기 ─────────────────────────────────────────

    /// <summary>작업 중인 라벨 크기 — 눕힘이면 너비·높이를 맞바꾼 값입니다.</summary>
    private DorvoVex.Models.라벨크기 작업라벨 => _규격 is null ? new() : (_눕힘
        ? new DorvoVex.Models.라벨크기
        {
            너비 = _규격.라벨.높이,
            높이 = _규격.라벨.너비,
            코너 = _규격.라벨.코너,
        }
        : _규격.라벨);

    /// <summary>2단계로 넘어갑니다 — 항목별 서식을 마련하고 칸을 그립니다.</summary>
    private void 이단계로()
    {
        // Guards direct calls, since `연결_Click` already finishes when the spec is null.
        if (_규격 is null) { 알림("용지 규격을 알 수 없어 서식을 정할 수 없습니다."); return; }
        var 쓸것 = 항목목록.Items.Cast<object>().Select(o => o.ToString()!).ToList();
        // 이미 정한 서식이 있고 항목이 그대로라면 되돌아온 것이니 정한 값을 보존합니다.
        if (_서식들.Count == 0 || !_서식들.Select(서 => 서.필드명).SequenceEqual(쓸것))
        {
            // Formats are rebuilt from `기본배치` only when none exist or the used names differ in
            // content or order; otherwise the layout from an earlier visit is kept.
            _서식들.Clear();
            _서식들.AddRange(DorvoVex.Models.필드서식.기본배치(쓸것, 작업라벨));
        }

        _이단계중 = true;
        일단계.Visibility = Visibility.Collapsed;
        이단계.Visibility = Visibility.Visible;
        단계1동그라미.Background = (System.Windows.Media.Brush)FindResource("Line");
        단계1번호.Text = "✓";
        단계1글자.FontWeight = FontWeights.Normal;
        단계1글자.Foreground = (System.Windows.Media.Brush)FindResource("Text2");
        단계2동그라미.Background = (System.Windows.Media.Brush)FindResource("Accent");
        단계2번호.Foreground = System.Windows.Media.Brushes.White;
        단계2글자.FontWeight = FontWeights.Bold;
        단계2글자.Foreground = (System.Windows.Media.Brush)FindResource("Text");
        규격표시.Text = _규격.규격코드 + " · " + _규격.규격명;
        바로넣기버튼.Visibility = Visibility.Collapsed;
        이전버튼.Visibility = Visibility.Visible;
        연결버튼.Content = "일괄 적용";
        라벨에놓기.Visibility = Visibility.Collapsed; // 2단계에서는 서식을 여기서 직접 정합니다
        // The font, palette and list are filled before drawing, so the panel controls hold values
        // when a selection fills them.
        글꼴채우기();
        색판채우기();
        목록채우기();
        칸다시그리기();
        // Selecting raises `서식항목_바뀜`, which sets `_고른서식`, fills the panel and highlights the box.
        if (_서식들.Count > 0) 서식항목목록.SelectedIndex = 0;
        상태줄.Text = 박을내용();
    }

    /// <summary>
    /// `_서식들` is kept, so returning to step two with the same fields in the same order restores the
    /// layout.
    /// </summary>
    private void 이전_Click(object sender, RoutedEventArgs e)
    {
        _이단계중 = false;
        이단계.Visibility = Visibility.Collapsed;
        일단계.Visibility = Visibility.Visible;
        단계1동그라미.Background = (System.Windows.Media.Brush)FindResource("Accent");
        단계1번호.Text = "1";
        단계1글자.FontWeight = FontWeights.Bold;
        단계1글자.Foreground = (System.Windows.Media.Brush)FindResource("Text");
        단계2동그라미.Background = (System.Windows.Media.Brush)FindResource("Line");
        단계2번호.Foreground = (System.Windows.Media.Brush)FindResource("Text3");
        단계2글자.FontWeight = FontWeights.Normal;
        단계2글자.Foreground = (System.Windows.Media.Brush)FindResource("Text3");
        규격표시.Text = "";
        바로넣기버튼.Visibility = Visibility.Visible;
        이전버튼.Visibility = Visibility.Collapsed;
        연결버튼.Content = "다음 ▶";
        라벨에놓기.Visibility = Visibility.Visible;
        상태갱신();
    }

    /// <summary>
    /// Pages are rows divided by cells per sheet, rounded up; for example, 25 rows on a 12-cell
    /// spec gives 3 pages. Math.Max keeps a zero cell count from dividing by zero.
    /// </summary>
    private string 박을내용()
    {
        var 줄수 = _격자.Rows.Cast<DataRow>().Count(줄 => 줄.RowState != DataRowState.Deleted);
        if (_규격 is null || 줄수 == 0) return $"자료 {줄수}건";
        var 칸 = Math.Max(1, LayoutEngine.계산(_규격).총칸수);
        var 쪽수 = (int)Math.Ceiling(줄수 / (double)칸);
        return $"자료 {줄수}건을 {줄수}칸에 박습니다 · {칸}칸 규격이므로 {쪽수}페이지가 만들어집니다";
    }

    private void 글꼴채우기()
    {
        // Filled once; later visits to step two keep the font list.
        if (서식글꼴.Items.Count > 0 || 서식글꼴.ItemsSource is not null) return;
        DorvoVex.Services.FontCatalog.콤보채우기(서식글꼴);
    }

    /// <summary>색판 — 글자색으로 고를 수 있는 색들</summary>
    static readonly string[] _색들 =
    [
        "#111111", "#555E66", "#899198",
        "#C82026", "#B8791A", "#2E7D5B",
        "#465D70", "#7A3E9D", "#FFFFFF",
    ];

    /// <summary>
    /// Builds the swatches once; each swatch carries its color string in Tag, and a click writes
    /// that color into the selected format.
    /// </summary>
    private void 색판채우기()
    {
        if (색판.Items.Count > 0) return;
        foreach (var 글색 in _색들)
        {
            var 칸 = new Border
            {
                Width = 22, Height = 22, Margin = new System.Windows.Thickness(0, 0, 5, 5),
                CornerRadius = new System.Windows.CornerRadius(4),
                BorderBrush = (System.Windows.Media.Brush)FindResource("LineStrong"),
                BorderThickness = new System.Windows.Thickness(1),
                Background = 붓(글색), Cursor = Cursors.Hand, Tag = 글색, ToolTip = 글색,
            };
            칸.MouseLeftButtonDown += (s, _) =>
            {
                if (_고른서식 is null || s is not Border 눌림 || 눌림.Tag is not string 고른색) return;
                _고른서식.글자색 = 고른색;
                상자다시그리기(_고른서식);
                목록채우기();
            };
            색판.Items.Add(칸);
        }
    }

    /// <summary>
    /// Replacing ItemsSource clears the selection, so the old index is restored when it is still in
    /// range.
    /// </summary>
    private void 목록채우기()
    {
        var 고른번호 = 서식항목목록.SelectedIndex;
        서식항목목록.ItemsSource = _서식들.Select(서 =>
            new 서식줄(서.필드명, $"{서.글꼴} {N(서.글자크기)}pt{(서.굵게 ? " · 굵게" : "")}")).ToList();
        if (고른번호 >= 0 && 고른번호 < _서식들.Count) 서식항목목록.SelectedIndex = 고른번호;
    }

    public record 서식줄(string 필드명, string 요약);

    private void 서식항목_바뀜(object sender, SelectionChangedEventArgs e)
    {
        // Refilling the list on purpose fires this event, and without the guard it would reselect
        // and refill the panel over the box being typed into.
        if (_서식채우는중) return; // 고친 항목의 요약만 다시 채우는 중 — 고른 항목은 그대로입니다
        var i = 서식항목목록.SelectedIndex;
        // An out-of-range index, such as −1 after the list is cleared, leaves nothing selected.
        _고른서식 = i >= 0 && i < _서식들.Count ? _서식들[i] : null;
        서식판에채우기();
        테두리갱신();
    }

    /// <summary>고른 항목의 값을 칸에 담습니다 — 담는 동안은 칸이 바뀌어도 서식에 되쓰지 않습니다.</summary>
    private void 서식판에채우기()
    {
        서식판.IsEnabled = _고른서식 is not null;
        var 몫 = _고른서식;
        if (몫 is null) { 고른항목이름.Text = "항목을 고르세요"; 넘침안내.Text = ""; return; }
        // Setting each control below raises `서식_바뀜`; the flag stops those events from writing
        // half-filled values back into the format.
        _서식채우는중 = true;
        고른항목이름.Text = 몫.필드명;
        서식글꼴.SelectedItem = 몫.글꼴;
        서식크기.Text = N(몫.글자크기);
        서식굵게.IsChecked = 몫.굵게;
        서식기울임.IsChecked = 몫.기울임;
        서식밑줄.IsChecked = 몫.밑줄;
        콤보고르기(서식정렬, 몫.정렬);
        // Any writing-direction value becomes one of the two combo entries through
        // `TextObject.세로쓰기인가`.
        콤보고르기(서식방향, TextObject.세로쓰기인가(몫.쓰기방향) ? "세로쓰기" : "가로쓰기");
        서식X.Text = N(몫.위치X);
        서식Y.Text = N(몫.위치Y);
        서식폭.Text = N(몫.너비);
        서식높이.Text = N(몫.높이);
        _서식채우는중 = false;
        넘침살피기();
    }

    /// <summary>
    /// Any change in the panel rereads every control into the selected format. Unparsable or
    /// non-positive numbers leave the old value in place.
    /// </summary>
    private void 서식_바뀜(object sender, RoutedEventArgs e)
    {
        if (_서식채우는중 || _규격 is null) return;
        if (_고른서식 is not { } 몫) return;
        if (서식글꼴.SelectedItem is string 글꼴) 몫.글꼴 = 글꼴;
        var 옛크기 = 몫.글자크기;
        // The size is clamped to 4–200 pt; for example, "250" becomes 200 and "abc" leaves the
        // size unchanged.
        if (숫자(서식크기.Text) is { } 크기 && 크기 > 0) 몫.글자크기 = Math.Clamp(크기, 4, 200);
        if (몫.글자크기 > 옛크기)
        {
            // 글자를 키워 상자보다 높아지면 상자 높이를 라벨 가장자리까지 함께 키웁니다.
            if (글재기(몫, 첫줄값(몫.필드명)).Height / Math.Max(0.0001, _배율) is var 필요 && 몫.높이 < 필요)
            {
                // Grows the box to the measured height plus 0.2 mm, but not past the bottom edge
                // of the label; for example, 7.3 mm needed with Y 25 on a 30 mm label gives
                // min(7.5, 5) = 5.
                몫.높이 = Math.Min(필요 + 0.2, 작업라벨.높이 - 몫.위치Y);
                // The flag stops the height text set here from calling this handler again.
                _서식채우는중 = true;
                서식높이.Text = N(몫.높이);
                _서식채우는중 = false;
            }
        }
        몫.굵게 = 서식굵게.IsChecked == true;
        몫.기울임 = 서식기울임.IsChecked == true;
        몫.밑줄 = 서식밑줄.IsChecked == true;
        몫.정렬 = (서식정렬.SelectedItem as ComboBoxItem)?.Content as string ?? "왼쪽";
        // The combo shows "세로쓰기"/"가로쓰기", but the format stores "세로"/"가로".
        몫.쓰기방향 = (서식방향.SelectedItem as ComboBoxItem)?.Content as string == "세로쓰기"
            ? "세로" : "가로";
        // X and Y may be negative or extend past the label; width and height are at least 1 mm.
        if (숫자(서식X.Text) is { } x) 몫.위치X = x;
        if (숫자(서식Y.Text) is { } y) 몫.위치Y = y;
        if (숫자(서식폭.Text) is { } 너비 && 너비 > 0) 몫.너비 = Math.Max(1, 너비);
        if (숫자(서식높이.Text) is { } 높이 && 높이 > 0) 몫.높이 = Math.Max(1, 높이);
        상자다시그리기(몫);
        // Refilling the list would otherwise fire `서식항목_바뀜` and write the panel over what is being
        // typed.
        _서식채우는중 = true; // 목록을 다시 채워도 치고 있는 칸은 되쓰지 않습니다
        목록채우기();
        _서식채우는중 = false;
        넘침살피기();
    }

    private void 서식_바뀜(object sender, SelectionChangedEventArgs e) => 서식_바뀜(sender, (RoutedEventArgs)e);

    private void 서식_바뀜(object sender, TextChangedEventArgs e) => 서식_바뀜(sender, (RoutedEventArgs)e);

    /// <summary>상자 높이가 글자보다 낮아 인쇄에서 빠지는 항목 — 마치기 전에 묻습니다.</summary>
    private List<DorvoVex.Models.필드서식>? 안나올항목들()
    {
        // Uses the first-row value, or the field name, and turns the measured height from dips
        // into mm with `_배율`, allowing 0.05 mm of slack. Every format is checked.
        var 안나옴 = new List<DorvoVex.Models.필드서식>();
        foreach (var 서 in _서식들)
        {
            var 크기 = 글재기(서, 첫줄값(서.필드명));
            if (서.높이 + 0.05 < 크기.Height / Math.Max(0.0001, _배율)) 안나옴.Add(서);
        }
        return 안나옴;
    }

    private void 넘침살피기()
    {
        // Leaving the label is reported before text overflow.
        var 몫 = _고른서식;
        if (몫 is null) { 넘침안내.Text = ""; return; }
        var 크기 = 글재기(몫, 첫줄값(몫.필드명));
        var 라벨 = _규격 is null ? null : 작업라벨;
        // A tolerance of 0.01 mm keeps a box that sits exactly on an edge from counting as
        // outside.
        var 라벨밖 = 라벨 is not null &&
            (몫.위치X < -0.01 || 몫.위치Y < -0.01 || 몫.위치X + 몫.너비 > 라벨.너비 + 0.01 || 몫.위치Y + 몫.높이 > 라벨.높이 + 0.01);
        // Overflow is compared in dips with 0.5 dip of slack, using the same measurement as the
        // box borders.
        넘침안내.Text = 라벨밖 ? "상자가 라벨 칸 밖으로 나갔습니다 — 밖으로 나간 부분은 인쇄되지 않습니다."
            : (크기.Width > 몫.너비 * _배율 + 0.5 || 크기.Height > 몫.높이 * _배율 + 0.5)
                ? "이 값이 상자를 넘칩니다 — 폭·높이를 키우거나 글자 크기를 줄이세요."
                : "";
    }

    /// <summary>
    /// Places the box with a 3 mm margin on each side; for example, a 50 mm label gives X 3 and
    /// width 44, and the width is at least 1.
    /// </summary>
    private void 칸폭맞추기_Click(object sender, RoutedEventArgs e)
    {
        if (_고른서식 is not { } 몫 || _규격 is null) return;
        몫.위치X = 3;
        몫.너비 = Math.Max(1, 작업라벨.너비 - 6);
        서식판에채우기();
        상자다시그리기(몫);
    }

    /// <summary>
    /// Resets only position and size to the default layout, keeping the font, color and style of
    /// each field. It matches formats by index, so `기본배치` must return one entry per name in the
    /// same order.
    /// </summary>
    private void 고르게펴기_Click(object sender, RoutedEventArgs e)
    {
        if (_규격 is null || _서식들.Count == 0) return;
        var 이름들 = new List<string>();
        이름들.AddRange(_서식들.Select(서 => 서.필드명));
        var 차례 = DorvoVex.Models.필드서식.기본배치(이름들, 작업라벨);
        for (var i = 0; i < _서식들.Count; i++)
        {
            _서식들[i].위치X = 차례[i].위치X; _서식들[i].위치Y = 차례[i].위치Y;
            _서식들[i].너비 = 차례[i].너비; _서식들[i].높이 = 차례[i].높이;
        }
        서식판에채우기();
        칸다시그리기();
    }

    /// <summary>
    /// Unlike `고르게펴기_Click`, this replaces the format objects, so font, size, color and style also
    /// return to their defaults.
    /// </summary>
    private void 서식초기화_Click(object sender, RoutedEventArgs e)
    {
        if (_규격 is null) return;
        var 이름들 = _서식들.Select(서 => 서.필드명).ToList();
        _서식들.Clear();
        _서식들.AddRange(DorvoVex.Models.필드서식.기본배치(이름들, 작업라벨));
        목록채우기();
        서식항목목록.SelectedIndex = _서식들.Count > 0 ? 0 : -1;
        칸다시그리기();
    }

    // ─── 칸 그림 ─────────────────────────────────────────────────

    private void 칸판_크기바뀜(object sender, SizeChangedEventArgs e) => 칸다시그리기();

    /// <summary>
    /// Multiplies the current scale and clamps the result to 10%–800% of actual size; for example,
    /// at 100% a zoom-in step gives 125%. The result stays in `_정한배율` until fit is chosen.
    /// </summary>
    private void 배율바꾸기(double 배수)
    {
        var 바닥 = _배율 <= 0 ? SheetRenderer.MM_TO_DIP : _배율;
        _정한배율 = Math.Clamp(바닥 * 배수, SheetRenderer.MM_TO_DIP * 0.1, SheetRenderer.MM_TO_DIP * 8); // 10%~800%
        칸다시그리기();
    }

    private void 확대_Click(object sender, RoutedEventArgs e) => 배율바꾸기(1.25);

    private void 축소_Click(object sender, RoutedEventArgs e) => 배율바꾸기(1 / 1.25);

    private void 맞춤_Click(object sender, RoutedEventArgs e) { _정한배율 = null; 칸다시그리기(); }

    private void 칸보기_휠(object sender, MouseWheelEventArgs e)
    {
        // Only Ctrl+wheel zooms, and the event is marked handled so the view does not also scroll.
        if (Keyboard.Modifiers != ModifierKeys.Control) return; // 보통의 휠은 스크롤
        배율바꾸기(e.Delta > 0 ? 1.15 : 1 / 1.15);
        e.Handled = true;
    }

    /// <summary>모서리 손잡이 — 처음 한 번만 만들어 둡니다.</summary>
    private void 핸들준비()
    {
        // The handles cannot be hit-tested, so a press on a corner reaches the box underneath,
        // where `모서리판정` decides to resize.
        if (_핸들.Count > 0) return;
        foreach (var 자리 in new[] { "NW", "NE", "SW", "SE" })
        {
            _핸들[자리] = new Border
            {
                Width = 9, Height = 9,
                Background = System.Windows.Media.Brushes.White,
                BorderBrush = (System.Windows.Media.Brush)FindResource("Accent"),
                BorderThickness = new System.Windows.Thickness(1.5),
                IsHitTestVisible = false,
                Visibility = Visibility.Collapsed,
                Tag = 자리,
            };
        }
    }

    private void 핸들자리잡기()
    {
        // `칸다시그리기` clears the canvas children, so the handles are added back here when missing.
        핸들준비();
        foreach (var 손잡이 in _핸들.Values)
        {
            if (!칸판.Children.Contains(손잡이)) 칸판.Children.Add(손잡이);
            Panel.SetZIndex(손잡이, 100); // 글상자 위에 그립니다
        }
        if (_고른서식 is null)
        {
            foreach (var 손잡이 in _핸들.Values) 손잡이.Visibility = Visibility.Collapsed;
            return;
        }
        // Uses the same mm-to-dip mapping and 4-dip minimum as `상자다시그리기`, so the handles sit on
        // the box corners.
        var 왼쪽 = _칸원점.X + _고른서식.위치X * _배율;
        var 위쪽 = _칸원점.Y + _고른서식.위치Y * _배율;
        var 폭 = Math.Max(4, _고른서식.너비 * _배율);
        var 높이 = Math.Max(4, _고른서식.높이 * _배율);
        void 자리(Border 손잡이, double x, double y)
        {
            // Offsetting by half of the 9-dip size centers each handle on its corner.
            Canvas.SetLeft(손잡이, x - 4.5);
            Canvas.SetTop(손잡이, y - 4.5);
            손잡이.Visibility = Visibility.Visible;
        }
        자리(_핸들["NW"], 왼쪽, 위쪽);
        자리(_핸들["NE"], 왼쪽 + 폭, 위쪽);
        자리(_핸들["SW"], 왼쪽, 위쪽 + 높이);
        자리(_핸들["SE"], 왼쪽 + 폭, 위쪽 + 높이);
    }

    /// <summary>상자 안에 누른 자리가 모서리이면 그 방향, 아니면 "" (옮기기)</summary>
    private static string 모서리판정(System.Windows.Point 안, double 폭, double 높이)
    {
        // The corner zone is up to 12 dip, shrinking for small boxes. For example, on a 20×60 box
        // the x zone is 8 and the y zone 12, and the point (5,50) is left and below 46, so the
        // result is "SW".
        var 칸 = Math.Min(12, 폭 / 2.5);
        var 칸y = Math.Min(12, 높이 / 2.5);
        var 왼 = 안.X <= 칸;
        var 오 = 안.X >= 폭 - 칸 - 2;
        var 위 = 안.Y <= 칸y;
        var 아래 = 안.Y >= 높이 - 칸y - 2;
        // Top corners are checked before bottom ones and left before right, which settles the
        // overlapping zones of very small boxes.
        return (위 && 왼) ? "NW" : (위 && 오) ? "NE" : (아래 && 왼) ? "SW" : (아래 && 오) ? "SE" : "";
    }

    /// <summary>
    /// Rebuilds the whole drawing: the canvas and box map are cleared first, and an unmeasured view
    /// (under 10 dip) or a zero-size label leaves it empty.
    /// </summary>
    private void 칸다시그리기()
    {
        칸판.Children.Clear();
        _상자.Clear();
        if (_규격 is null || 칸보기.ActualWidth < 10 || 칸보기.ActualHeight < 10) return;
        var 라벨 = 작업라벨;
        if (라벨.너비 <= 0 || 라벨.높이 <= 0) return;

        // The viewport size, which excludes scroll bars, is used once it is known.
        var 창폭 = 칸보기.ViewportWidth > 10 ? 칸보기.ViewportWidth : 칸보기.ActualWidth;
        var 창높이 = 칸보기.ViewportHeight > 10 ? 칸보기.ViewportHeight : 칸보기.ActualHeight;
        // For example, a 500×300 viewport with a 60×40 mm label gives min(448/60, 248/40) = 6.2
        // dip per mm.
        var 맞춤배율 = Math.Min((창폭 - 52) / 라벨.너비, (창높이 - 52) / 라벨.높이); // 여백 26씩 양쪽
        if (맞춤배율 <= 0) return;
        // A zoom level chosen by the user wins over the fitted scale.
        _배율 = _정한배율 ?? 맞춤배율;
        var 폭dip = 라벨.너비 * _배율;
        var 높이dip = 라벨.높이 * _배율;
        // 큰 배율에서는 캔버스를 라벨보다 크게(≥ 화면) 키워 왼쪽·위 상자도 스크롤로 닿게 하고,
        // 맞춤일 때는 라벨이 가운데 오게 둡니다.
        칸판.Width = Math.Max(창폭, 폭dip + 52);
        // At high zoom, the canvas grows past the viewport with 26 dip left around the label, so
        // scrolling can reach every edge.
        칸판.Height = Math.Max(창높이, 높이dip + 52);
        // Centers the label on the canvas; when the canvas equals the viewport, this is the fitted
        // layout.
        _칸원점 = new System.Windows.Point((칸판.Width - 폭dip) / 2, (칸판.Height - 높이dip) / 2);
        // 100% means one mm on the label covers `MM_TO_DIP` dips, which is actual size.
        배율표시.Text = $"{_배율 / SheetRenderer.MM_TO_DIP * 100:0}%"; // 실제 크기일 때 100%

        var 칸 = new Border
        {
            Width = 폭dip, Height = 높이dip,
            Background = System.Windows.Media.Brushes.White,
            BorderBrush = (System.Windows.Media.Brush)FindResource("LineStrong"),
            BorderThickness = new System.Windows.Thickness(1),
            CornerRadius = new System.Windows.CornerRadius(Math.Max(0, 라벨.코너 * _배율)),
        };
        Canvas.SetLeft(칸, _칸원점.X);
        Canvas.SetTop(칸, _칸원점.Y);
        칸판.Children.Add(칸);

        // The boxes are added after the label background, so they draw on top of it.
        foreach (var 서 in _서식들) 상자만들기(서);

        // 라벨 크기
        var 크기 = new TextBlock
        {
            Text = $"{N(라벨.너비)} × {N(라벨.높이)} mm", FontSize = 11,
            Foreground = (System.Windows.Media.Brush)FindResource("Muted"),
        };
        Canvas.SetLeft(크기, _칸원점.X);
        Canvas.SetTop(크기, _칸원점.Y + 높이dip + 6);
        칸판.Children.Add(크기);

        // Applies the borders and places the handles for the boxes just made.
        테두리갱신();
    }

    private void 상자만들기(DorvoVex.Models.필드서식 서)
    {
        // The box shows the first-row value, or the field name when there is none.
        var 글 = new TextBlock { Text = 첫줄값(서.필드명), TextWrapping = TextWrapping.Wrap, TextTrimming = TextTrimming.None };
        var 상자 = new Border
        {
            Background = System.Windows.Media.Brushes.Transparent,
            BorderThickness = new System.Windows.Thickness(1),
            Cursor = Cursors.SizeAll,
            Tag = 서,
            Child = 글,
            ClipToBounds = true, // 상자 밖으로 나가는 글은 잘립니다
        };
        // The format in Tag lets `상자_눌림` know which field was pressed.
        상자.MouseLeftButtonDown += 상자_눌림;
        상자.MouseMove += 상자_커서;
        칸판.Children.Add(상자);
        // Registered before `상자다시그리기`, which looks the box up in `_상자`.
        _상자[서] = 상자;
        상자다시그리기(서);
    }

    /// <summary>고른 자리의 커서 — NW/SE는 ↖↘, NE/SW는 ↗↙, 그 밖은 옮기기</summary>
    private void 상자_커서(object sender, MouseEventArgs e)
    {
        // During a drag, the cursor chosen at press time stays fixed.
        if (_끄는것 is not null) return; // 끄는 사이는 눌렀을 때의 그 커서 그대로
        if (sender is not Border 상자) return;
        var 안 = e.GetPosition(상자);
        상자.Cursor = 모서리판정(안, 상자.ActualWidth, 상자.ActualHeight) switch
        {
            "NW" or "SE" => Cursors.SizeNWSE,
            "NE" or "SW" => Cursors.SizeNESW,
            _ => Cursors.SizeAll,
        };
    }

    /// <summary>
    /// Maps the mm geometry to dips at the current scale and origin. The text size goes from points
    /// to mm with `PT_TO_MM`, then to dips, and is at least 1.
    /// </summary>
    private void 상자다시그리기(DorvoVex.Models.필드서식 서)
    {
        if (!_상자.TryGetValue(서, out var 상자)) return;
        상자.Width = Math.Max(4, 서.너비 * _배율);
        상자.Height = Math.Max(4, 서.높이 * _배율);
        Canvas.SetLeft(상자, _칸원점.X + 서.위치X * _배율);
        Canvas.SetTop(상자, _칸원점.Y + 서.위치Y * _배율);
        if (상자.Child is TextBlock 글)
        {
            글.Text = 첫줄값(서.필드명);
            글.FontFamily = new System.Windows.Media.FontFamily(서.글꼴);
            글.FontSize = Math.Max(1.0, 서.글자크기 * SheetRenderer.PT_TO_MM * _배율);
            글.FontWeight = 서.굵게 ? FontWeights.Bold : FontWeights.Normal;
            글.FontStyle = 서.기울임 ? FontStyles.Italic : FontStyles.Normal;
            글.TextDecorations = 서.밑줄 ? TextDecorations.Underline : null;
            글.Foreground = 붓(서.글자색);
            글.TextAlignment = 서.정렬 switch
            {
                "가운데" => TextAlignment.Center,
                "오른쪽" => TextAlignment.Right,
                _ => TextAlignment.Left,
            };
            // 세로쓰기는 한 글자씩 줄을 바꿔 보입니다
            글.Text = TextObject.세로쓰기인가(서.쓰기방향)
                ? string.Join(Environment.NewLine, 첫줄값(서.필드명).ToCharArray())
                : 첫줄값(서.필드명);
        }
        // The size or text may have changed, so the overflow border and handles are refreshed.
        테두리갱신();
    }

    /// <summary>글상자 테두리 — 고른 것/넘치는 것/라벨 밖으로 나간 것을 눈에 띄게</summary>
    private void 테두리갱신()
    {
        // An overflowing box or one outside the label gets an amber border; otherwise the selected
        // box gets the accent color and a light fill, and the rest get a faint grey border.
        var 라벨 = _규격 is null ? null : 작업라벨;
        foreach (var (서, 상자) in _상자)
        {
            var 고른 = ReferenceEquals(서, _고른서식);
            var 크기 = 글재기(서, 첫줄값(서.필드명));
            var 넘침 = 크기.Width > 서.너비 * _배율 + 0.5 || 크기.Height > 서.높이 * _배율 + 0.5;
            if (라벨 is not null && (서.위치X < -0.01 || 서.위치Y < -0.01 ||
                서.위치X + 서.너비 > 라벨.너비 + 0.01 || 서.위치Y + 서.높이 > 라벨.높이 + 0.01)) 넘침 = true;
            상자.BorderBrush = 넘침 ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(184, 121, 26))
                : 고른 ? (System.Windows.Media.Brush)FindResource("Accent")
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(85, 137, 145, 152));
            상자.BorderThickness = new System.Windows.Thickness(고른 || 넘침 ? 1.6 : 1);
            상자.Background = 고른
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(14, 35, 42, 48))
                : System.Windows.Media.Brushes.Transparent;
        }
        // Runs after the borders so the handles follow the box that is now selected.
        핸들자리잡기(); // 테두리를 다시 그리며 고른 상자 위로 되올립니다
    }

    private void 상자_눌림(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Border 상자 || 상자.Tag is not DorvoVex.Models.필드서식 서) return;
        // Selecting the row fills the panel and selects this format before the drag begins.
        서식항목목록.SelectedIndex = _서식들.IndexOf(서);
        _끄는것 = 서;
        // Whether this press moves or resizes is decided once, from where inside the box it
        // landed.
        _끄는방향 = 모서리판정(e.GetPosition(상자), 상자.ActualWidth, 상자.ActualHeight);
        끌기표시(서);
        _끌기시작 = e.GetPosition(칸판);
        _처음X = 서.위치X; _처음Y = 서.위치Y; _처음폭 = 서.너비; _처음높이 = 서.높이;
        // Capturing on the canvas keeps move and release events coming while the pointer leaves
        // the box.
        칸판.CaptureMouse();
        // Marked handled so the press does not also reach the canvas.
        e.Handled = true;
    }

    private void 칸판_눌림(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Turns the pointer offset into mm and applies it to the geometry saved at press time.
    /// Positions are not clamped, so a box may leave the label.
    /// </summary>
    private void 칸판_움직임(object sender, MouseEventArgs e)
    {
        if (_끄는것 is not { } 서 || e.LeftButton != MouseButtonState.Pressed) return;
        var 이제 = e.GetPosition(칸판);
        // For example, at 5 dip per mm, dragging 25 dip to the right gives dx = 5 mm.
        var dx = (이제.X - _끌기시작.X) / _배율;
        var dy = (이제.Y - _끌기시작.Y) / _배율;
        switch (_끄는방향)
        {
            case "":
                서.위치X = _처음X + dx;
                서.위치Y = _처음Y + dy;
                break;
            case "SE":
                // Sizes never drop below 2 mm, whichever corner is dragged.
                서.너비 = Math.Max(2, _처음폭 + dx);
                서.높이 = Math.Max(2, _처음높이 + dy);
                break;
            case "SW":
                서.너비 = Math.Max(2, _처음폭 - dx);
                // Dragging a west edge keeps the east edge fixed; for example, X 10, width 20 and
                // dx −4 give width 24 and X 6, so the right edge stays at 30.
                서.위치X = _처음X + _처음폭 - 서.너비;
                서.높이 = Math.Max(2, _처음높이 + dy);
                break;
            case "NE":
                서.너비 = Math.Max(2, _처음폭 + dx);
                서.높이 = Math.Max(2, _처음높이 - dy);
                // Dragging a north edge keeps the bottom edge fixed in the same way.
                서.위치Y = _처음Y + _처음높이 - 서.높이;
                break;
            case "NW":
                서.너비 = Math.Max(2, _처음폭 - dx);
                서.높이 = Math.Max(2, _처음높이 - dy);
                서.위치X = _처음X + _처음폭 - 서.너비;
                서.위치Y = _처음Y + _처음높이 - 서.높이;
                break;
        }
        상자다시그리기(서);
        끌기표시(서);
        // Refilling the panel updates its numbers and the overflow hint during the drag.
        if (ReferenceEquals(서, _고른서식)) 서식판에채우기(); // 넘침 안내가 끄는 사이 살아 움직입니다
    }

    private void 끌기표시(DorvoVex.Models.필드서식 서) =>
        칸안내.Text = _끄는방향.Length > 0
            ? $"{서.필드명} — 크기  폭 {N(서.너비)} × 높이 {N(서.높이)} mm"
            : $"{서.필드명} — 자리  X {N(서.위치X)} · Y {N(서.위치Y)} mm";

    /// <summary>
    /// Ends a drag, releases capture and restores the default hint.
    /// </summary>
    private void 칸판_뗌(object sender, MouseEventArgs e)
    {
        if (_끄는것 is null) return;
        _끄는것 = null;
        _끄는방향 = "";
        칸판.ReleaseMouseCapture();
        칸안내.Text = _기본안내;
    }

    /// <summary>
    /// Ends the drag without touching the hint; releasing capture in `칸판_뗌` also leads here, which
    /// does no harm.
    /// </summary>
    private void 칸판_캡처잃음(object sender, MouseEventArgs e)
    {
        // 캡처를 잃으면 끌기를 멈춥니다
        _끄는것 = null;
        _끄는방향 = "";
    }

    private string 첫줄값(string 필드명)
    {
        // Always the first row, not the row selected in the grid; an empty or missing value shows
        // the field name.
        if (첫줄() is { } 줄 && _격자.Columns.Contains(필드명) && 줄[필드명]?.ToString() is { Length: > 0 } 값) return 값;
        return 필드명; // 값이 없으면(새로 만든 빈 표) 이름을 그대로 보여 준다
    }

    /// <summary>글이 상자 폭에서 차지하는 크기(dip) — 넘침 표시용</summary>
    private System.Windows.Size 글재기(DorvoVex.Models.필드서식 서, string 글)
    {
        // Empty text takes no space.
        if (글.Length == 0) return new System.Windows.Size(0, 0);
        // Uses the same font and size formula as the boxes and wraps at the box width, so a long
        // value gains height instead of width. The result is in dips.
        var 배치된 = new System.Windows.Media.FormattedText(
            글, System.Globalization.CultureInfo.CurrentUICulture,
            System.Windows.FlowDirection.LeftToRight,
            new System.Windows.Media.Typeface(
                new System.Windows.Media.FontFamily(서.글꼴),
                서.기울임 ? FontStyles.Italic : FontStyles.Normal,
                서.굵게 ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal),
            Math.Max(1.0, 서.글자크기 * SheetRenderer.PT_TO_MM * _배율),
            System.Windows.Media.Brushes.Black,
            null, System.Windows.Media.TextFormattingMode.Ideal, 1.0)
        { MaxTextWidth = Math.Max(1.0, 서.너비 * _배율) };
        // Trailing spaces count toward the width.
        return new System.Windows.Size(배치된.WidthIncludingTrailingWhitespace, 배치된.Height);
    }

    // ─── 화면 도우미 ─────────────────────────────────────────────

    private static void 콤보고르기(ComboBox 콤보, string 값)
    {
        foreach (ComboBoxItem 항목 in 콤보.Items)
            if (항목.Content as string == 값) { 콤보.SelectedItem = 항목; return; }
        // A value that matches no item falls back to the first item.
        콤보.SelectedIndex = 0;
    }

    private static System.Windows.Media.Brush 붓(string 색)
    {
        // A string that does not parse as a color draws in black.
        try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(색)); }
        catch { return System.Windows.Media.Brushes.Black; }
    }

    /// <summary>
    /// Parsed with the invariant culture, so "1.5" is read the same everywhere, while "1,5" gives
    /// null.
    /// </summary>
    private static double? 숫자(string 글) =>
        double.TryParse(글, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>
    /// Prints up to two decimals with no trailing zeros; for example, 4.0 becomes "4" and 3.5
    /// becomes "3.5".
    /// </summary>
    private static string N(double 값) => 값.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
}
