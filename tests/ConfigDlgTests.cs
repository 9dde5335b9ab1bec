using System.IO;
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
            SelreRelFileService service = new SelreRelFileService();
            Run.Call(service, "readConfigFile");
            Assert.Equal("/srv/new", Run.Field(service, "mRootPath"));
            Assert.Equal(9124, Run.Field(service, "serverSocketPort"));
        }
    }
}
