using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services
{
  // Crea los objetos de respuesta
  public class CommPointContextFactory
  {
    private readonly ILoggerService         _loggerService;
    private CommPointContext _context;

    //  CONSTRUCTOR  
    public CommPointContextFactory(ILoggerService loggerService)
    {
      this._loggerService = loggerService;
    }

    public CommPointContext Create(int TotalAttemps) 
    {
      int attemps = 1; // Intento
      
      _loggerService.AppendLine($"{{ Name: CreateContext, ");
      _loggerService.AppendLine($" TotalAttemps: '{TotalAttemps}', ");
      _loggerService.AppendLine($" Attemps: [ ");
      
      this.ProcessAttemps(attemps, TotalAttemps);

      _loggerService.AppendLine($"          ], ");      
      _loggerService.AppendLine($"}}, ");            
           
      return _context;
    }

    // Verificación de flujo
    private bool ProcessAttemps(int actualAttempt, int TotalAttemps)
    {
      _context = new CommPointContext(_loggerService);

      bool isSuccessOperation = (_context != null);

      _loggerService.AppendLine($"           {{ Attemp: '{ actualAttempt }', Result: {{ Result: '{ (isSuccessOperation ? "Success" : "Error") }' }} }}, ");

      if (++actualAttempt >= TotalAttemps)
        return isSuccessOperation;
      
      if (isSuccessOperation)
        return true;
      
      System.Threading.Thread.Sleep(2000);
      
      return this.ProcessAttemps(actualAttempt, TotalAttemps);
    }
  }
}
