using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using DorvoVex.Models;

namespace DorvoVex.Services;

/// <summary>프로그램과 함께 배포하는 용지 규격 모음(Data/papers.json).</summary>
public class 용지라이브러리
{
    [JsonPropertyName("papers")] public List<PaperSpec> 규격목록 { get; set; } = new();
    [JsonPropertyName("categories")] public 용지카테고리 카테고리 { get; set; } = new();

    /// <summary>그 용지구분·제품구분의 규격들, 파일에 적힌 순서대로.</summary>
    public List<PaperSpec> 규격찾기(string 용지구분, string 제품구분)
        => 규격목록.Where(s => s.용지구분 == 용지구분 && s.제품구분 == 제품구분).ToList();

    /// <summary>규격코드가 같은 규격, 없으면 null.</summary>
    public PaperSpec? 코드로찾기(string 코드) => 규격목록.FirstOrDefault(s => s.규격코드 == 코드);

    /// <summary>프로그램 폴더의 Data/papers.json을 읽는다.</summary>
    public static 용지라이브러리 불러오기()
        => JsonSerializer.Deserialize<용지라이브러리>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "papers.json")))!;
}

/// <summary>용지 고르기 창의 두 목록. 적힌 순서대로 보인다.</summary>
public class 용지카테고리
{
    [JsonPropertyName("paperTypes")] public List<string> 용지구분목록 { get; set; } = new();
    [JsonPropertyName("products")] public List<string> 제품구분목록 { get; set; } = new();
}
