/*
 * Declares three positional records that carry paths, timestamps, field lists and key strings.
 */
using System;

namespace DorvoVex.Services;

public record 복구딱지(string 원본경로, DateTimeOffset 시각);
/// <summary>
/// Record equality compares 필드 by array reference, not by element contents.
/// </summary>
public record 자료서식(string 이름, string[] 필드);

public record 주소키(string 도로명주소API키, string 주소API인증키);
