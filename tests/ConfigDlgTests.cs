/*
 * Checks the configuration dialog against the service: the dialog must show the saved settings,
 * and what its Apply steps save must be what the service reads back. Each test first takes a new
 * working folder from Run.Folder, with or without a settings file, and reaches private members
 * through Run.Call and Run.Field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FileBackupRestoreConfiguration;
using FileBackupRestoreService;
using Xunit;

namespace FileBackupRestore.Tests
{
    public class ConfigDlgTests
    {
        [Fact]
        public void Open_ShowsSavedRootPathPortAndVersion()
        {
            Run.Folder("/srv/backups", 9123);
            using (FileBackupRestoreConfigDlg dlg = new FileBackupRestoreConfigDlg())
            {
                Assert.Equal("/srv/backups", dlg.Controls["txtBoxRootPath"].Text);
                Assert.Equal("9123", dlg.Controls["txtBoxIntPort"].Text);
                Assert.Equal("Ver:" + typeof(FileBackupRestoreConfigDlg).Assembly.GetName().Version, dlg.Controls["labelVersion"].Text);
            }
        }

        // Apply ends with Environment.Exit, so this runs what it runs before that.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Apply_SavesRootPathAndPortForTheService(bool settingsFileExists)
        {
            // With false the working folder has no settings file, so saveSettings2ConfigXMLFile
            // must create one.
            if (settingsFileExists)
                Run.Folder("/srv/old", 8888);
            else
                Run.Folder();
            using (FileBackupRestoreConfigDlg dlg = new FileBackupRestoreConfigDlg())
            {
                dlg.Controls["txtBoxRootPath"].Text = "/srv/new";
                dlg.Controls["txtBoxIntPort"].Text = "9124";
                Assert.True((bool)Run.Call(dlg, "validateControls"));
                Run.Call(dlg, "saveSettings2ConfigXMLFile");
            }
            // A new service object reading from the same working folder shows that the dialog's
            // writer and the service's reader agree on file and format.
            SelreRelFileService service = new SelreRelFileService();
            Run.Call(service, "readConfigFile");
            Assert.Equal("/srv/new", Run.Field(service, "mRootPath"));
            Assert.Equal(9124, Run.Field(service, "serverSocketPort"));
        }

        // Apply's restart of the running service RenteTo, as mono-service runs it.
        [Fact]
        public void Apply_RestartsTheRunningServiceOnTheNewPort()
        {
            int newPort = Run.FreePort();
            // The root is the temp folder, which exists, and the old port is another free port;
            // mono-service inherits this working folder, so RenteTo.lock is created here.
            Run.Folder(Path.GetTempPath(), Run.FreePort());
            Process.Start("mono-service", "-l:RenteTo.lock \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileBackupRestoreService.exe") + "\"").WaitForExit();
            try
            {
                using (FileBackupRestoreConfigDlg dlg = new FileBackupRestoreConfigDlg())
                {
                    Run.Connect(int.Parse(dlg.Controls["txtBoxIntPort"].Text)).Close();
                    dlg.Controls["txtBoxIntPort"].Text = newPort.ToString();
                    Assert.True((bool)Run.Call(dlg, "validateControls"));
                    Run.Call(dlg, "saveSettings2ConfigXMLFile");
                    // The background thread lets a hanging restart fail the Join after 60 seconds
                    // instead of blocking the run, and it cannot keep the process alive.
                    Thread restart = new Thread(() => Run.Call(dlg, "startService")) { IsBackground = true };
                    restart.Start();
                    Assert.True(restart.Join(TimeSpan.FromSeconds(60)), "the restart did not end");
                }
                Assert.True(Run.Connect(newPort).CanWrite);
            }
            finally
            {
                // Kills the service by the pid in its lock file whether the test passed or not, so
                // no service keeps a port.
                if (File.Exists("RenteTo.lock"))
                    Process.Start("kill", File.ReadAllText("RenteTo.lock")).WaitForExit();
            }
        }
    }
}
