namespace DorvoVex.Controls;

/// <summary>끌기 한 번의 단계 — 누름, 움직임, 놓음.</summary>
public enum 드래그단계
{
    시작,
    진행,
    끝
}
