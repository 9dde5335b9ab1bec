/*
 * Drives the backup service over TCP as a client would and checks what it stores and sends back.
 * Run holds helpers shared with the dialog tests: a new working folder with the settings file, a
 * free port, a retrying connect and reflection on private members. Each test starts a service
 * through StartService and then speaks the framed protocol through Send and Receive. Backup
 * uploads the tree built by MakeTree, and AssertSameTree checks results against it. The working
 * folder is process-wide, so test parallelization is off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FileBackupRestoreService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileBackupRestore.Tests
{
    static class Run
    {
        public const string SettingsFile = "C:\\SelreRel\\GarveTra\\ValriNix.cfg";

        // A new working folder, holding the settings file when rootPath is given; returns the folder.
        public static string Folder(string rootPath = null, int port = 0)
        {
            string dir = Path.Combine(Path.GetTempPath(), "fbr_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Relative paths, the settings file among them, now resolve against this new folder,
            // for the tests and for service code in the same process.
            Directory.SetCurrentDirectory(dir);
            if (rootPath != null)
                File.WriteAllText(SettingsFile, "<values RootPath=\"" + rootPath + "\" PortNo=\"" + port + "\" />");
            return dir;
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system pick an unused port; the listener stops at once so
            // the service can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public static NetworkStream Connect(int port)
        {
            // 51 attempts 100 ms apart, about five seconds, for a service not yet listening; the
            // last failure is rethrown.
            for (int i = 0; ; i++)
            {
                try { return new TcpClient("127.0.0.1", port).GetStream(); }
                catch (SocketException) { if (i == 50) throw; Thread.Sleep(100); }
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            // A wrong name yields null and so a NullReferenceException; exceptions from the method
            // arrive wrapped in TargetInvocationException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static object Field(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }

    public class ServiceTests
    {
        static readonly string[] Dirs = { "sub", "sub/deep" };
        static readonly string[] Files = { "a.txt", "sub/b.bin", "sub/deep/empty.txt" };

        string root;
        int port;

        // Writes the settings file and starts the service as mono-service does, through OnStart.
        // rootSuffix is written after the root folder in the settings file (a trailing separator).
        void StartService(string rootSuffix = "")
        {
            // The first Folder call only gives root a unique parent; the second makes another
            // folder current and writes the settings there.
            port = Run.FreePort();
            root = Path.Combine(Run.Folder(), "bk");
            Run.Folder(root + rootSuffix, port);
            Directory.CreateDirectory(root);
            Run.Call(new SelreRelFileService(), "OnStart", new object[] { new string[0] });
        }

        NetworkStream Connect()
        {
            return Run.Connect(port);
        }

        static void Send(NetworkStream s, string cmd)
        {
            // A frame is "2", a three-digit length of the whole frame, then the body. For
            // CMD_FAILED the body "+++CMD_FAILED+++3" has 17 characters, so the length is 21 and
            // the frame "2021+++CMD_FAILED+++3". Characters equal bytes only for ASCII commands.
            string body = "+++" + cmd + "+++3";
            byte[] packet = Encoding.UTF8.GetBytes("2" + (body.Length + 4).ToString("D3") + body);
            s.Write(packet, 0, packet.Length);
        }

        static byte[] ReadExactly(NetworkStream s, int count)
        {
            byte[] buffer = new byte[count];
            // Read may return fewer bytes than asked, so the loop continues until count; 0 means
            // the peer closed.
            for (int n = 0, offset = 0; offset < count; offset += n)
                Assert.True((n = s.Read(buffer, offset, count - offset)) > 0, "stream ended early");
            return buffer;
        }

        static string[] Receive(NetworkStream s)
        {
            // The three digits after the first byte give the frame length, so length − 4 bytes
            // remain. The body opens with "+++", so split element 0 is empty, the command is
            // element 1 and its arguments follow.
            int length = int.Parse(Encoding.UTF8.GetString(ReadExactly(s, 4), 1, 3));
            return Encoding.UTF8.GetString(ReadExactly(s, length - 4)).Split(new[] { "+++" }, StringSplitOptions.None);
        }

        static string MakeTree(string dir)
        {
            foreach (string d in Dirs)
                Directory.CreateDirectory(Path.Combine(dir, d));
            File.WriteAllText(Path.Combine(dir, Files[0]), "hello\n");
            // The fixed seed gives the same 12000 bytes each run; the empty file covers a
            // zero-length transfer.
            byte[] big = new byte[12000];
            new Random(7).NextBytes(big);
            File.WriteAllBytes(Path.Combine(dir, Files[1]), big);
            File.WriteAllBytes(Path.Combine(dir, Files[2]), new byte[0]);
            return dir;
        }

        static void AssertSameTree(string expected, string actual)
        {
            // Entries are compared by their paths after the folder, sorted so enumeration order
            // does not matter; contents are then compared byte for byte.
            Func<string, string[]> list = d => Directory.GetFileSystemEntries(d, "*", SearchOption.AllDirectories)
                .Select(p => p.Substring(d.Length)).OrderBy(p => p).ToArray();
            Assert.Equal(list(expected), list(actual));
            foreach (string f in Files)
                Assert.Equal(File.ReadAllBytes(Path.Combine(expected, f)), File.ReadAllBytes(Path.Combine(actual, f)));
        }

        // Backs up the tree in source as folder HLProj, serial SN42, as a client does; returns the backup folder.
        string Backup(string source)
        {
            NetworkStream s = Connect();
            Send(s, "CMD_BACKUP+++SN42+++HLProj");
            Assert.Equal("CMD_SUCCESS", Receive(s)[1]);
            foreach (string d in new[] { "" }.Concat(Dirs.Select(d => "/" + d)))
            {
                Send(s, "CMD_CREATE_DIRECTORY+++HLProj" + d);
                Assert.Equal("CMD_SUCCESS", Receive(s)[1]);
            }
            foreach (string f in Files)
            {
                byte[] data = File.ReadAllBytes(Path.Combine(source, f));
                Send(s, "CMD_CREATE_FILE+++HLProj/" + f + "+++" + data.Length);
                Assert.Equal("CMD_SUCCESS", Receive(s)[1]);
                // The raw file bytes follow the success reply unframed, and the service confirms
                // with CMD_CLOSE_FILE.
                s.Write(data, 0, data.Length);
                Assert.Equal("CMD_CLOSE_FILE", Receive(s)[1]);
            }
            Send(s, "CMD_BACKUP_COMPLETED");
            // CMD_BACKUP_COMPLETED gets no reply: the service closes the connection, so Read
            // returns 0.
            Assert.Equal(0, s.Read(new byte[1], 0, 1));
            // Single demands exactly one folder under root, so an HLProj folder that existed
            // before must be gone after the backup.
            return Directory.GetDirectories(root).Single();
        }

        [Fact]
        public void Start_ListensOnThePortOfTheSettingsFile()
        {
            StartService();
            Assert.True(Connect().CanWrite);
        }

        [Fact]
        public void Backup_StoresTheTreeUnderRootAsFolderSerialAndDate()
        {
            StartService();
            string source = MakeTree(Path.Combine(Run.Folder(), "HLProj"));
            // The stale HLProj folder must neither survive beside the backup nor leave stale.txt
            // in it.
            Directory.CreateDirectory(Path.Combine(root, "HLProj"));
            File.WriteAllText(Path.Combine(root, "HLProj", "stale.txt"), "old");

            string backup = Backup(source);

            // Folder, serial and stamp joined by underscores: three letters with an uppercase
            // first, two digits, four digits, six digits.
            Assert.Matches(new Regex("^HLProj_SN42_[A-Z][a-z]{2}[0-9]{2}_[0-9]{4}_[0-9]{6}$"), Path.GetFileName(backup));
            AssertSameTree(source, backup);
        }

        [Theory]
        [InlineData("CMD_CREATE_DIRECTORY+++../outside")]
        [InlineData("CMD_CREATE_FILE+++../outside+++3")]
        public void Backup_PathOutsideTheRootIsRefused(string command)
        {
            StartService();
            NetworkStream s = Connect();
            Send(s, command);
            // This refusal comes as the bare 10 bytes of CMD_FAILED, not as a frame, so Receive
            // cannot read it.
            Assert.Equal("CMD_FAILED", Encoding.UTF8.GetString(ReadExactly(s, 10)));
            Assert.False(File.Exists(Path.Combine(root, "..", "outside")) || Directory.Exists(Path.Combine(root, "..", "outside")));
        }

        // Also with a separator after the root folder in the settings file. A file the client
        // refuses fails the restore, even when later files go through.
        [Theory]
        [InlineData("", false)]
        [InlineData("/", false)]
        [InlineData("", true)]
        public void Restore_SendsTheSelectedBackupWhole(string rootSuffix, bool refuseFirstFile)
        {
            StartService(rootSuffix);
            string source = MakeTree(Path.Combine(Run.Folder(), "HLProj"));
            string backup = Path.GetFileName(Backup(source));
            string target = Run.Folder();

            NetworkStream s = Connect();
            Send(s, "CMD_RESTORE+++x");
            string[] list = Receive(s);
            Assert.Equal(new[] { "CMD_LIST_DIR", backup }, new[] { list[1], list[2] });
            Send(s, "CMD_SELECT_DIR+++" + backup);
            Assert.Equal("CMD_SUCCESS", Receive(s)[1]);
            string[] cmd;
            bool refuse = refuseFirstFile;
            for (cmd = Receive(s); cmd[1] != "CMD_RESTORE_COMPLETE" && cmd[1] != "CMD_FAILED"; cmd = Receive(s))
            {
                // Service paths start with "/"; trimming it keeps Path.Combine from dropping
                // target for a rooted second path.
                string path = Path.Combine(target, cmd[2].TrimStart('/'));
                // The refused file gets CMD_FAILED and no data is read; later entries are still
                // served, but the restore must end with CMD_FAILED.
                if (refuse && cmd[1] == "CMD_CREATE_FILE")
                {
                    Send(s, "CMD_FAILED");
                    refuse = false;
                    continue;
                }
                Send(s, "CMD_SUCCESS");
                if (cmd[1] == "CMD_CREATE_DIRECTORY")
                    Directory.CreateDirectory(path);
                else
                {
                    Assert.Equal("CMD_CREATE_FILE", cmd[1]);
                    File.WriteAllBytes(path, ReadExactly(s, int.Parse(cmd[3])));
                    Send(s, "CMD_CLOSE_FILE");
                }
            }
            Assert.Equal(refuseFirstFile ? "CMD_FAILED" : "CMD_RESTORE_COMPLETE", cmd[1]);
            Assert.Equal(0, s.Read(new byte[1], 0, 1));
            if (!refuseFirstFile)
                AssertSameTree(source, target);
        }

        [Theory]
        [InlineData("CMD_SELECT_DIR+++nosuch")]
        [InlineData("CMD_FAILED")]
        public void Restore_UnknownOrRefusedFolderFails(string answer)
        {
            StartService();
            NetworkStream s = Connect();
            Send(s, "CMD_RESTORE+++x");
            Assert.Equal("CMD_LIST_DIR", Receive(s)[1]);
            // A name not in the list and a plain CMD_FAILED must both end the restore with a
            // framed CMD_FAILED.
            Send(s, answer);
            Assert.Equal("CMD_FAILED", Receive(s)[1]);
        }
    }
}
