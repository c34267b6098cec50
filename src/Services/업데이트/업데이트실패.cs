namespace DorvoVex.Services.업데이트;

/// <summary>업데이트를 받거나 확인하다 멈춘 이유를 사용자에게 보일 글로 담는다.</summary>
public sealed class 업데이트실패 : Exception
{
    /// <summary>
    /// The message is shown to the user as it stands.
    /// </summary>
    public 업데이트실패(string 이유) : base(이유)
    {
    }
}
