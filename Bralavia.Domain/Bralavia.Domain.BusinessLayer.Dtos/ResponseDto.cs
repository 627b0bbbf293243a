using System;

namespace Bralavia.Domain.BusinessLayer.Dtos
{
  // ResponseDto: the answer of a business layer call: whether it succeeded, the data it gives back and
  // the error message when it failed.
  public class ResponseDto<T>
  {
    public Boolean Success { get; set; }
    public T DataOut { get; set; }
    public String Message { get; set; }
  } // ResponseDto
}
