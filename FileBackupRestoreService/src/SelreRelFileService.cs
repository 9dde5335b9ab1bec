using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

namespace FileBackupRestoreService
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new ServiceBase[] {
                new SelreRelFileService()
            });
        }
    }

    public class SelreRelFileService : ServiceBase
    {
        private IContainer components;

        /// <summary>
        /// Defaults used when the settings file is missing or unreadable.
        /// </summary>
        private int serverSocketPort = 8888;

        private string mRootPath = "";

        private TcpListener server;

        private Thread serverThread;

        private string FILESERVICE_CONFIG_FILE_PATH = "C:\\SelreRel\\GarveTra\\ValriNix.cfg";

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
            ServiceName = "SelreRelFileService";
        }

        public SelreRelFileService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            startServer();
        }

        private void startServer()
        {
            readConfigFile();
            // This constructor listens on all local IPv4 addresses. The listener starts on the
            // accept thread, so a bind failure stops the service instead of failing OnStart.
            server = new TcpListener(serverSocketPort);
            serverThread = new Thread(startAcceptClient);
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        private void startAcceptClient()
        {
            try
            {
                server.Start();
                while (true)
                {
                    // Each client gets its own BackupTask thread. The loop ends only through an
                    // exception, which stops the listener and the service.
                    new BackupTask(server.AcceptTcpClient(), mRootPath);
                }
            }
            catch (Exception)
            {
                server.Stop();
                Stop();
            }
        }

        private void readConfigFile()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(FILESERVICE_CONFIG_FILE_PATH);
                foreach (XmlNode valuesNode in doc.GetElementsByTagName("values"))
                {
                    mRootPath = valuesNode.Attributes["RootPath"].Value;
                    // The last "values" element wins. If PortNo fails to parse, the new RootPath
                    // is kept and the port stays at its default.
                    serverSocketPort = int.Parse(valuesNode.Attributes["PortNo"].Value);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
