using System.Text.Json.Serialization;

namespace DorvoVex.Services.업데이트;

/// <summary>업데이트 서버가 알려 주는 새 판: 버전, 설치 파일 주소, 크기(바이트), SHA-256(16진).</summary>
public record 업데이트정보(
    [property: JsonPropertyName("version")] string 버전,
    [property: JsonPropertyName("url")] string 받을주소,
    [property: JsonPropertyName("size")] long 크기,
    [property: JsonPropertyName("sha256")] string 해시);
