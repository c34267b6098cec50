/*
 * Lets the user edit a QR object's value kind, content, contact fields and colour on a clone, and
 * writes these back to the passed object only when apply is clicked. Each edit handler copies the
 * controls into the clone, shows the matching input rows, re-runs the content check and hides the
 * last preview. A preview bitmap is drawn only when the make button is pressed. The _채우는중 flag is
 * true while code writes into the controls, so 바뀜 ignores those writes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorvoVex.Models;
using DorvoVex.Rendering;
using DorvoVex.Services;
using DorvoVex.Views.Controls;

namespace DorvoVex.Views.Dialogs;

/// <summary>
/// QR 개체 꾸미기 창 — 값 종류·내용·vCard 항목·색을 손질한다.
///
/// 미리보기는 QR코드 만들기 버튼을 눌렀을 때만 그린다. 값을 손보면 앞의 미리보기를
/// 지우고 안내 글로 돌린다.
/// </summary>
public partial class ObjectQrWindow : Window
{
    private readonly QrObject _원본;
    private readonly QrObject _사본;
    private bool _채우는중 = true;

    public ObjectQrWindow(QrObject 개체)
    {
        InitializeComponent();
        _원본 = 개체;
        // All editing happens on this clone, so cancelling leaves _원본 untouched; nothing is copied
        // back until 적용_Click.
        _사본 = (QrObject)개체.복제();

        콤보맞추기(_사본.값종류);
        내용칸.Text = _사본.내용;
        이름칸.Text = _사본.이름;
        전화칸.Text = _사본.전화;
        이메일칸.Text = _사본.이메일;
        회사칸.Text = _사본.회사;
        색칸.색상Hex = _사본.색;

        폼전환(_사본.값종류);
        // Colour picks come through 색변경됨 rather than a routed event, so they are forwarded into 바뀜
        // with a fresh args object.
        색칸.색변경됨 += _ => 바뀜(this, new RoutedEventArgs());
        // This is cleared only after every control is filled and the colour handler is hooked, so
        // the setup writes never reach 바뀜.
        _채우는중 = false;

        상태갱신();
        Loaded += (_, _) => 내용칸.Focus();
    }

    private void 콤보맞추기(string 값종류)
    {
        for (int i = 0; i < 값종류콤보.Items.Count; i++)
            if (콤보맞춤.표시값(값종류콤보.Items[i]) == 값종류) { 값종류콤보.SelectedIndex = i; return; }
        // If no item matches the stored kind, the first item is selected.
        값종류콤보.SelectedIndex = 0;
    }

    /// <summary>값 종류나 내용이 바뀌었다 — 이전 미리보기는 지우고 안내로 돌린다.</summary>
    private void 바뀜(object sender, RoutedEventArgs e)
    {
        if (_채우는중) return;

        string 새값종류 = 콤보맞춤.표시값(값종류콤보.SelectedItem);
        if (새값종류 != _사본.값종류)
        {
            // 값 종류가 바뀌면 지금 손본 내용을 넘겨 새 종류에 맞추고, 그 결과를 칸에 다시 적는다.
            _사본.내용 = 내용칸.Text;
            // The typed content is stored first so 값종류바꾸기 works from the current text and not the
            // older stored value.
            _사본.값종류바꾸기(새값종류);
            // Raising the flag stops the TextBox write below from re-entering 바뀜, and finally
            // lowers it even if the write throws.
            _채우는중 = true;
            try { 내용칸.Text = _사본.내용; }
            finally { _채우는중 = false; }
        }

        사본에담기();
        폼전환(_사본.값종류);
        상태갱신();
        미리보기그림.Visibility = Visibility.Collapsed;
        안내글.Visibility = Visibility.Visible;
        안내글.Text = "QR코드 만들기 버튼을 누르면 표시됩니다.";
    }

    /// <summary>값 종류에 따라 내용 칸·연락처 네 줄 가운데 맞는 몫만 보이게 한다.</summary>
    private void 폼전환(string 값종류)
    {
        bool vCard = 값종류 == "vCard";
        내용줄.Visibility = vCard ? Visibility.Collapsed : Visibility.Visible;
        연락처줄.Visibility = vCard ? Visibility.Visible : Visibility.Collapsed;
        내용라벨.Text = 값종류 == "URL" ? "주소" : 값종류 == "전화번호" ? "전화번호" : "내용";
        // vCard uses the contact rows, so no hint is fetched for it; an empty hint also hides the
        // hint line.
        string 안내문 = vCard ? "" : BarcodeService.QR입력안내(값종류);
        내용안내.Text = 안내문;
        내용안내.Visibility = 안내문.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>내용에 문제가 있으면 줄 아래에 글로 알린다.</summary>
    private void 상태갱신()
    {
        string 문제 = BarcodeService.QR내용검사(_사본);
        상태줄.Text = 문제.Length > 0 ? "⚠ " + 문제 : "";
        상태줄.Visibility = 문제.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        상태줄.Foreground = (Brush)FindResource("BrandRed");
    }

    private void 사본에담기()
    {
        _사본.값종류 = 콤보맞춤.표시값(값종류콤보.SelectedItem);
        _사본.내용 = 내용칸.Text;
        _사본.이름 = 이름칸.Text;
        _사본.전화 = 전화칸.Text;
        _사본.이메일 = 이메일칸.Text;
        _사본.회사 = 회사칸.Text;
        _사본.색 = 색칸.색상Hex;
    }

    private void 만들기_Click(object sender, RoutedEventArgs e)
    {
        사본에담기();
        상태갱신();
        // vCard content comes from the contact fields, so only the other kinds are stopped when
        // their content is blank after trimming.
        if (_사본.값종류 != "vCard" && _사본.내용.Trim().Length == 0)
        {
            미리보기그림.Visibility = Visibility.Collapsed;
            안내글.Visibility = Visibility.Visible;
            안내글.Text = "내용을 먼저 넣어 주세요.";
            return;
        }

        // 20밀리미터 정사각형으로 놓고 흰 바탕 위에 264픽셀 그림으로 굽는다.
        QrObject 모양 = (QrObject)_사본.복제();
        // A second clone is moved to the origin so drawing starts at the bitmap's top-left corner.
        // With a 20 by 20 size, 배율 = 264 / 20 = 13.2 pixels per unit.
        모양.위치X = 0; 모양.위치Y = 0; 모양.너비 = 20; 모양.높이 = 20;
        double 배율 = 264.0 / 모양.너비;
        var 그림 = new DrawingVisual();
        using (DrawingContext dc = 그림.RenderOpen())
        {
            dc.PushTransform(new ScaleTransform(배율, 배율));
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, 모양.너비, 모양.높이));
            SheetRenderer.개체그리기(dc, 모양, null);
            dc.Pop();
        }
        var 사진 = new RenderTargetBitmap(264, 264, 96, 96, PixelFormats.Pbgra32);
        사진.Render(그림);
        사진.Freeze();
        미리보기그림.Source = 사진;

        미리보기그림.Visibility = Visibility.Visible;
        안내글.Visibility = Visibility.Collapsed;
    }

    private void 적용_Click(object sender, RoutedEventArgs e)
    {
        사본에담기();
        // Only these fields are copied, so the original keeps its own position and size on the
        // sheet.
        _원본.값종류 = _사본.값종류;
        _원본.내용 = _사본.내용;
        _원본.이름 = _사본.이름;
        _원본.전화 = _사본.전화;
        _원본.이메일 = _사본.이메일;
        _원본.회사 = _사본.회사;
        _원본.색 = _사본.색;
        _원본.종류별내용 = _사본.종류별내용;
        // Setting DialogResult closes the dialog and hands true back to the ShowDialog caller.
        DialogResult = true;
    }

    private void 취소_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
