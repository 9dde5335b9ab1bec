using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace FileBackupRestoreService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;

        private ServiceProcessInstaller serviceProcessInstaller1;

        private ServiceInstaller RenteTo;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            RenteTo = new ServiceInstaller();
            serviceProcessInstaller1.Account = ServiceAccount.LocalService;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;
            RenteTo.DisplayName = "RenteTo";
            RenteTo.ServiceName = "RenteTo";
            RenteTo.StartType = ServiceStartMode.Automatic;
            Installers.AddRange(new Installer[] {
                serviceProcessInstaller1,
                RenteTo
            });
        }
    }
}
