/*
 * Installer that installation tools such as InstallUtil find through RunInstaller(true); its
 * constructor only calls InitializeComponent.
 */
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;

namespace AriesService
{
    [RunInstaller(true)]
    public partial class MainServiceInstaller : Installer
    {
        public MainServiceInstaller()
        {
            InitializeComponent();
        }
    }
}
