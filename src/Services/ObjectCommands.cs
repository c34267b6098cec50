using System.Globalization;
using DorvoVex.Models;

namespace DorvoVex.Services;

/// <summary>리본 서식 칸에 보일 값. 그 종류에 없는 칸은 null.</summary>
public record 서식값(string? 글꼴, double? 글자크기, double? 선두께, string? 전경색, string? 채움색);
/// <summary>굵게·기울임·밑줄. 그 종류에 없으면 false.</summary>
public record 글자스타일(bool 굵게, bool 기울임, bool 밑줄);
/// <summary>그 종류에 쓸 수 있는 리본 서식 칸.</summary>
public record 서식대상(bool 글꼴, bool 글자크기, bool 굵게, bool 기울임, bool 밑줄, bool 정렬, bool 전경색, bool 채움색, bool 선두께);

/// <summary>
/// 리본이 선택 개체에서 읽고 쓰는 서식과 Home 탭 명령. WPF 없이 LabelObject 목록만 다룬다.
/// 잠긴 개체는 잠금 명령 말고는 건드리지 않는다.
/// </summary>
public static class ObjectCommands
{
    /// <summary>종류별 리본 칸 → 모델 속성 이름("칸=속성", 같으면 칸만). 읽기와 쓰기가 이 표 하나를 쓴다.</summary>
    private static readonly Dictionary<Type, Dictionary<string, string>> 속성표 = new()
    {
        [typeof(TextObject)] = 칸표("글꼴 글자크기 굵게 기울임 밑줄 정렬 전경색=글자색"),
        [typeof(SerialObject)] = 칸표("글꼴 글자크기 굵게 정렬 전경색=색"),
        [typeof(CircleTextObject)] = 칸표("글꼴 글자크기 굵게 기울임 전경색=색"),
        [typeof(BarcodeObject)] = 칸표("글꼴=문자글꼴 글자크기=문자크기 전경색=바코드색"),
        [typeof(QrObject)] = 칸표("전경색=색"),
        [typeof(ShapeObject)] = 칸표("전경색=테두리색 채움색 선두께=테두리두께"),
        [typeof(LineObject)] = 칸표("전경색=색 선두께=두께"),
        [typeof(TableObject)] = 칸표("글꼴 글자크기 전경색=글자색 채움색=배경색 선두께"),
        [typeof(PostalObject)] = 칸표("글꼴 글자크기 전경색=바코드색 채움색=배경색"),
    };

    private static Dictionary<string, string> 칸표(string 목록) =>
        목록.Split(' ').Select(항목 => 항목.Split('=')).ToDictionary(쌍 => 쌍[0], 쌍 => 쌍[^1]);

    private static string? 속성이름(LabelObject 개체, string 칸) =>
        속성표.TryGetValue(개체.GetType(), out var 표) && 표.TryGetValue(칸, out var 이름) ? 이름 : null;

    private static object? 읽기(LabelObject 개체, string 칸) =>
        속성이름(개체, 칸) is string 이름 ? 개체.GetType().GetProperty(이름)!.GetValue(개체) : null;

    /// <summary>그 종류에 칸이 있으면 쓴다. 채움색을 주면 채움이 꺼져 있던 것도 켠다.</summary>
    private static void 쓰기(LabelObject 개체, string 칸, object 값)
    {
        if (속성이름(개체, 칸) is not string 이름) return;
        개체.GetType().GetProperty(이름)!.SetValue(개체, 값);
        if (칸 != "채움색") return;
        switch (개체)
        {
            case ShapeObject { 채움: "없음" } 도형: 도형.채움 = "단색"; break;
            case TableObject 표: 표.배경투명 = false; break;
            case PostalObject 우편: 우편.배경투명 = false; break;
        }
    }

    // 채움이 꺼진 개체는 채움색을 보이지 않는다
    private static bool 채움꺼짐(LabelObject 개체) =>
        개체 is ShapeObject { 채움: "없음" } or TableObject { 배경투명: true } or PostalObject { 배경투명: true };

    public static 서식값 서식읽기(LabelObject 개체) => new(
        읽기(개체, "글꼴") as string,
        읽기(개체, "글자크기") as double?,
        읽기(개체, "선두께") as double?,
        읽기(개체, "전경색") as string,
        채움꺼짐(개체) ? null : 읽기(개체, "채움색") as string);

    public static 글자스타일 글자스타일읽기(LabelObject 개체) =>
        new(읽기(개체, "굵게") is true, 읽기(개체, "기울임") is true, 읽기(개체, "밑줄") is true);

    /// <summary>선택이 없으면(null) 모두 false.</summary>
    public static 서식대상 서식대상읽기(LabelObject? 개체)
    {
        bool 있음(string 칸) => 개체 != null && 속성이름(개체, 칸) != null;
        return new(있음("글꼴"), 있음("글자크기"), 있음("굵게"), 있음("기울임"), 있음("밑줄"),
            있음("정렬"), 있음("전경색"), 있음("채움색"), 있음("선두께"));
    }

    /// <summary>
    /// 선택 개체를 맨앞으로·앞으로·뒤로·맨뒤로 옮긴다. 목록 뒤쪽이 위에 그려지고, 선택된 것끼리는 순서를 지킨다.
    /// </summary>
    public static void 순서바꾸기(List<LabelObject> 목록, ISet<LabelObject> 선택, string 방식)
    {
        bool 옮김(LabelObject 개체) => 선택.Contains(개체) && !개체.잠금여부;
        switch (방식)
        {
            case "맨앞으로" or "맨뒤로":
                var 옮길것 = 목록.Where(옮김).ToList();
                목록.RemoveAll(옮김);
                목록.InsertRange(방식 == "맨앞으로" ? 목록.Count : 0, 옮길것);
                break;
            // A selected object swaps with the unselected neighbour on the moving side; walking
            // against the direction lets a run of selected objects move together by one place.
            case "앞으로":
                for (int i = 목록.Count - 2; i >= 0; i--)
                    if (옮김(목록[i]) && !옮김(목록[i + 1])) (목록[i], 목록[i + 1]) = (목록[i + 1], 목록[i]);
                break;
            case "뒤로":
                for (int i = 1; i < 목록.Count; i++)
                    if (옮김(목록[i]) && !옮김(목록[i - 1])) (목록[i], 목록[i - 1]) = (목록[i - 1], 목록[i]);
                break;
        }
    }

    /// <summary>RibbonBar 서식변경(키, 값) — 글꼴, 글자크기(invariant 수), 글자색, 채움색("#RRGGBB"), 선두께("0.5 mm").</summary>
    public static void 서식적용(IReadOnlyList<LabelObject> 선택, string 키, string 값)
    {
        string 칸 = 키 == "글자색" ? "전경색" : 키;
        object? 새값 = 칸 switch
        {
            "글꼴" or "전경색" or "채움색" => 값,
            "글자크기" or "선두께" => double.TryParse(값.Replace("mm", "").Trim(), NumberStyles.Float,
                CultureInfo.InvariantCulture, out double 수) && 수 > 0 ? 수 : null,
            _ => null
        };
        if (새값 == null) return;
        foreach (var 개체 in 선택.Where(o => !o.잠금여부)) 쓰기(개체, 칸, 새값);
    }

    /// <summary>Home 탭 명령(굵게 … 잠금); 맡은 명령이면 true.</summary>
    public static bool 명령(string 태그, IReadOnlyList<LabelObject> 선택, double 작업너비, double 작업높이)
    {
        var 대상 = 선택.Where(o => !o.잠금여부).ToList();
        switch (태그)
        {
            case "잠금":
                bool 잠글까 = !선택.All(o => o.잠금여부);
                foreach (var 개체 in 선택) 개체.잠금여부 = 잠글까;
                break;
            case "굵게" or "기울임" or "밑줄":
                var 가진것 = 대상.Where(o => 속성이름(o, 태그) != null).ToList();
                bool 켤까 = !가진것.All(o => 읽기(o, 태그) is true);
                foreach (var 개체 in 가진것) 쓰기(개체, 태그, 켤까);
                break;
            // "글자왼쪽정렬" → "왼쪽", "글자가운데정렬" → "가운데", "글자오른쪽정렬" → "오른쪽"
            case "글자왼쪽정렬" or "글자가운데정렬" or "글자오른쪽정렬":
                foreach (var 개체 in 대상) 쓰기(개체, "정렬", 태그[2..^2]);
                break;
            case "왼쪽맞춤": 맞추기(대상, true, 0, 작업너비); break;
            case "가운데맞춤": 맞추기(대상, true, 0.5, 작업너비); break;
            case "오른쪽맞춤": 맞추기(대상, true, 1, 작업너비); break;
            case "위맞춤": 맞추기(대상, false, 0, 작업높이); break;
            case "중간맞춤": 맞추기(대상, false, 0.5, 작업높이); break;
            case "아래맞춤": 맞추기(대상, false, 1, 작업높이); break;
            case "가로간격": 간격고르기(대상, true); break;
            case "세로간격": 간격고르기(대상, false); break;
            case "회전":
                foreach (var 개체 in 대상) 개체.회전각 = 각도.정규화(개체.회전각 + 90);
                break;
            case "좌우뒤집기": 뒤집기(대상, true); break;
            case "상하뒤집기": 뒤집기(대상, false); break;
            default: return false;
        }
        return true;
    }

    private static double 위치(LabelObject 개체, bool 가로) => 가로 ? 개체.위치X : 개체.위치Y;
    private static double 길이(LabelObject 개체, bool 가로) => 가로 ? 개체.너비 : 개체.높이;
    private static void 옮기기(LabelObject 개체, bool 가로, double 값)
    {
        if (가로) 개체.위치X = 값; else 개체.위치Y = 값;
    }

    private static (double 시작, double 끝) 공통범위(List<LabelObject> 대상, bool 가로) =>
        (대상.Min(o => 위치(o, 가로)), 대상.Max(o => 위치(o, 가로) + 길이(o, 가로)));

    /// <summary>하나는 라벨 칸(0..칸길이)에, 여럿은 공통 상자에 맞춘다. 쪽: 0 시작, 0.5 가운데, 1 끝.</summary>
    private static void 맞추기(List<LabelObject> 대상, bool 가로, double 쪽, double 칸길이)
    {
        if (대상.Count == 0) return;
        var (시작, 끝) = 대상.Count == 1 ? (0.0, 칸길이) : 공통범위(대상, 가로);
        foreach (var 개체 in 대상) 옮기기(개체, 가로, 시작 + (끝 - 시작 - 길이(개체, 가로)) * 쪽);
    }

    /// <summary>셋 이상일 때 바깥 둘은 두고 이웃 사이 빈틈을 같게 한다.</summary>
    private static void 간격고르기(List<LabelObject> 대상, bool 가로)
    {
        if (대상.Count < 3) return;
        var 차례 = 대상.OrderBy(o => 위치(o, 가로)).ToList();
        double 빈틈 = (위치(차례[^1], 가로) + 길이(차례[^1], 가로) - 위치(차례[0], 가로)
            - 차례.Sum(o => 길이(o, 가로))) / (차례.Count - 1);
        double 자리 = 위치(차례[0], 가로);
        foreach (var 개체 in 차례)
        {
            옮기기(개체, 가로, 자리);
            자리 += 길이(개체, 가로) + 빈틈;
        }
    }

    /// <summary>
    /// 공통 상자 안에서 자리를 거울처럼 옮기고 회전각도 거울로 바꾼다. 개체 그림은 뒤집히지 않는다.
    /// 선은 (위치)→(위치+크기) 선분이라, 기울기만큼 더 돌려 선분 자체가 거울상이 되게 한다.
    /// </summary>
    private static void 뒤집기(List<LabelObject> 대상, bool 가로)
    {
        if (대상.Count == 0) return;
        var (시작, 끝) = 공통범위(대상, 가로);
        foreach (var 개체 in 대상)
        {
            옮기기(개체, 가로, 시작 + 끝 - 위치(개체, 가로) - 길이(개체, 가로));
            double 선기울기 = 개체 is LineObject ? Math.Atan2(개체.높이, 개체.너비) * 180 / Math.PI : 0;
            개체.회전각 = 각도.정규화(360 - 개체.회전각 - 2 * 선기울기);
        }
    }
}
