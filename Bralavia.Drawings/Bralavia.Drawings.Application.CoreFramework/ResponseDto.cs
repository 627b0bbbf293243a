namespace Bralavia.Drawings.Application.CoreFramework
{
  // ResponseDto: the answer of a draw engine call: whether it succeeded, its data and the error message.
  public class ResponseDto<T>
  {
    public bool Success { get; set; }
    public T DataOut { get; set; }
    public string Message { get; set; }
  } // ResponseDto
}
