/*
 * Base installer for a Windows service that runs under the Network Service account and starts
 * manually. The service takes its name from the string a derived class passes to the constructor,
 * and that name is applied to the installer just before install and uninstall.
 */
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;

namespace WELVOLIA.Common.ServicesInstaller
{
    [RunInstaller(true)]
    public abstract class ProjectInstaller : Installer
    {
        private string serviceName;

        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;

        /// <summary>
        /// serviceName is assigned only after this() has built the installers, so that constructor
        /// cannot yet put the name on serviceInstaller.
        /// </summary>
        public ProjectInstaller(string _serviceName) : this()
        {
            serviceName = _serviceName;
        }
        public ProjectInstaller()
        {
            processInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            processInstaller.Account = ServiceAccount.NetworkService;
            serviceInstaller.StartType = ServiceStartMode.Manual;

            this.BeforeInstall += new InstallEventHandler(this.BeforeInstallEventHandler);
            this.BeforeUninstall += new InstallEventHandler(this.BeforeUninstallEventHandler);

            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);
        }

        /// <summary>
        /// Copies serviceName onto the installer when installation begins, by which time the
        /// derived constructor has run. Uninstall repeats this so it looks up the service under the
        /// same name.
        /// </summary>
        private void BeforeInstallEventHandler(object sender, InstallEventArgs e)
        {
            serviceInstaller.ServiceName = serviceName;
        }

        private void BeforeUninstallEventHandler(object sender, InstallEventArgs e)
        {
            serviceInstaller.ServiceName = serviceName;
        }
    }
}
