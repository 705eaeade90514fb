using System.Configuration.Install;
using System.ServiceProcess;

namespace WakeUpMqttBrokerReceiver
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// public constructor.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
            // Start the service right after installation, so it runs without waiting for a reboot;
            // StartType Automatic only covers later boots.
            AfterInstall += new InstallEventHandler(ProjectInstaller_AfterInstall);
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
        }

        private void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // The constructor never returns null, so the check does not guard anything; Start
            // throws if the service is missing or already running. The controller is disposed
            // to free its service manager handle.
            using (ServiceController sc = new ServiceController(serviceInstaller1.ServiceName))
                if (sc != null)
                    sc.Start();
        }
    }
}
