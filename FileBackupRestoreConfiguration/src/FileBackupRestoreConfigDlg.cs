/*
 * Shows a dialog for editing a root folder path and a service port, reading them from and writing
 * them to an XML config file whose "values" element holds RootPath and PortNo attributes. On
 * construction the form fills its text boxes from the file if it exists. Apply validates the
 * entered values, writes them back (creating the file first if needed), then restarts the RenteTo
 * Windows service and ends the process. Cancel ends the process without saving.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Reflection;
using System.ServiceProcess;

namespace FileBackupRestoreConfiguration
{
    public partial class FileBackupRestoreConfigDlg : Form
    {
        /// <summary>
        /// Both the load and save paths read and write this one file.
        /// </summary>
        private string FILESERVICE_CONFIG_FILE_PATH = @"C:\SelreRel\GarveTra\ValriNix.cfg";
        string strSelectedRootFolder;
        /// <summary>
        /// Filled only by validateControls, then read by Apply_Click and
        /// saveSettings2ConfigXMLFile, so validation must run before either of them.
        /// </summary>
        string strPortNo;
        /// <summary>
        /// The port as loaded from the file. It stays null when no file exists, so the first Apply
        /// always shows the port warning.
        /// </summary>
        string prevPortNo;
        
        public FileBackupRestoreConfigDlg()
        {
            InitializeComponent();
            // Runs before the Load event, so values from the file replace the designer defaults
            // "D:\BackUpFolder" and "8888".
            loadServiceConfigSettings();
        }

        private void loadServiceConfigSettings()
        {
            this.Visible = true;
          
            if (File.Exists(FILESERVICE_CONFIG_FILE_PATH))
            {
                loadSettingsFromXMLConfigFile();
            }
        }

        private void loadSettingsFromXMLConfigFile()
        {
            
            XmlTextReader DocumentXmlReader = new XmlTextReader(FILESERVICE_CONFIG_FILE_PATH);
            // With no resolver, external entities or DTDs referenced by the file are not fetched.
            DocumentXmlReader.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(FILESERVICE_CONFIG_FILE_PATH);
            XmlNodeList configValuesList = doc.GetElementsByTagName("values");

            // For every node the reader reads, all "values" elements are applied again. The boxes
            // end up holding the attributes of the last "values" element, and each one is expected
            // to carry both RootPath and PortNo.
            while (DocumentXmlReader.Read())
            {
                foreach (XmlNode configValue in configValuesList)
                {
                    // Get RootPath Folder
                    txtBoxRootPath.Text = configValue.Attributes["RootPath"].Value; 
                   // Get PortNo
                    txtBoxIntPort.Text = configValue.Attributes["PortNo"].Value; 
                }
            }
            // Saved after loading so Apply_Click can tell whether the user changed the port.
            prevPortNo = txtBoxIntPort.Text;
            DocumentXmlReader.Close();
        }

        /// <summary>
        /// Function to handle the Browse Root Path Button Click.
        /// Prompts a FolderBrowserDialog to the user to select the Root Path.
        /// </summary>
       
        private void BrowseRootPath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fBrowserDlg = new FolderBrowserDialog();
          
            if (fBrowserDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                strSelectedRootFolder = fBrowserDlg.SelectedPath;
                txtBoxRootPath.Text = fBrowserDlg.SelectedPath;
            }
            else
            {
                // validateControls re-reads this field from the text box, so on cancel Apply still
                // uses whatever the box shows.
                strSelectedRootFolder = string.Empty;
                return;
            }
        }

        /// <summary>
        /// Function to handle the Apply Button Click.
        /// Get the port number and root folder data
        /// Save the data to settings (XML cfg file)
        /// Close the dialog
        /// </summary>
      
        private void Apply_Click(object sender, EventArgs e)
        {
            if (!validateControls())
                return;

            DialogResult result = MessageBox.Show("Do you really want to continue ?", " ", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                
                // strPortNo was just refreshed by validateControls. For example, a file port of
                // 8888 and an entered 9000 trigger the warning.
                if (prevPortNo != strPortNo)
                {
                    System.Windows.Forms.MessageBox.Show(" Make sure that The newly entered port number "+strPortNo+" is configured at the client");
                }
                // The file is saved before the restart, so it already holds the new values when
                // the service starts.
                saveSettings2ConfigXMLFile();
                startService();
                Close();
                // Ends the whole process after the form closes, even if the service restart
                // reported an error.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Validates validity of the entered port no and root path. Displays prompts if it is not valid 
        /// and returns true only if both the controls contain valid data. Return false otherwise.
        /// </summary>
        private bool validateControls()
        {
            bool bValid = false;
            strSelectedRootFolder = txtBoxRootPath.Text;
            strPortNo = txtBoxIntPort.Text;

            // Validate Root Folder
            if (strSelectedRootFolder == null || strSelectedRootFolder.Equals(""))
            {
                MessageBox.Show("Please select Root Folder path");
                return bValid;
            }
            
            // Validate Port Number
            if (strPortNo == null || strPortNo.Equals(""))
            {
                MessageBox.Show("Please enter Port Number");
                return bValid;
            }

            // Both strings were already checked above, so this always sets bValid to true.
            if ((strSelectedRootFolder != null) && (strPortNo != null))
                bValid = true;


            int port;
            bool success;
            success = Int32.TryParse(strPortNo, out port);
            // Rejects non-numeric text ("abc"), zero, negatives and values above 65535 ("70000"
            // parses but fails the range check).
            if ((success == false) || (port > 65535) || (port < 1) )
            {
                MessageBox.Show("Enter an integer for the Port Number (1 to 65535)");
                // Clears the box so the user has to type a new port.
                this.txtBoxIntPort.Text = null;
                return false;
            }
            return bValid;
        }

        private void saveSettings2ConfigXMLFile()
        {
            if (!File.Exists(FILESERVICE_CONFIG_FILE_PATH))
            {
                // Creates a skeleton with empty attributes, so the lookup below always finds a
                // "values" element with both attributes to overwrite.
                createConfigFile();
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(FILESERVICE_CONFIG_FILE_PATH);
            XmlNodeList configValuesList = doc.GetElementsByTagName("values");
            foreach (XmlNode configValue in configValuesList)
            {
                // Every "values" element gets the same two validated values.
                configValue.Attributes["RootPath"].Value = strSelectedRootFolder;
                configValue.Attributes["PortNo"].Value = strPortNo;
            }
            
            doc.Save(FILESERVICE_CONFIG_FILE_PATH);
        }
        private void startService()
        {
            try
            {
                ServiceController myServiceController = new ServiceController();
                myServiceController.ServiceName = "RenteTo";

                // check the status of the service. If it's started,stop it and start it again
                if ((myServiceController.Status.Equals(ServiceControllerStatus.ContinuePending))
                        || (myServiceController.Status.Equals(ServiceControllerStatus.Paused))
                        || (myServiceController.Status.Equals(ServiceControllerStatus.PausePending))
                        || (myServiceController.Status.Equals(ServiceControllerStatus.Running))
                        || (myServiceController.Status.Equals(ServiceControllerStatus.StartPending)))
                {
                    myServiceController.Stop();
                    myServiceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
                myServiceController.Start();
                // A service that does not report Running in time ends the wait with an exception.
                myServiceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            }
            catch (Exception serviceException)
            {
                // Any failure to stop or start is shown here; Apply then still goes on to close and
                // exit, with the settings already saved.
                string errMsg = serviceException.Message;
                MessageBox.Show("The service RenteTo could not be restarted: " + errMsg);
            }
        }

        private void createConfigFile()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode;
            // The declaration is followed by a single root element. "values" is both the root and
            // the element that the load and save code search for.
            docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);
            XmlElement root = doc.CreateElement(string.Empty, "values", string.Empty);
            doc.AppendChild(root);
            
            XmlAttribute attrFolder = doc.CreateAttribute("RootPath");
            attrFolder.Value = "";
            root.Attributes.Append(attrFolder);

            XmlAttribute attrPortNo = doc.CreateAttribute("PortNo");
            attrPortNo.Value = "";
            root.Attributes.Append(attrPortNo);
            
            doc.Save(FILESERVICE_CONFIG_FILE_PATH);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
          
            Close();
            // Like Apply, this exits the process instead of only closing the form.
            Environment.Exit(0);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                string strVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                labelVersion.Text = "Ver:" + strVersion;
            }
 	        catch (System.Exception)
            {
            }
        }
    }

    
}
