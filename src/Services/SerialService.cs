using DorvoVex.Models;

namespace DorvoVex.Services;

// SKELETON (issue 5): to be written for real.
public static class SerialService
{
    public static long 값계산(SerialObject 개체, int 순번) => throw new NotImplementedException();
    public static string 번호만들기(SerialObject 개체, int 순번) => throw new NotImplementedException();
    public static int 순번계산(string 적용범위, 출력문맥 문맥) => throw new NotImplementedException();
}
