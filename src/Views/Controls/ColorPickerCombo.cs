/*
 * A color swatch button that opens a popup of twelve fixed colors. Clicking a color closes the
 * popup, shows the color in the swatch and raises 색변경됨 with its hex text. The toggle button's
 * checked state opens the popup. Because StaysOpen is false, the popup can close itself on an
 * outside click, so its Closed handler unchecks the button to keep the two in step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DorvoVex.Views.Controls;

/// <summary>
/// 색 견본 단추 — 누르면 색판이 열리고, 고른 색을 "#RRGGBB"로 알린다.
/// </summary>
public class ColorPickerCombo : ContentControl
{
    private static readonly string[] _색판 =
    {
        "#000000", "#232A30", "#6B747C", "#B8C1C7", "#FFFFFF", "#C82026",
        "#E8711C", "#F2C500", "#2E8B57", "#3556C9", "#1E90FF", "#8E44AD",
    };

    private readonly Border _견본 = new() { Width = 28, Height = 14, BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray };
    private readonly ToggleButton _단추 = new() { Padding = new Thickness(3) };
    private readonly Popup _판 = new() { StaysOpen = false, Placement = PlacementMode.Bottom };
    private string _색 = "#000000";

    /// <summary>사용자가 색을 골랐을 때("#RRGGBB").</summary>
    public event Action<string>? 색변경됨;

    public ColorPickerCombo()
    {
        _단추.Content = _견본;
        var 칸들 = new WrapPanel { Width = 6 * 24, Background = Brushes.White };
        foreach (string 색 in _색판)
        {
            var 칸 = new Button { Width = 20, Height = 20, Margin = new Thickness(2), Background = 붓(색), ToolTip = 색 };
            // The popup is closed before the value is set and the event raised. Only this click
            // raises 색변경됨; setting 색상Hex from code does not.
            칸.Click += (_, _) => { _판.IsOpen = false; 색상Hex = 색; 색변경됨?.Invoke(색); };
            칸들.Children.Add(칸);
        }
        _판.Child = new Border { Child = 칸들, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        _판.PlacementTarget = _단추;
        _단추.Click += (_, _) => _판.IsOpen = _단추.IsChecked == true;
        _판.Closed += (_, _) => _단추.IsChecked = false;
        // The popup sits in the same grid as the button but is positioned by PlacementTarget,
        // below the button, not by the grid.
        Content = new Grid { Children = { _단추, _판 } };
        // Paints the swatch with the initial "#000000" so it is not blank before the first value
        // arrives.
        색상Hex = _색;
    }

    /// <summary>보이는 색("#RRGGBB").</summary>
    public string 색상Hex
    {
        get => _색;
        // Keeps the text even when it is not a color. In that case the swatch goes transparent,
        // and the getter still returns the unparsed string.
        set
        {
            _색 = value;
            _견본.Background = 붓(value);
        }
    }

    /// <summary>한 가지 색으로 말할 수 없을 때(섞인 선택) 견본을 비운다.</summary>
    public void 비우기() => _견본.Background = Brushes.Transparent;

    private static Brush 붓(string 색)
    {
        // ColorConverter throws FormatException on unreadable text. That case gives a transparent
        // brush instead of failing the caller.
        try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(색)); }
        catch (FormatException) { return Brushes.Transparent; }
    }
}
