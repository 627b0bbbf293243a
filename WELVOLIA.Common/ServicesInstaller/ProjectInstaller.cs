/*
 * Abstract installer base for a Windows service. The parameterless constructor builds a service
 * installer and a process installer, sets them to run under the NetworkService account with manual
 * start, and registers both in Installers. The service name given to the string constructor is
 * copied onto the service installer only in the BeforeInstall and BeforeUninstall handlers, just
 * before the install or uninstall action runs.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace WELVOLIA.Common.ServicesInstaller
{
  [RunInstaller(true)]
  public abstract class ProjectInstaller : System.Configuration.Install.Installer
  {
    #region Class Attributes

    /// <summary>
    /// Set only by the string constructor, so a subclass that chains only to the parameterless
    /// constructor leaves it null, and install and uninstall then run with a null ServiceName.
    /// </summary>
    private String serviceName;
    private ServiceInstaller serviceInstaller;
    private ServiceProcessInstaller processInstaller;

    #endregion

    #region Constructor

    /// <summary>
    /// This constructor builds both installers through the parameterless one and stores the name.
    /// </summary>
    public ProjectInstaller(String _serviceName) : this()
    {
      this.serviceName = _serviceName;
    }

    public ProjectInstaller()
    {
      this.processInstaller = new ServiceProcessInstaller();
      this.serviceInstaller = new ServiceInstaller();

      this.processInstaller.Account = ServiceAccount.NetworkService;
      this.serviceInstaller.StartType = ServiceStartMode.Manual;

      // The name is applied in these events and not here because this constructor runs through
      // this() before the string constructor's body has stored serviceName.
      this.BeforeInstall += new InstallEventHandler(this.BeforeInstallEventHandler);
      this.BeforeUninstall += new InstallEventHandler(this.BeforeUninstallEventHandler);
      
      this.Installers.Add(this.serviceInstaller);
      this.Installers.Add(this.processInstaller);
    }

    #endregion

    #region BeforeInstallEventHandler

    //------------------------------------------------------------------------------
    // PURPOSE: BeforeInstallEventHandler handler
    //
    //  PARAMS:
    //      - STANDARD
    //
    void BeforeInstallEventHandler(object sender, InstallEventArgs e)
    {
      this.serviceInstaller.ServiceName = this.serviceName;
    }

    #endregion

    #region BeforeUninstallEventHandler

    //------------------------------------------------------------------------------
    // PURPOSE: BeforeUninstallEventHandler handler
    //
    //  PARAMS:
    //      - STANDARD
    //
    void BeforeUninstallEventHandler(object sender, InstallEventArgs e)
    {
      this.serviceInstaller.ServiceName = this.serviceName;
    }

    #endregion
  }
}
