/*
 * Defines the special label elements: barcode, QR code, serial number, text on a circle, image and
 * postal code. Each keeps its own content and styling fields. Each overrides 복제 to build a new
 * instance with those fields, the shared geometry and a fresh ID. A QR code stores earlier content
 * per value type, so switching back can restore it. A serial object can push its numbering rule
 * and styling onto another serial object.
 */
using System.Collections.Generic;

namespace DorvoVex.Models;

public class BarcodeObject : LabelObject
{
    public string 심볼로지 { get; set; } = "Code128";
    public string 값 { get; set; } = "ALBELIX";
    public string? 연결필드 { get; set; }
    public bool 문자표시 { get; set; } = true;
    public string 문자글꼴 { get; set; } = "맑은 고딕";
    public double 문자크기 { get; set; } = 8;
    public string 바코드색 { get; set; } = "#111111";
    public int 여백모듈 { get; set; } = 10;

    public override LabelObject 복제() => new BarcodeObject
    {
        심볼로지 = 심볼로지, 값 = 값, 연결필드 = 연결필드, 문자표시 = 문자표시, 문자글꼴 = 문자글꼴,
        문자크기 = 문자크기, 바코드색 = 바코드색, 여백모듈 = 여백모듈,
        개체ID = System.Guid.NewGuid().ToString("N"), 위치X = 위치X, 위치Y = 위치Y, 너비 = 너비, 높이 = 높이,
        회전각 = 회전각, 잠금여부 = 잠금여부
    };
}

public class QrObject : LabelObject
{
    public string 값종류 { get; set; } = "텍스트";
    public string 내용 { get; set; } = "";

    /// <summary>값 종류별로 보관해 둔 이전 내용.</summary>
    public Dictionary<string, string> 종류별내용 { get; set; } = new();

    /// <summary>값 종류를 바꿀 때 앞 종류의 내용을 보관하고 새 종류의 보관본을 꺼낸다.</summary>
    public void 값종류바꾸기(string 새종류)
    {
        // Picking the current type again does nothing, so the live content is not replaced by an
        // older stored copy.
        if (새종류 == 값종류)
        {
            return;
        }

        // The outgoing content is stored under the old type and overwrites any earlier copy held
        // for it.
        종류별내용[값종류] = 내용;
        // A type that was never stored starts with an empty string.
        내용 = 종류별내용.TryGetValue(새종류, out string? 보관됨) ? 보관됨 : "";
        // The restored entry is dropped, so the dictionary never holds the active type. Example:
        // type A with content "a", switch to B and back; the content is "a" again and only B's
        // empty entry remains.
        종류별내용.Remove(새종류);
        값종류 = 새종류;
    }
    public string 이름 { get; set; } = "";
    public string 전화 { get; set; } = "";
    public string 이메일 { get; set; } = "";
    public string 회사 { get; set; } = "";
    public string 오류정정 { get; set; } = "M";
    public string 색 { get; set; } = "#111111";
    public int 여백모듈 { get; set; } = 4;
    public string? 연결필드 { get; set; }

    public override LabelObject 복제() => new QrObject
    {
        값종류 = 값종류, 내용 = 내용, 연결필드 = 연결필드, 종류별내용 = new Dictionary<string, string>(종류별내용), 이름 = 이름,
        전화 = 전화, 이메일 = 이메일, 회사 = 회사, 오류정정 = 오류정정,
        색 = 색, 여백모듈 = 여백모듈, 개체ID = System.Guid.NewGuid().ToString("N"),
        위치X = 위치X, 위치Y = 위치Y, 너비 = 너비, 높이 = 높이, 회전각 = 회전각, 잠금여부 = 잠금여부
    };
}

public class SerialObject : LabelObject
{
    public long 시작값 { get; set; } = 1;
    public long 증가값 { get; set; } = 1;
    public int 자릿수 { get; set; } = 4;
    public string 형식패턴 { get; set; } = "{0}";
    public bool 앞자리0채우기 { get; set; }
    public string 묶음ID { get; set; } = "";
    public string 적용범위 { get; set; } = "전체 라벨";
    public int 반복횟수 { get; set; } = 1;
    /// <summary>0이면 끝이 없고, 0보다 크면 번호가 이 값을 넘을 때 시작값으로 돌아간다.</summary>
    public long 최대값 { get; set; }
    public string 글꼴 { get; set; } = "맑은 고딕";
    public double 글자크기 { get; set; } = 10;
    public bool 굵게 { get; set; }
    public string 색 { get; set; } = "#111111";
    public string 정렬 { get; set; } = "왼쪽";

    /// <summary>다른 일련번호 개체에 번호 규칙과 서식, 묶음을 옮긴다.</summary>
    public void 규칙옮기기(SerialObject 대상)
    {
        // Everything except position, size, rotation, lock and ID moves across, including 묶음ID, so
        // both objects end up with the same group value.
        대상.시작값 = 시작값;
        대상.증가값 = 증가값;
        대상.자릿수 = 자릿수;
        대상.앞자리0채우기 = 앞자리0채우기;
        대상.형식패턴 = 형식패턴;
        대상.반복횟수 = 반복횟수;
        대상.최대값 = 최대값;
        대상.적용범위 = 적용범위;
        대상.글꼴 = 글꼴;
        대상.글자크기 = 글자크기;
        대상.굵게 = 굵게;
        대상.정렬 = 정렬;
        대상.색 = 색;
        대상.묶음ID = 묶음ID;
    }

    /// <summary>
    /// Unlike 규칙옮기기, the copy also keeps position, size, rotation and lock, and it gets its own ID.
    /// </summary>
    public override LabelObject 복제() => new SerialObject
    {
        시작값 = 시작값, 증가값 = 증가값, 자릿수 = 자릿수, 앞자리0채우기 = 앞자리0채우기, 형식패턴 = 형식패턴,
        적용범위 = 적용범위, 묶음ID = 묶음ID, 반복횟수 = 반복횟수, 최대값 = 최대값, 글꼴 = 글꼴, 글자크기 = 글자크기,
        색 = 색, 굵게 = 굵게, 정렬 = 정렬,
        개체ID = System.Guid.NewGuid().ToString("N"), 위치X = 위치X, 위치Y = 위치Y, 너비 = 너비, 높이 = 높이,
        회전각 = 회전각, 잠금여부 = 잠금여부
    };
}

public class CircleTextObject : LabelObject
{
    public string 내용 { get; set; } = "세모네모";
    public string 경로 { get; set; } = "원";
    public double 반지름 { get; set; } = 24;
    public double 시작각 { get; set; } = 330;
    public string 진행방향 { get; set; } = "시계방향";
    public double 자간 { get; set; } = 4;
    public string 글꼴 { get; set; } = "맑은 고딕";
    public double 글자크기 { get; set; } = 10;
    public bool 굵게 { get; set; }
    public bool 기울임 { get; set; }
    public string 색 { get; set; } = "#111111";

    public override LabelObject 복제() => new CircleTextObject
    {
        내용 = 내용, 경로 = 경로, 반지름 = 반지름, 시작각 = 시작각, 진행방향 = 진행방향, 자간 = 자간,
        글꼴 = 글꼴, 글자크기 = 글자크기, 색 = 색, 굵게 = 굵게, 기울임 = 기울임,
        개체ID = System.Guid.NewGuid().ToString("N"), 위치X = 위치X, 위치Y = 위치Y, 너비 = 너비, 높이 = 높이,
        회전각 = 회전각, 잠금여부 = 잠금여부
    };
}

// 그림 개체 — 이미지 자료는 이미지데이터 문자열로 프로젝트 안에 담는다
public class ImageObject : LabelObject
{
    /// <summary>
    /// The image content is carried inside the project in this string rather than referenced by
    /// 원본파일명.
    /// </summary>
    public string 이미지데이터 { get; set; } = "";
    public string 원본파일명 { get; set; } = "";
    public string 맞춤 { get; set; } = "최적";
    public bool 비율유지 { get; set; } = true;
    public string 효과 { get; set; } = "컬러";
    public int 투명도 { get; set; } = 100;

    public override LabelObject 복제() => new ImageObject
    {
        이미지데이터 = 이미지데이터, 원본파일명 = 원본파일명, 맞춤 = 맞춤, 비율유지 = 비율유지,
        효과 = 효과, 투명도 = 투명도,
        개체ID = System.Guid.NewGuid().ToString("N"), 위치X = 위치X, 위치Y = 위치Y, 너비 = 너비, 높이 = 높이,
        회전각 = 회전각, 잠금여부 = 잠금여부
    };
}

// 우편번호 칸
public class PostalObject : LabelObject
{
    public string 우편번호 { get; set; } = "";
    public string 형식 { get; set; } = "5자리";
    public bool 바코드표시 { get; set; } = true;
    public bool 테두리표시 { get; set; } = true;
    public string 테두리색 { get; set; } = "#111111";
    /// <summary>
    /// The background colour is stored even while the background is transparent, so switching
    /// transparency off restores the earlier colour.
    /// </summary>
    public bool 배경투명 { get; set; } = true;
    public string 배경색 { get; set; } = "#FFFFFF";
    public bool 자리칸 { get; set; }
    public string 바코드색 { get; set; } = "#111111";
    public bool 숫자표시 { get; set; } = true;
    public string 글꼴 { get; set; } = "맑은 고딕";
    public double 글자크기 { get; set; } = 10;

    /// <summary>
    /// All twelve postal fields are copied, including the background pair and both display flags.
    /// </summary>
    public override LabelObject 복제() => new PostalObject
    {
        우편번호 = 우편번호, 형식 = 형식, 바코드표시 = 바코드표시, 테두리표시 = 테두리표시,
        테두리색 = 테두리색, 자리칸 = 자리칸, 배경투명 = 배경투명, 배경색 = 배경색, 바코드색 = 바코드색, 숫자표시 = 숫자표시,
        글꼴 = 글꼴, 글자크기 = 글자크기,
        개체ID = System.Guid.NewGuid().ToString("N"), 위치X = 위치X, 위치Y = 위치Y, 너비 = 너비, 높이 = 높이,
        회전각 = 회전각, 잠금여부 = 잠금여부
    };
}
