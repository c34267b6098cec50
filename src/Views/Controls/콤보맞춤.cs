/*
 * Matches combo items by the text they show: a ComboBoxItem's content, a string as is, otherwise
 * ToString. 고르기 selects the first exact match. With no match it clears the selection and, for an
 * editable combo, types the value in instead.
 */
using System.Windows.Controls;

namespace DorvoVex.Views.Controls;

/// <summary>콤보 항목이 보이는 글과 그 글로 항목 고르기.</summary>
public static class 콤보맞춤
{
    public static string 표시값(object? 항목) => 항목 switch
    {
        null => "",
        ComboBoxItem 칸 => 칸.Content?.ToString() ?? "",
        string 글 => 글,
        _ => 항목.ToString() ?? "",
    };

    public static void 고르기(ComboBox 콤보, string 값)
    {
        foreach (object 항목 in 콤보.Items)
        {
            if (표시값(항목) == 값) { 콤보.SelectedItem = 항목; return; }
        }
        콤보.SelectedItem = null;
        if (콤보.IsEditable) 콤보.Text = 값;
    }
}
