/*
 * Fills a WPF combo box with installed font family names, building the sorted, de-duplicated list
 * on the first call and reusing it afterwards.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DorvoVex.Services;

/// <summary>설치된 글꼴 이름 목록.</summary>
public static class FontCatalog
{
    public const string 기본글꼴 = "맑은 고딕";

    private static List<string>? _이름들;

    public static void 콤보채우기(ComboBox 콤보)
    {
        // Each family shows its ko-kr name when it has one, otherwise its Source, and Distinct
        // merges families that end up with the same name.
        _이름들 ??= Fonts.SystemFontFamilies
            .Select(글꼴 => 글꼴.FamilyNames.TryGetValue(XmlLanguage.GetLanguage("ko-kr"), out string? 한글) ? 한글 : 글꼴.Source)
            .Distinct().OrderBy(이름 => 이름, StringComparer.CurrentCulture).ToList();
        콤보.Items.Clear();
        foreach (string 이름 in _이름들) 콤보.Items.Add(이름);
    }
}
