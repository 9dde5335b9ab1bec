/*
 * Serves one TCP connection for a backup or restore session: a thread started by the constructor
 * reads framed text packets, splits them on "+++" and dispatches on the second field. A backup is
 * a sequence of commands. CMD_BACKUP stores the serial number and folder name and clears the old
 * folder. CMD_CREATE_DIRECTORY and CMD_CREATE_FILE then build the tree under the root, and each
 * file's raw bytes follow its command. CMD_BACKUP_COMPLETED renames the folder and closes the
 * stream. CMD_RESTORE hands the connection to RestoreHLDirectory on this same thread. Every path
 * received from the peer is checked to lie inside the root folder.
 */
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.IO;
using System;

namespace FileBackupRestoreService
{
	class BackupTask
	{
		const string CMD_CREATE_DIRECTORY		= "CMD_CREATE_DIRECTORY";
		const string CMD_CREATE_FILE			= "CMD_CREATE_FILE";
		public const string CMD_BACKUP			= "CMD_BACKUP";
		const string CMD_RESTORE				= "CMD_RESTORE";
		public const string CMD_BACKUP_COMPLETED= "CMD_BACKUP_COMPLETED";
		const string CMD_RESTORE_COMPLETE		= "CMD_RESTORE_COMPLETE";
		
		string	CMD_CLOSE_FILE	= "CMD_CLOSE_FILE";
		string	CMD_SUCCESS		= "CMD_SUCCESS";
		string	CMD_FAILED		= "CMD_FAILED";

		string	mRootPathDir	= "";
		string	mSerialNO;
		string	mFolderName;

		public static int STX = 2;
		public static int ETX = 3;
		
		TcpClient mConnectedClient;
		public BackupTask(TcpClient client, string rootPath)
		{
			mConnectedClient	= client;
			mRootPathDir		= rootPath;
			Thread	backupFileThread	= new Thread(new ThreadStart(startListenClientTasks));
			backupFileThread.Start();
		}
		private void startListenClientTasks()
		{
			try
			{
				byte[]	buff		= new byte[10];
				// Runs until readCMDBuffer returns null, which happens when the peer closes, a
				// read throws, the length field is not a number, or CMD_BACKUP_COMPLETED has
				// closed the stream. Any escaping exception ends the thread silently.
				while(true)
				{
					buff		= readCMDBuffer();
					if(buff == null)
					{
						closeSocket();
						break;
					}
					string[]	arrCMDS		= parseRecvBuff(buff);
					if(arrCMDS != null && arrCMDS.Length > 0)
						handleNWCommands(arrCMDS);
				}
			}
			catch(Exception )
			{
			}
		}
		private void closeSocket()
		{
			NetworkStream	stream	= mConnectedClient.GetStream();
			stream.Close();
		}
		/// <summary>
		/// Read TCP Socket echobuff
		/// </summary>
		private byte[]	readCMDBuffer()
		{
			// Returns one packet. The first read takes up to 100 bytes, and bytes 1 to 3 hold the
			// total packet length as three decimal digits. Further reads are appended until that
			// many bytes have arrived. For "2022+++CMD_SUCCESS+++3" the length is 22, so a first
			// read of 22 bytes finishes at once. Returns null when the first read gets nothing or
			// anything throws.
			byte[]	recvBuff		= null;
			int		offset			= -1;
			try
			{
				byte[]			buffer	= new byte[100];
				int				nread	= -1;
				NetworkStream	stream	= mConnectedClient.GetStream();
				nread					= stream.Read(buffer, 0, buffer.Length);
				if(nread <= 0)
					return null;

				if(recvBuff == null)
				{
					recvBuff			= new byte[nread];
					Buffer.BlockCopy(buffer, 0, recvBuff, 0, nread);
					offset				= nread;
				}

				byte[]	dataLengthByte	= new byte[3];
				Buffer.BlockCopy(buffer, 1, dataLengthByte, 0, dataLengthByte.Length);
				string	strDataLength	= Encoding.UTF8.GetString(dataLengthByte);
				int		dataLength		= Convert.ToInt32(strDataLength);

				while(dataLength > offset)
				{
					int	size	= recvBuff.Length;
					buffer		= new byte[100];
					nread		= stream.Read(buffer, 0, buffer.Length);
					if(nread <= 0)
						break;
					Array.Resize(ref recvBuff, size+nread);
					Buffer.BlockCopy(buffer, 0, recvBuff, size, nread);
					offset	+= nread;
				}
			}
			catch(System.Exception )
			{
				recvBuff		= null;
			}
			return recvBuff;
		}
		/// <summary>
		/// parse receive packet data 
		/// </summary>
		/// <param name="recvBuffer"></param>
		private string[]	parseRecvBuff(byte[] recvBuffer)
		{
			string[]	arrCMDS	= null;
			try
			{
				string	strBuff	= Encoding.UTF8.GetString(recvBuffer);
				// A packet splits into header plus length, command, arguments and footer:
				// "2xxx+++CMD_CREATE_FILE+++a\b.txt+++120+++3" gives the command at index 1, the
				// path at 2 and the length at 3.
				arrCMDS			= strBuff.Split(new string[]{"+++"}, StringSplitOptions.None);
				
			}
			catch(System.Exception )
			{
			}
			return arrCMDS;
		}
		/// <summary>
		/// handle each commnad
		/// </summary>
		/// <param name="arrCMDS"></param>
		private void	handleNWCommands(string[]	arrCMDS)
		{
			// A packet with too few fields throws here and is dropped without a reply; unknown
			// commands are ignored as well.
			try
			{
				switch(arrCMDS[1])
				{
					case CMD_CREATE_DIRECTORY:
						createLocalDirectory(arrCMDS[2]);	//arrCMDS[2]: DirName to create
						break;

					case CMD_CREATE_FILE:
						createLocalFile(arrCMDS[2], arrCMDS[3]);	//arrCMDS[2]: FilePath
						break;
					
					case CMD_BACKUP:
						createSelrerelFolder(arrCMDS);
						break;

					// The whole restore runs inside this constructor call on the listener thread
					// and closes the client when it ends.
					case CMD_RESTORE:	//arrCMDS[2]: No use
						new RestoreHLDirectory(mConnectedClient, mRootPathDir);
						break;

					// Must come after CMD_BACKUP on this connection, because the rename uses the
					// serial number and folder name that CMD_BACKUP stored.
					case CMD_BACKUP_COMPLETED:
						renameSelrerelFolder();
						closeSocket();
						break;
				}
			}
			catch(Exception ) {}
		}
		#region backup functions
		/// <summary>
		/// Prepares the backup folder; an existing folder of the same name is deleted.
		/// </summary>
		/// <param name="arrCMDS"></param>
		private void	createSelrerelFolder(string[]	arrCMDS)
		{
			try
			{
				mSerialNO			= arrCMDS[2];	//SerialNO
				mFolderName			= arrCMDS[3];	//HLDirName
				//IF RootPath not exist, create rootpath
				DirectoryInfo di	= new DirectoryInfo(mRootPathDir);
				if (!di.Exists)
					System.IO.Directory.CreateDirectory(mRootPathDir);

				//IF HLDir exist, delete SelrerelDir
				string	backupPathFolder	= pathUnderRoot(mFolderName);
				di							= new DirectoryInfo(backupPathFolder);
				if(di.Exists)
					di.Delete(true);
				
				//Send Cmd_Success to client for client to send files.
				byte[]	sendBuffer			= prepareCmd(CMD_SUCCESS);
				NWSend(sendBuffer);
			}
			catch (Exception )
			{
				// The failure reply is the bare command text, with no header, length or footer.
				NWSend(System.Text.Encoding.UTF8.GetBytes(CMD_FAILED));
			}
		}
		private void renameSelrerelFolder()
		{
			// The folder is renamed to folder + "_" + serial + "_" + month abbreviation and day +
			// "_" + year + "_" + time of its creation, which frees the original name for the next
			// CMD_BACKUP. A missing folder is left alone.
			string	backupPathFolder	= pathUnderRoot(mFolderName);
			if(System.IO.Directory.Exists(backupPathFolder) == true)
			{
				DirectoryInfo	di			= new DirectoryInfo(backupPathFolder);
				string			strName		= mSerialNO + di.CreationTime.ToString("_MMMdd_yyyy_HHmmss");
				System.IO.Directory.Move(backupPathFolder, pathUnderRoot(mFolderName + "_" + strName));
			}
		}
		/// <summary>
		/// Joins name to the root and throws UnauthorizedAccessException unless the resolved path
		/// lies strictly inside it. With root "C:\bk", the name "..\x" resolves to "C:\x", which
		/// lacks the prefix "C:\bk\". An empty name resolves to the root itself, whose trimmed
		/// length of 5 is below the prefix length of 6. Both throw. The unresolved joined path is
		/// returned.
		/// </summary>
		private string pathUnderRoot(string name)
		{
			string	root	= Path.GetFullPath(mRootPathDir + Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string	path	= mRootPathDir + Path.DirectorySeparatorChar + name;
			string	full	= Path.GetFullPath(path);
			if(!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.TrimEnd(Path.DirectorySeparatorChar).Length < root.Length)
				throw new UnauthorizedAccessException("Path is outside the root folder.");
			return path;
		}
		private void createLocalDirectory(string strDirName)
		{
			try
			{
				// An existing directory is accepted, so repeating the command still replies
				// CMD_SUCCESS.
				string	localPath	= pathUnderRoot(strDirName);
				bool	exists		= System.IO.Directory.Exists(localPath);
				if(!exists)
					System.IO.Directory.CreateDirectory(localPath);
				
				byte[]	sendBuffer	= prepareCmd(CMD_SUCCESS);
				NWSend(sendBuffer);
			}
			catch (System.Exception )
			{
				NWSend(System.Text.Encoding.UTF8.GetBytes(CMD_FAILED));
			}
		}

		private void createLocalFile(string fileName, string length)
		{
			try
			{
				string				filePath			= pathUnderRoot(fileName);
				// A non-numeric length throws before any file is created and yields CMD_FAILED;
				// File.Create truncates an existing file.
				int					fileLength			= Convert.ToInt32(length);
				FileStream			fileStream			= System.IO.File.Create(filePath);
				BinaryWriter		fileStreamWriter	= new BinaryWriter(fileStream);
				
				// CMD_SUCCESS tells the peer to start streaming the file's raw bytes, which
				// copyToLocalFile reads straight from the socket rather than as packets.
				byte[]				sendBuffer			= prepareCmd(CMD_SUCCESS);
				NWSend(sendBuffer);
				
				Thread.Sleep(100);	//Give the opposite side time to start sending
				copyToLocalFile(fileStreamWriter, fileLength);
			}
			catch (Exception )
			{
				NWSend(System.Text.Encoding.UTF8.GetBytes(CMD_FAILED));
			}
		}

		/// <summary>
		/// Reads raw blocks of up to 5120 bytes until nFileLength bytes are counted or a read
		/// returns nothing. It then closes the writer with its file and replies CMD_CLOSE_FILE. A
		/// length of 0 writes an empty file and replies at once.
		/// </summary>
		private void copyToLocalFile(BinaryWriter bw, int nFileLength)
		{
			try
			{
				byte[]			buffer	= new byte[5120];
				byte[]			sendBuff;
				int				nread	= 0;
				int				offset	= 0;
				NetworkStream	stream	= mConnectedClient.GetStream();
				while(nFileLength > offset)
				{
					nread				= stream.Read(buffer, 0, buffer.Length);
					if(nread <= 0)
						break;
					offset				+= nread;
					bw.Write(buffer, 0, nread);
				}
				bw.Flush();
				bw.Close();
				
				//client에서 서버로 파일을 보낸 경우만 CMD_CLOSE_FILE 메시지를 보낸다.
				sendBuff			= prepareCmd(CMD_CLOSE_FILE);
				NWSend(sendBuff);
			}
			catch (Exception )
			{
				bw.Close();
				NWSend(System.Text.Encoding.UTF8.GetBytes(CMD_FAILED));
			}
		}
		private void waitApp()
		{
			try
			{
				System.Threading.Thread.Sleep(1000);
			}
			catch(Exception ) {}
		}

		#endregion
		
		/// <summary>
		///  Send the byte data to the client
		/// </summary>
		/// <param name="sendBuff">byte array data to send</param>
		private void NWSend(byte[] sendBuff)
		{
			// Send errors are swallowed, so callers cannot tell whether a reply reached the peer.
			try
			{
				NetworkStream	ns	= mConnectedClient.GetStream();
				ns.Write(sendBuff, 0, sendBuff.Length);
			}
			catch (Exception )
			{
			}
		}
		
		/// <summary>
		/// prepare command for make communication packet for sending packet data to the client
		/// </summary>
		/// <param name="cmd">command to send</param>
		/// <returns>
		///	byte array command ready to send to client(with header and footer
		/// </returns>
		private byte[]	prepareCmd(string cmd)
		{
			// Frames cmd as the header digit, a three-digit total length, "+++", cmd, "+++" and
			// the footer digit. For "CMD_SUCCESS" the body "+++CMD_SUCCESS+++3" has 18 characters,
			// and adding 4 for the header and length gives "022". The packet is therefore
			// "2022+++CMD_SUCCESS+++3".
			string	strCmd	= cmd;
			try
			{
				strCmd	= "+++" + strCmd + "+++" + footer();
				string	strCmdLength	= (strCmd.Length + 4).ToString("D3");
				strCmd	= header() + strCmdLength + strCmd;
			}
			catch (System.Exception )
			{
			}
			return System.Text.Encoding.UTF8.GetBytes(strCmd);
		}
		
		/// <summary>
		///  Packet start (STX)
		/// </summary>
		/// <returns> "STX" string </returns>
		private string header()
		{
			string	strHeader	= STX.ToString("D1");
			return strHeader;
		}
		
		/// <summary>
		///  Packet end (ETX)
		/// </summary>
		/// <returns> "ETX" string </returns>
		private string footer()
		{
			string	strFooter	= ETX.ToString("D1");
			return strFooter;
		}


	}//end class
}//end namespace
