using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace SuchtmittelnachweisService
{
    /// <summary>
    /// Installer run by /install and /uninstall (ManagedInstallerClass): registers the service as
    /// LocalSystem (/LOCAL=TRUE) or under /username and /password.
    /// </summary>
    [RunInstaller(true)]
    public class SVCInstaller : Installer
    {
        private readonly ServiceProcessInstaller _processInstaller = new ServiceProcessInstaller();
        private readonly ServiceInstaller _serviceInstaller = new ServiceInstaller();

        public SVCInstaller()
        {
            _processInstaller.Account = ServiceAccount.User;
            _serviceInstaller.ServiceName = Consts.SERVICE_NAME;
            _serviceInstaller.DisplayName = Consts.DISPLAYNAME;
            _serviceInstaller.Description = Consts.SERVICEDESCRIPTION;
            _serviceInstaller.StartType = ServiceStartMode.Automatic;
            Installers.Add(_processInstaller);
            Installers.Add(_serviceInstaller);
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            if (Context.Parameters.ContainsKey("LOCAL"))
            {
                _processInstaller.Account = ServiceAccount.LocalSystem;
            }
            else
            {
                _processInstaller.Username = Context.Parameters["username"];
                _processInstaller.Password = Context.Parameters["password"];
            }
            base.OnBeforeInstall(savedState);
        }

        /// <summary>
        /// Automatic (delayed) start, and on a machine with the local SQL Server instance a
        /// dependency on it, so the service starts after the database.
        /// </summary>
        public static void SetStartupTypeAndDependencies()
        {
            string args = "config " + Consts.SERVICE_NAME + " start= delayed-auto";
            if (ServiceController.GetServices().Any(n => n.ServiceName == Consts.SQLSERVER_SERVICE_NAME))
                args += " depend= " + Consts.SQLSERVER_SERVICE_NAME;
            Logging.TryWriteMessage("SetStartupTypeAndDependencies", Helper.StartProcessReturnStdOut("sc", args, 30000));
        }

        /// <summary>
        /// Creates the event log source of QUAVABEXEventlog; false when it exists already.
        /// </summary>
        public static bool RegisterEventlogSource()
        {
            if (EventLog.SourceExists(Consts.EventLogSourceOwn))
                return false;
            EventLog.CreateEventSource(Consts.EventLogSourceOwn, "Application");
            return true;
        }
    }
}
