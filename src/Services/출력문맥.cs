/*
 * Declares two positional records of integer values whose optional collection, row and flag
 * default to null or false.
 */
using System.Collections.Generic;

namespace DorvoVex.Services;

public record 출력문맥(
    int 시트인덱스,
    int 셀번호,
    int 인쇄순번,
    int 장시작순번,
    int 현재시트,
    IReadOnlyCollection<int>? 선택칸들 = null,
    데이터행? 행 = null,
    bool 자료있음 = false);

public record 일련번호기준(int 현재시트, IReadOnlyCollection<int>? 선택칸들 = null);
