/*
 * Registers the backup service with Windows at install time, running as LocalSystem and starting
 * automatically, with its name, title and description taken from shared constants.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace PgBackuperService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.processInstaller = new System.ServiceProcess.ServiceProcessInstaller();

            // Service Account Information
            this.processInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.processInstaller.Username = null;
            this.processInstaller.Password = null;

            // Service Information
            this.serviceInstaller.ServiceName = ServiceNames.BackupServiceName;
            this.serviceInstaller.DisplayName = PgBackuperCore.AppInfo.ServiceTitleWithVersion;
            this.serviceInstaller.Description = BackupServiceInstallerMessages.ServiceDescription;
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            // Add installers to collection
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.processInstaller,
                this.serviceInstaller});
        }
    }
}
