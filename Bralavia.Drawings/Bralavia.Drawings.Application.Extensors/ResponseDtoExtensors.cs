using Bralavia.Drawings.Application.CoreFramework;

namespace Bralavia.Drawings.Application.Extensors
{
  // ResponseDtoExtensors: fills a draw engine answer as a success with its data or as a failure with its message.
  public static class ResponseDtoExtensors
  {
    public static ResponseDto<T> Ok<T>(this ResponseDto<T> Response, T DataOut)
    {
      Response.Success = true;
      Response.DataOut = DataOut;
      Response.Message = null;

      return Response;
    } // Ok

    public static ResponseDto<T> Fail<T>(this ResponseDto<T> Response, string Message)
    {
      Response.Success = false;
      Response.Message = Message;

      return Response;
    } // Fail
  } // ResponseDtoExtensors
}
