// Stand-in for System.ServiceProcess.ServiceController: the Windows service control manager is not
// on Linux, and Mono's ServiceController throws NotImplementedException there. It is compiled into the
// configuration program only when not building on Windows, and holds only what startService uses.
// It controls the service as mono-service runs it: the service named N is the process whose pid is
// in N.lock in the working folder. As with the service control manager, Stop only asks the service
// to stop, and Start refuses a service that has not stopped.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    internal enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    internal class ServiceController
    {
        public string ServiceName { get; set; }

        private int pid;

        private string LockFile
        {
            get { return ServiceName + ".lock"; }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                // mono-service removes the lock file as soon as it is told to stop, before its
                // process ends: until then the service is stop-pending. A process that has ended
                // but is not yet reaped (state Z in /proc) counts as stopped.
                ServiceControllerStatus status = ServiceControllerStatus.Running;
                try
                {
                    pid = int.Parse(File.ReadAllText(LockFile).Trim());
                }
                catch (Exception)
                {
                    status = ServiceControllerStatus.StopPending;
                }
                try
                {
                    string stat = File.ReadAllText("/proc/" + pid + "/stat");
                    if (stat.Substring(stat.LastIndexOf(')') + 2, 1) != "Z")
                        return status;
                }
                catch (Exception)
                {
                }
                return ServiceControllerStatus.Stopped;
            }
        }

        public void Stop()
        {
            Process.Start("kill", File.ReadAllText(LockFile).Trim()).WaitForExit();
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot start service " + ServiceName + ": it is not stopped.");
            string service = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileBackupRestoreService.exe");
            Process.Start("mono-service", "-l:" + LockFile + " \"" + service + "\"").WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The service did not reach " + desiredStatus + " in time.");
                Thread.Sleep(100);
            }
        }
    }
}
