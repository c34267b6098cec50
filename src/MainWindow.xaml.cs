using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;
using DorvoVex.Services.업데이트;
using DorvoVex.Views.Dialogs;
using Microsoft.Win32;

namespace DorvoVex;

/// <summary>
/// 주 창 — 리본, 편집 캔버스, 시트 목록과 용지 그림을 잇고 리본의 명령을 실행한다.
/// 캔버스는 한 번에 한 시트의 한 칸을 편집한다. 모델 작업은 서비스가 맡고 이 창은 잇기만 한다.
/// </summary>
public partial class MainWindow : Window
{
    private const string 프로그램이름 = "라벨";

    /// <summary>업데이트 확인과 설치 파일 받기가 함께 쓰는 통신.</summary>
    private static readonly HttpClient 통신 = new();

    private readonly 용지라이브러리 _라이브러리 = 용지라이브러리.불러오기();
    private readonly 편집이력 _이력 = new();
    private LabelProject _프로젝트 = null!;
    private 배치결과 _배치 = null!;
    private string? _파일경로;
    private int _시트인덱스;
    private int _셀번호 = 1;
    private bool _수정됨;
    private bool _데이터미리보기;
    private bool _목록채우는중;
    private List<LabelObject> _클립보드 = new();

    public MainWindow()
    {
        // CP949 CSV files need the code-page encodings, which .NET only offers once registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        InitializeComponent();
        리본.명령요청 += 명령;
        리본.보기토글 += 보기적용;
        리본.서식변경 += (키, 값) => { ObjectCommands.서식적용(캔버스.선택개체목록, 키, 값); 개체바뀜(); };
        캔버스.선택변경됨 += 선택 => { 리본.서식반영(선택); 리본.선택상태반영(선택.Count); 상태갱신(); };
        캔버스.개체변경됨 += 기록;
        캔버스.배율변경됨 += _ => 상태갱신();
        캔버스.개체팝업요청 += 개체창열기;
        캔버스.메뉴요청 += 메뉴열기;
        // The canvas takes its view options from the ribbon's toggles, so both agree from the start.
        foreach (ToggleButton 토글 in new[] { 리본.눈금자토글, 리본.안전영역토글, 리본.격자토글, 리본.스냅토글 })
            보기적용((string)토글.Tag, 토글.IsChecked == true);

        PaperSpec 첫규격 = _라이브러리.규격목록[0];
        프로젝트시작(LabelProject.새로만들기(첫규격, 첫규격.규격코드), null);
        ContentRendered += 처음_그려짐;
    }

    private static string 현재버전 =>
        Assembly.GetExecutingAssembly().GetName().Version is { } 버전 ? $"{버전.Major}.{버전.Minor}.{버전.Build}" : "0.0.0";

    private Sheet 현재시트 => _프로젝트.시트목록[_시트인덱스];
    private Cell 현재셀 => 현재시트.셀확보(_셀번호);

    /// <summary>창이 뜬 뒤: 설정대로 용지부터 고르게 하고, 지난 업데이트가 안 끝났으면 알린다.</summary>
    private void 처음_그려짐(object? sender, EventArgs e)
    {
        ContentRendered -= 처음_그려짐;
        if (AppSettings.Current.켤때용지선택 && 용지고르기(null) is { } 규격)
            프로젝트시작(LabelProject.새로만들기(규격, 규격.규격코드), null);
        if (업데이트설치.지난시도점검(현재버전) is { } 안내글) 알림(안내글);
    }

    // ---- 프로젝트와 화면 ----

    /// <summary>새로 만들었거나 불러온 프로젝트를 맡는다 — 이력을 새로 시작하고 첫 시트의 1번 칸을 연다.</summary>
    private void 프로젝트시작(LabelProject 프로젝트, string? 경로)
    {
        SheetRenderer.이미지캐시비우기(); // 앞 프로젝트의 그림들
        _프로젝트 = 프로젝트;
        _파일경로 = 경로;
        _시트인덱스 = 0;
        _셀번호 = 1;
        _수정됨 = false;
        _이력.처음(프로젝트);
        화면반영();
    }

    /// <summary>프로젝트를 화면에 옮긴다 — 지금 칸을 캔버스에 다시 열고 시트 목록·용지 그림·제목을 맞춘다.</summary>
    private void 화면반영(IReadOnlyCollection<string>? 선택 = null)
    {
        _시트인덱스 = Math.Clamp(_시트인덱스, 0, _프로젝트.시트목록.Count - 1);
        _배치 = LayoutEngine.계산(_프로젝트.용지규격);
        if (_셀번호 > _배치.총칸수) _셀번호 = 1;
        캔버스.눕힘 = _프로젝트.눕힘;
        리본.용지방향반영(_프로젝트.눕힘);
        캔버스.셀열기(_프로젝트.용지규격, 현재셀, _데이터미리보기 ? 미리보기문맥() : null);
        if (선택 != null) 캔버스.선택복원(선택);

        _목록채우는중 = true;
        시트목록상자.ItemsSource = null;
        시트목록상자.ItemsSource = _프로젝트.시트목록;
        시트목록상자.SelectedIndex = _시트인덱스;
        _목록채우는중 = false;
        용지그림.Source = new DrawingImage(SheetRenderer.용지배열그리기(_프로젝트.용지규격, _배치.셀목록, _셀번호).Drawing);
        리본.이력상태반영(_이력.되돌리기가능, _이력.다시하기가능);
        제목갱신();
        상태갱신();
    }

    /// <summary>인쇄할 때 렌더러가 이 칸에 주는 것과 같은 문맥(자료 행·일련번호 순번).</summary>
    private 출력문맥 미리보기문맥()
    {
        출력장 장 = 출력페이지.시트의장(_프로젝트, _배치.총칸수, _시트인덱스);
        var 행들 = DataService.출력할행들(_프로젝트.데이터);
        int 오프셋 = _셀번호 - 장.시작칸;
        int 순번 = 장.장시작순번 + 오프셋;
        return new 출력문맥(_시트인덱스, _셀번호, 오프셋, 장.장시작순번, _시트인덱스, null,
            순번 >= 0 && 순번 < 행들.Count ? 행들[순번] : null, 행들.Count > 0);
    }

    private void 제목갱신() =>
        Title = $"{(_수정됨 ? "* " : "")}{(_파일경로 is null ? _프로젝트.프로젝트명 : Path.GetFileName(_파일경로))} - {프로그램이름}";

    private void 상태갱신() =>
        상태글.Text = $"배율 {캔버스.배율퍼센트:0}%    선택 {캔버스.선택개체목록.Count}개    시트 {현재시트.시트명} · {_셀번호}번 칸"
            + (_데이터미리보기 ? "    데이터 미리보기" : "");

    /// <summary>바뀐 프로젝트를 이력에 한 단계로 남긴다.</summary>
    private void 기록()
    {
        if (_이력.기록(_프로젝트) && !_수정됨)
        {
            _수정됨 = true;
            제목갱신();
        }
        리본.이력상태반영(_이력.되돌리기가능, _이력.다시하기가능);
    }

    /// <summary>선택 개체를 고친 뒤: 크롬과 리본을 맞추고 한 단계 남긴다.</summary>
    private void 개체바뀜()
    {
        캔버스.선택개체갱신();
        리본.서식반영(캔버스.선택개체목록);
        기록();
    }

    /// <summary>되돌리거나 다시 한 프로젝트로 바꾸고 같은 개체들을 다시 고른다.</summary>
    private void 이력으로(LabelProject? 프로젝트)
    {
        if (프로젝트 == null) return;
        var 선택 = 캔버스.선택개체목록.Select(개체 => 개체.개체ID).ToList();
        _프로젝트 = 프로젝트;
        _수정됨 = true;
        화면반영(선택);
    }

    // ---- 리본 명령 ----

    private void 명령(string 태그)
    {
        switch (태그)
        {
            case "새로만들기":
                if (저장확인() && 용지고르기(null) is { } 새규격)
                    프로젝트시작(LabelProject.새로만들기(새규격, 새규격.규격코드), null);
                break;
            case "열기": 열기(); break;
            case "저장": 저장(false); break;
            case "다른이름저장": 저장(true); break;
            case "인쇄": 출력.인쇄(_프로젝트, this); break;
            case "인쇄미리보기": 출력.미리보기(_프로젝트, this); break;
            case "PDF내보내기": 출력.PDF내보내기(_프로젝트, this); break;
            case "이미지내보내기": 출력.이미지내보내기(_프로젝트, _시트인덱스, this); break;
            case "설정":
                if (new 설정창(_프로젝트) { Owner = this }.ShowDialog() == true) 기록();
                break;
            case "프로그램정보": 프로그램정보(); break;
            case "단축키": new ShortcutsWindow { Owner = this }.ShowDialog(); break;
            case "끝내기": Close(); break;
            case "확대": 캔버스.줌단계(1.25); break;
            case "축소": 캔버스.줌단계(1 / 1.25); break;
            case "화면맞춤": 캔버스.맞춤보기(); break;
            case "원래크기": 캔버스.배율설정(100); break;
            case "용지크기":
                if (용지고르기(_프로젝트.원본규격코드) is { } 규격)
                {
                    // Cells are kept by number; a number past the new layout's count is not shown.
                    _프로젝트.용지규격 = 규격;
                    _프로젝트.원본규격코드 = 규격.규격코드;
                    화면반영();
                    기록();
                }
                break;
            case "용지방향":
                _프로젝트.용지방향 = _프로젝트.눕힘 ? "세로" : "가로";
                화면반영();
                기록();
                break;
            case "텍스트추가": 넣기(new TextObject { 내용 = "텍스트", 너비 = 30, 높이 = 6 }); break;
            case "날짜추가": 넣기(new TextObject { 내용 = DateTime.Today.ToString("yyyy-MM-dd"), 너비 = 30, 높이 = 6 }); break;
            case "사각형": 넣기(new ShapeObject { 도형종류 = "사각형" }); break;
            case "둥근사각형": 넣기(new ShapeObject { 도형종류 = "둥근사각형" }); break;
            case "타원": 넣기(new ShapeObject { 도형종류 = "원타원" }); break;
            case "선":
            case "선추가": 넣기(new LineObject { 너비 = 30, 높이 = 0 }); break;
            case "바코드추가": 넣기(new BarcodeObject { 너비 = 40, 높이 = 15 }); break;
            case "QR추가": 넣기(new QrObject { 너비 = 20, 높이 = 20 }); break;
            case "표추가": 넣기(new TableObject { 너비 = 45, 높이 = 18 }); break;
            case "일련번호추가": 넣기(new SerialObject { 너비 = 25, 높이 = 6 }); break;
            case "원형글자추가":
                // The box is kept a little wider than the circle, within the 80% that 넣기 allows.
                double 반지름 = Math.Min(24, Math.Min(_프로젝트.작업너비, _프로젝트.작업높이) * 0.3);
                넣기(new CircleTextObject { 반지름 = 반지름, 너비 = 반지름 * 2.4, 높이 = 반지름 * 2.4 });
                break;
            case "이미지추가": 이미지추가(); break;
            case "우편번호추가":
                var 우편창 = new PostalComposeWindow { Owner = this };
                if (우편창.ShowDialog() == true) 여럿넣기(우편창.만든개체, 0);
                break;
            case "맨앞으로":
            case "앞으로":
            case "뒤로":
            case "맨뒤로": 캔버스.순서바꾸기(태그); break;
            case "삭제": 캔버스.선택개체삭제(); break;
            case "복사": 복사(); break;
            case "잘라내기": 복사(); 캔버스.선택개체삭제(); break;
            case "붙여넣기": 여럿넣기(_클립보드.Select(개체 => 개체.복제()), 2); break;
            case "전체선택": 캔버스.전체선택(); break;
            case "실행취소": 이력으로(_이력.되돌리기()); break;
            case "다시실행": 이력으로(_이력.다시하기()); break;
            case "엑셀불러오기":
            case "데이터연결": 데이터연결(); break;
            case "필드삽입": 필드메뉴(); break;
            case "데이터미리보기":
                _데이터미리보기 = !_데이터미리보기;
                화면반영(캔버스.선택개체목록.Select(개체 => 개체.개체ID).ToList());
                break;
            default:
                // The Home tab's formatting, alignment, spacing, rotation, flip and lock commands.
                if (ObjectCommands.명령(태그, 캔버스.선택개체목록, _프로젝트.작업너비, _프로젝트.작업높이)) 개체바뀜();
                break;
        }
    }

    private void 보기적용(string 키, bool 켬)
    {
        switch (키)
        {
            case "눈금자": 캔버스.눈금자표시 = 켬; break;
            case "안전영역": 캔버스.안전영역표시 = 켬; break;
            case "격자": 캔버스.격자표시 = 켬; break;
            case "스냅": 캔버스.스냅사용 = 켬; break;
        }
    }

    private PaperSpec? 용지고르기(string? 코드)
    {
        var 창 = new PaperSelectWindow(_라이브러리, 코드) { Owner = this };
        return 창.ShowDialog() == true ? 창.선택규격 : null;
    }

    // ---- 파일 ----

    private void 열기()
    {
        if (!저장확인()) return;
        var 창 = new OpenFileDialog { Filter = 프로젝트파일.필터 };
        if (창.ShowDialog(this) != true) return;
        try
        {
            프로젝트시작(프로젝트파일.불러오기(창.FileName), 창.FileName);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            알림($"프로젝트를 열지 못했습니다.\n\n{ex.Message}");
        }
    }

    /// <summary>파일로 저장한다 — 파일이 아직 없거나 새 이름이면 경로를 묻는다. 저장했으면 true.</summary>
    private bool 저장(bool 새이름)
    {
        string? 경로 = 새이름 ? null : _파일경로;
        if (경로 == null)
        {
            var 창 = new SaveFileDialog { Filter = 프로젝트파일.필터, DefaultExt = 프로젝트파일.확장자 };
            if (창.ShowDialog(this) != true) return false;
            경로 = 창.FileName;
        }
        try
        {
            프로젝트파일.저장(_프로젝트, 경로);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            알림($"저장하지 못했습니다.\n\n{ex.Message}");
            return false;
        }
        _파일경로 = 경로;
        _수정됨 = false;
        제목갱신();
        return true;
    }

    /// <summary>바뀐 내용이 있으면 저장할지 묻는다. 계속해도 되면 true.</summary>
    private bool 저장확인()
    {
        if (!_수정됨) return true;
        var 답 = MessageBox.Show(this, "바뀐 내용을 저장할까요?", 프로그램이름, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        return 답 == MessageBoxResult.No || (답 == MessageBoxResult.Yes && 저장(false));
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (!저장확인()) e.Cancel = true;
        base.OnClosing(e);
    }

    /// <summary>프로그램 정보 창. ‘업데이트 확인’으로 닫히면 확인 → 물음 → 받기 → 설치 시작 → 종료.</summary>
    private async void 프로그램정보()
    {
        var 창 = new AboutWindow { Owner = this };
        창.ShowDialog();
        if (!창.업데이트요청) return;
        try
        {
            var 정보 = await 업데이트확인.확인(통신, 현재버전, CancellationToken.None);
            if (정보 == null)
            {
                알림("지금 쓰는 버전이 최신입니다.");
                return;
            }
            if (MessageBox.Show(this, $"새 버전 v{정보.버전}이 있습니다. 받아서 설치할까요?", 프로그램이름,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            var 진행 = new Progress<(long 받음, long 전체)>(진행값 =>
                상태글.Text = $"업데이트 받는 중… {진행값.받음 * 100 / Math.Max(1, 진행값.전체)}%");
            string 설치파일 = await new 설치파일받기(통신).받기(정보, 진행, CancellationToken.None);
            상태갱신();
            // Saving is asked before the installer starts, because the installer replaces the
            // running program.
            if (!저장확인()) return;
            if (!업데이트설치.시작(설치파일, 정보.버전))
            {
                알림("업데이트 설치를 시작하지 못했습니다.");
                return;
            }
            _수정됨 = false;
            Close();
        }
        catch (업데이트실패 ex)
        {
            상태갱신();
            알림(ex.Message);
        }
    }

    private void 알림(string 글) => MessageBox.Show(this, 글, 프로그램이름, MessageBoxButton.OK, MessageBoxImage.Information);

    // ---- 개체 넣기 · 복사 ----

    /// <summary>새 개체를 칸 가운데에 놓고(칸의 80%를 넘으면 비율대로 줄여) 선택한다.</summary>
    private void 넣기(LabelObject 개체)
    {
        double 배 = Math.Min(1, Math.Min(_프로젝트.작업너비 * 0.8 / 개체.너비, _프로젝트.작업높이 * 0.8 / Math.Max(0.1, 개체.높이)));
        개체.너비 *= 배;
        개체.높이 *= 배;
        개체.위치X = (_프로젝트.작업너비 - 개체.너비) / 2;
        개체.위치Y = (_프로젝트.작업높이 - 개체.높이) / 2;
        캔버스.개체추가(개체);
        기록();
    }

    /// <summary>개체들을 비킴(mm)만큼 옮겨 칸 안에 두고, 지금 칸에 더해 선택한다.</summary>
    private void 여럿넣기(IEnumerable<LabelObject> 개체들, double 비킴)
    {
        var 새것들 = 개체들.ToList();
        if (새것들.Count == 0) return;
        foreach (var 개체 in 새것들)
        {
            개체.위치X = Math.Clamp(개체.위치X + 비킴, 0, Math.Max(0, _프로젝트.작업너비 - 개체.너비));
            개체.위치Y = Math.Clamp(개체.위치Y + 비킴, 0, Math.Max(0, _프로젝트.작업높이 - 개체.높이));
        }
        현재셀.개체목록.AddRange(새것들);
        캔버스.크롬다시만들기();
        캔버스.선택복원(새것들.Select(개체 => 개체.개체ID).ToList());
        기록();
    }

    /// <summary>선택 개체의 사본을 둔다 — 붙여넣을 때 다시 사본을 만들므로 몇 번이든 붙는다.</summary>
    private void 복사()
    {
        var 선택 = 캔버스.선택개체목록;
        if (선택.Count > 0) _클립보드 = 선택.Select(개체 => 개체.복제()).ToList();
    }

    private void 이미지추가()
    {
        var 창 = new OpenFileDialog { Filter = "그림 파일|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|모든 파일|*.*" };
        if (창.ShowDialog(this) != true) return;
        byte[] 바이트 = File.ReadAllBytes(창.FileName);
        BitmapFrame 그림;
        try
        {
            그림 = BitmapFrame.Create(new MemoryStream(바이트));
        }
        catch (Exception ex) when (ex is NotSupportedException or FileFormatException or ArgumentException)
        {
            알림("그림 파일을 읽지 못했습니다.");
            return;
        }
        넣기(new ImageObject
        {
            이미지데이터 = Convert.ToBase64String(바이트),
            원본파일명 = Path.GetFileName(창.FileName),
            너비 = 30,
            높이 = 30.0 * 그림.PixelHeight / Math.Max(1, 그림.PixelWidth),
        });
    }

    // ---- 데이터 ----

    /// <summary>데이터 연결 창. 확인하면 자료를 프로젝트에 담고, 놓을 필드가 있으면 행들을 칸마다 박는다.</summary>
    private void 데이터연결()
    {
        var 창 = new DataConnectWindow(_프로젝트.데이터, null, "", _프로젝트.용지규격, _프로젝트.눕힘) { Owner = this };
        if (창.ShowDialog() != true || 창.결과 == null) return;
        _프로젝트.데이터 = 창.결과;
        if (창.놓을필드.Count > 0)
        {
            // An empty format list means the dialog's "바로 넣기": the fields get the default layout.
            var 서식들 = 창.필드서식목록.Count > 0 ? 창.필드서식목록
                : 필드서식.기본배치(창.놓을필드, new 라벨크기 { 너비 = _프로젝트.작업너비, 높이 = _프로젝트.작업높이 });
            DataService.자료박기(_프로젝트, 서식들, DataService.출력할행들(_프로젝트.데이터));
        }
        화면반영();
        기록();
    }

    /// <summary>
    /// 연결된 필드의 메뉴 — 고른 필드를 선택한 바코드·QR 하나나 골라진 표 칸에 묶고, 아니면 그 필드에 묶인 글 개체를 넣는다.
    /// </summary>
    private void 필드메뉴()
    {
        if (_프로젝트.데이터 is not { 필드목록캐시.Count: > 0 } 연결)
        {
            알림("먼저 [데이터 연결]로 자료를 연결해 주세요.");
            return;
        }
        var 메뉴 = new ContextMenu { Placement = PlacementMode.MousePoint };
        // An empty 사용필드 means every field of the table is in use.
        foreach (string 필드 in 연결.사용필드.Count > 0 ? 연결.사용필드 : 연결.필드목록캐시)
            메뉴.Items.Add(메뉴항목(필드, () =>
            {
                switch (캔버스.선택개체목록)
                {
                    case [BarcodeObject 바코드]: 바코드.연결필드 = 필드; 개체바뀜(); break;
                    case [QrObject 큐알]: 큐알.연결필드 = 필드; 개체바뀜(); break;
                    case var _ when 캔버스.표칸선택됨: 캔버스.표칸필드묶기(필드); break;
                    default: 넣기(new TextObject { 연결필드 = 필드, 너비 = 30, 높이 = 6 }); break;
                }
            }));
        메뉴.IsOpen = true;
    }

    // ---- 캔버스 요청 ----

    private void 개체창열기(LabelObject 개체)
    {
        Window? 창 = 개체 switch
        {
            BarcodeObject 바코드 => new ObjectBarcodeWindow(바코드),
            QrObject 큐알 => new ObjectQrWindow(큐알),
            SerialObject 일련번호 => new ObjectSerialWindow(일련번호),
            CircleTextObject 원형글자 => new ObjectCircleTextWindow(원형글자),
            _ => null,
        };
        if (창 == null) return;
        창.Owner = this;
        if (창.ShowDialog() == true) 개체바뀜();
    }

    /// <summary>오른쪽 클릭 메뉴 — 지금 선택에 대해 잘라내기·복사·붙여넣기·삭제, 표 하나면 칸 합치기와 표 속성.</summary>
    private void 메뉴열기()
    {
        var 선택 = 캔버스.선택개체목록;
        var 메뉴 = new ContextMenu { Placement = PlacementMode.MousePoint };
        메뉴.Items.Add(메뉴항목("잘라내기", () => 명령("잘라내기"), 선택.Count > 0));
        메뉴.Items.Add(메뉴항목("복사", () => 명령("복사"), 선택.Count > 0));
        메뉴.Items.Add(메뉴항목("붙여넣기", () => 명령("붙여넣기"), _클립보드.Count > 0));
        메뉴.Items.Add(메뉴항목("삭제", () => 명령("삭제"), 선택.Count > 0));
        if (선택.Count == 1 && 선택[0] is TableObject 표)
        {
            메뉴.Items.Add(new Separator());
            메뉴.Items.Add(메뉴항목("칸 합치기", 캔버스.표칸병합, 캔버스.표칸선택됨));
            메뉴.Items.Add(메뉴항목("합친 칸 풀기", 캔버스.표병합해제, 캔버스.표병합있음()));
            메뉴.Items.Add(메뉴항목("표 속성", () =>
            {
                if (new ObjectTableWindow(표) { Owner = this }.ShowDialog() == true) 개체바뀜();
            }));
        }
        메뉴.IsOpen = true;
    }

    private static MenuItem 메뉴항목(string 글, Action 할일, bool 켬 = true)
    {
        // A TextBlock header keeps underscores in field names from turning into access keys.
        var 항목 = new MenuItem { Header = new TextBlock { Text = 글 }, IsEnabled = 켬 };
        항목.Click += (_, _) => 할일();
        return 항목;
    }

    // ---- 시트와 용지 그림 ----

    private void 시트_Click(object sender, RoutedEventArgs e)
    {
        switch ((sender as FrameworkElement)?.Tag)
        {
            case "추가":
                _프로젝트.시트추가();
                _시트인덱스 = _프로젝트.시트목록.Count - 1;
                break;
            case "복제":
                _프로젝트.시트복제(_시트인덱스);
                _시트인덱스++;
                break;
            case "삭제":
                if (!_프로젝트.시트삭제(_시트인덱스)) return;
                break;
        }
        화면반영();
        기록();
    }

    private void 시트_선택(object sender, SelectionChangedEventArgs e)
    {
        if (_목록채우는중 || 시트목록상자.SelectedIndex < 0) return;
        _시트인덱스 = 시트목록상자.SelectedIndex;
        화면반영();
        // Focus moves to the canvas so the arrow keys move objects rather than the list selection.
        캔버스.Focus();
    }

    private void 용지_클릭(object sender, MouseButtonEventArgs e)
    {
        // The image stretches the drawing's bounds (mm) over its own size, so the click maps back
        // to mm through those bounds.
        if (용지그림.Source is not DrawingImage 그림 || 용지그림.ActualWidth <= 0) return;
        Rect 경계 = 그림.Drawing.Bounds;
        Point 자리 = e.GetPosition(용지그림);
        double x = 경계.X + 자리.X / 용지그림.ActualWidth * 경계.Width;
        double y = 경계.Y + 자리.Y / 용지그림.ActualHeight * 경계.Height;
        var 누른칸 = _배치.셀목록.FirstOrDefault(칸 => x >= 칸.X && x < 칸.X + 칸.너비 && y >= 칸.Y && y < 칸.Y + 칸.높이);
        if (누른칸 == null) return;
        _셀번호 = 누른칸.셀번호;
        화면반영();
    }

    // ---- 단축키 ----

    private void 키_누름(object sender, KeyEventArgs e)
    {
        // While a text box has the focus (the canvas's in-place editor, the ribbon's size box) the
        // keys belong to the text.
        if (Keyboard.FocusedElement is TextBox) return;
        // In a list or combo box (the sheet list, the ribbon's drop-downs) Delete and the arrows are its own.
        if (Keyboard.FocusedElement is ListBox or ListBoxItem or ComboBox or ComboBoxItem
            && e.Key is Key.Delete or Key.Left or Key.Right or Key.Up or Key.Down) return;
        bool 컨트롤 = Keyboard.Modifiers == ModifierKeys.Control;
        double 걸음 = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? 0.1 : 1;
        switch (e.Key)
        {
            case Key.Left: 캔버스.선택개체이동(-걸음, 0); break;
            case Key.Right: 캔버스.선택개체이동(걸음, 0); break;
            case Key.Up: 캔버스.선택개체이동(0, -걸음); break;
            case Key.Down: 캔버스.선택개체이동(0, 걸음); break;
            default:
                if (단축키명령(e.Key, 컨트롤) is not { } 태그) return;
                명령(태그);
                break;
        }
        e.Handled = true;
    }

    private static string? 단축키명령(Key 키, bool 컨트롤) => (키, 컨트롤) switch
    {
        (Key.Delete, false) => "삭제",
        (Key.F1, false) => "단축키",
        (Key.Z, true) => "실행취소",
        (Key.Y, true) => "다시실행",
        (Key.C, true) => "복사",
        (Key.X, true) => "잘라내기",
        (Key.V, true) => "붙여넣기",
        (Key.A, true) => "전체선택",
        (Key.N, true) => "새로만들기",
        (Key.O, true) => "열기",
        (Key.S, true) => "저장",
        (Key.P, true) => "인쇄",
        (Key.OemPlus or Key.Add, true) => "확대",
        (Key.OemMinus or Key.Subtract, true) => "축소",
        (Key.D0 or Key.NumPad0, true) => "원래크기",
        _ => null,
    };
}
