// Stand-in for System.ServiceProcess.ServiceController: the Windows service control manager is not
// on Linux, and Mono's ServiceController throws NotImplementedException there. It is compiled into the
// configuration program only when not building on Windows, and holds only what startService uses.
// It controls the service as mono-service runs it: the service named N is the process whose pid is
// in N.lock in the working folder.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    internal enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    internal class ServiceController
    {
        public string ServiceName { get; set; }

        private string LockFile
        {
            get { return ServiceName + ".lock"; }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                try
                {
                    Process.GetProcessById(int.Parse(File.ReadAllText(LockFile).Trim()));
                    return ServiceControllerStatus.Running;
                }
                catch (Exception)
                {
                    return ServiceControllerStatus.Stopped;
                }
            }
        }

        public void Stop()
        {
            Process.Start("kill", File.ReadAllText(LockFile).Trim()).WaitForExit();
            WaitForStatus(ServiceControllerStatus.Stopped);
        }

        public void Start()
        {
            string service = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileBackupRestoreService.exe");
            Process.Start("mono-service", "-l:" + LockFile + " \"" + service + "\"").WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(100);
        }
    }
}
