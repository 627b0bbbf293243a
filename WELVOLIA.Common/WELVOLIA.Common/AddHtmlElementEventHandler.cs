// AddHtmlElementEventHandler: the parameterless callback HtmlPrinter queues on its form's message loop
// (adding the next voucher, or stopping).
namespace WELVOLIA.Common
{
  public delegate void AddHtmlElementEventHandler();
}
