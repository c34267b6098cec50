namespace DorvoVex.Services.업데이트;

// SKELETON (issue 8): to be written for real.
public record 업데이트정보(string 버전, string 받을주소, long 크기, string 해시);
