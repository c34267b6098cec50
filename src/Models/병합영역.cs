namespace DorvoVex.Models;

/// <summary>표에서 합친 칸 범위 — 왼쪽 위 칸(행, 열)에서 행수 × 열수.</summary>
public record 병합영역(int 행, int 열, int 행수, int 열수);
