/*
 * Sends a backed-up folder tree back to the peer over an already connected TcpClient, all within
 * the constructor call. It lists the root's subfolders and lets the peer pick one. It then walks
 * that folder into a Hashtable of full paths marked as file or directory. Next it asks the peer to
 * create every directory, and for every file it sends CMD_CREATE_FILE followed by the file's raw
 * bytes. Each request waits for the peer's reply before the next step, and the session ends with
 * CMD_RESTORE_COMPLETE or CMD_FAILED. Packets use the same framing and "+++" splitting as
 * BackupTask.
 */
using System.Collections;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System;

using System.IO;
using System.Threading;

namespace FileBackupRestoreService
{
	class RestoreHLDirectory
	{
		const string CMD_CREATE_DIRECTORY	= "CMD_CREATE_DIRECTORY";
		const string CMD_CREATE_FILE		= "CMD_CREATE_FILE";
		const string CMD_RESTORE_COMPLETE	= "CMD_RESTORE_COMPLETE";
		
		string		CMD_LIST_DIR			= "CMD_LIST_DIR";
		string		CMD_SELECT_DIR			= "CMD_SELECT_DIR";
		string		CMD_SUCCESS				= "CMD_SUCCESS";
		string		CMD_FAILED				= "CMD_FAILED";
		string		CMD_ISFILE				= "CMD_ISFILE";
		string		CMD_ISDIRECTORY			= "CMD_ISDIRECTORY";
		string		CMD_CLOSE_FILE			= "CMD_CLOSE_FILE";

		/// <summary>
		/// Starts as the backup root and is replaced by the selected folder's full path;
		/// removeRootDirectory strips that value from every path sent to the peer.
		/// </summary>
		string		mRestoreDir				= "";

		public static int STX	= 2;
		public static int ETX	= 3;
		
		/// <summary>
		/// Keys are the full paths of every file and subfolder below the selected folder, and
		/// values are CMD_ISFILE or CMD_ISDIRECTORY. Hashtable enumeration order is not defined, so
		/// entries are processed in no set order, not parent before child.
		/// </summary>
		Hashtable		mTotalFoldersAndFilesInSelrerel;
		TcpClient		mConnectedClient;
		public RestoreHLDirectory(TcpClient client, string restoreDir)
		{
			mConnectedClient						= client;
			mRestoreDir								= restoreDir;
			restoreDirectory();
		}
		public void restoreDirectory()
		{
			bool	bSuccess						= true;
			try
			{
				//Get Folder Lists Under RootFolder
				string strSelectFolder				= getFoldersListUnderRootFolder(mRestoreDir);
				// An empty selection leaves mRestoreDir empty. This happens when the peer answered
				// CMD_FAILED or anything other than CMD_SELECT_DIR. Directory.Exists then returns
				// false and only CMD_FAILED is sent. A name resolving outside the root throws and
				// reaches the catch below.
				if(strSelectFolder != null && !strSelectFolder.Equals(""))
					mRestoreDir						= pathUnderRoot(mRestoreDir, strSelectFolder);
				else
					mRestoreDir						= strSelectFolder;
				
				bSuccess							= System.IO.Directory.Exists(mRestoreDir);
				if(bSuccess)
				{
					// This CMD_SUCCESS confirms the selection before any directory or file command
					// is sent.
					NWSend(prepareCmd(CMD_SUCCESS));

					mTotalFoldersAndFilesInSelrerel	= new Hashtable();
					DirectoryInfo	sourceDir			= new DirectoryInfo(mRestoreDir);
					if(sourceDir.Exists)
						bSuccess						= iterateSelrerelDirectory(sourceDir);

					// Each stage runs only if the previous one succeeded, and a failure in any of
					// them turns the final reply into CMD_FAILED.
					if(bSuccess)						//Client에 Local Directory 내에 새로운 프로젝트 폴더를 생성한다.
						bSuccess						= createAllDirs(mTotalFoldersAndFilesInSelrerel);
				
					if(bSuccess)						//Client에 Local Directory에 파일들을 복사한다.
						bSuccess						= createAndCopyAllFiles(mTotalFoldersAndFilesInSelrerel);

					// Pauses 750 ms before the final status packet is sent.
					waitApp();							//Wait client
				}
		
				if(bSuccess)
				{
					byte[]	buffer						= prepareCmd(CMD_RESTORE_COMPLETE);
					NWSend(buffer);
				}
				else
				{
					byte[]	buffer						= prepareCmd(CMD_FAILED);
					NWSend(buffer);
				}

				closeSocket();
			}
			catch (System.Exception )
			{
				// This path sends CMD_FAILED but does not close the connection.
				byte[]	buffer							= prepareCmd(CMD_FAILED);
				NWSend(buffer);
			}
		}
	#region restore functions
		/// <summary>
		/// Sends CMD_LIST_DIR with the root's immediate subfolder names joined by "%%%". Folders
		/// "A" and "B" give "A%%%B", and no folders give an empty field. It then waits for a single
		/// reply. CMD_SELECT_DIR returns the chosen name from field 2, and any other command
		/// returns an empty string. A reply with fewer than two fields throws to the caller.
		/// </summary>
		private string	getFoldersListUnderRootFolder(string dirPath)
		{
			string	strFolderPath	= "";
			string[]	strArrTotalDir	= System.IO.Directory.GetDirectories(dirPath).Select(Path.GetFileName).ToArray();
			string		cmdListDir		= CMD_LIST_DIR;
			string		strDirName		= "";
			foreach(string	strDir in strArrTotalDir)
			{
				if(strDirName.Equals(""))
					strDirName		= strDir;
				else
					strDirName		+= "%%%" + strDir;
			}
			cmdListDir				= cmdListDir + "+++" + strDirName;
			NWSend(prepareCmd(cmdListDir));
			
			byte[]		recvBuffer	= NWReceive();
			string[]	arrCMDS		= parseRecvBuff(recvBuffer);

			if(arrCMDS[1].Equals(CMD_SELECT_DIR))
				strFolderPath	= arrCMDS[2];
			else if(arrCMDS[1].Equals(CMD_FAILED))
				strFolderPath	= "";
			return strFolderPath;
		}

		/// <summary>
		/// Closes both the stream and the TcpClient, which ends the session.
		/// </summary>
		private void	closeSocket()
		{
			mConnectedClient.GetStream().Close();
			mConnectedClient.Close();
		}
		/// <summary>
		/// Same containment check as BackupTask.pathUnderRoot, except that the root is passed in
		/// and the resolved full path is returned. With root "C:\bk" and name "Proj" the result is
		/// "C:\bk\Proj". The name "..\x" or an empty name throws UnauthorizedAccessException.
		/// </summary>
		private string	pathUnderRoot(string rootDir, string name)
		{
			string	root	= Path.GetFullPath(rootDir + Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string	path	= rootDir + Path.DirectorySeparatorChar + name;
			string	full	= Path.GetFullPath(path);
			if(!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.TrimEnd(Path.DirectorySeparatorChar).Length < root.Length)
				throw new UnauthorizedAccessException("Path is outside the root folder.");
			return full;
		}
		/// <summary>
		/// Depth-first: the folder's files are added first, then each subfolder is added and
		/// walked. Full paths are unique, so Add never meets a duplicate key. Any exception, such
		/// as an unreadable folder, makes that level return false, and the &amp;= carries the false
		/// up to the top call.
		/// </summary>
		private bool	iterateSelrerelDirectory(DirectoryInfo sourceDir)
		{
            bool			operationResult	= true;
            try
            {
                FileInfo[]		sourceFiles		= null;
                DirectoryInfo[]	sourceDirs		= null;
                sourceFiles						= sourceDir.GetFiles("*.*");
                if(sourceFiles != null)
                {
                    foreach(FileInfo sFile in sourceFiles)
                    {
                        mTotalFoldersAndFilesInSelrerel.Add(sFile.FullName, CMD_ISFILE);
                    }
                    sourceDirs					= sourceDir.GetDirectories();
                    foreach(DirectoryInfo sDir in sourceDirs)
                    {
						mTotalFoldersAndFilesInSelrerel.Add(sDir.FullName, CMD_ISDIRECTORY);
						operationResult		&= iterateSelrerelDirectory(sDir);
                    }
                }
            }
            catch(System.Exception )
            {
            	operationResult				= false;
            }
            return operationResult;
		}
		private bool	createAllDirs(Hashtable table)
		{
            bool		bSuccess			= true;
            try
            {
				string	key;
				string	value;
				foreach(DictionaryEntry dictionaryEntry in table)
				{
					key							= (string) dictionaryEntry.Key;
					value						= (string) dictionaryEntry.Value;
					if(value == CMD_ISDIRECTORY)
					{
						// Once one directory is refused, later directories are skipped, though the
						// loop still runs to the end of the table.
						if(bSuccess == true)
							bSuccess			= NWMakeDirectory(key);
					}
				}
            }
            catch(System.Exception )
            {
            	bSuccess						= false;
            }
            return bSuccess;
		}

		private bool	createAndCopyAllFiles(Hashtable table)
		{
            bool	bSuccess					= true;
            try
            {
				string		key;
				string		value;

				foreach(DictionaryEntry dictionaryEntry in table)
				{
					key							= (string) dictionaryEntry.Key;
					value						= (string) dictionaryEntry.Value;
					// Only file entries are handled here; after the first failure no further file
					// is opened.
					if(value == CMD_ISFILE && bSuccess == true)
					{
						BinaryReader	br	= new BinaryReader(File.Open(key, FileMode.Open), Encoding.UTF8);
						
						//Selrerel Directory의 File을 local FileSystem에 만든다
						bSuccess				= NWCreateFile(key, br.BaseStream.Length);	//length == br.BaseStream.Length
						if(bSuccess == true)
						{
							byte[]	buffer							= new byte[5120];
							int		nread;
							
							//SelrerelDir File을 5120씩 떼어내어 buff 보낸다.
							while((nread = br.Read(buffer, 0,  buffer.Length)) > 0)
							{
								NWSend(buffer.Take(nread).ToArray());
							}
							// Waits for the peer to confirm the whole file before the next file's
							// command, so no command arrives while file bytes are still expected;
							// the reply does not change bSuccess.
							byte[]			recvBuffer	= NWReceive();
							string[]		arrCMDS		= parseRecvBuff(recvBuffer);
							if(arrCMDS[1].Equals(CMD_CLOSE_FILE))
								br.Close();
						}
						br.Close();
					}
				}
            }
            catch (System.Exception )
            {
     			bSuccess						= false;
            }
            return bSuccess;
		}

		/// <summary>
		/// Replace removes mRestoreDir wherever it occurs. With mRestoreDir "C:\bk\Proj", the path
		/// "C:\bk\Proj\a\b.txt" becomes "\a\b.txt" and keeps its leading separator.
		/// </summary>
		private string	removeRootDirectory(string totalPath)
		{
			string	createHlDir	= null;

			createHlDir			= totalPath.Replace(mRestoreDir, "");
			return createHlDir;
		}
		/// <summary>
		/// Returns true only when field 1 of the peer's reply is CMD_SUCCESS; a short or unreadable
		/// reply throws inside and yields false.
		/// </summary>
		private bool	NWMakeDirectory(string strPath)
		{
			bool	result		= false;
            try
			{
				string	createHlDir	= removeRootDirectory(strPath);

				string	strCmd		= CMD_CREATE_DIRECTORY + "+++" + createHlDir;
				NWSend(prepareCmd(strCmd));
				
				byte[]		recvBuffer	= NWReceive();
				string[]	arrCMDS		= parseRecvBuff(recvBuffer);
				if(arrCMDS[1] == CMD_SUCCESS)
					result	= true;
	 
			}
			catch ( System.Exception )
			{
			}
            return result;
		}
		/// <summary>
		///  client(Selrerel)에게 전송받은 file명으로 파일을 생성하도록 서버에 알려준다
		/// </summary>
		/// <param name="filePath">전송 받을 파일명</param>
		/// <param name="length">전송 받을 파일의 크기</param>
		/// <returns>
		/// </returns>
		private bool	NWCreateFile(string filePath, long length)
		{
			bool	result		= false;
            try
			{
				string	createHlDir	= removeRootDirectory(filePath);

				string	strCmd		= CMD_CREATE_FILE +"+++" + createHlDir +"+++" + length;
				NWSend(prepareCmd(strCmd));
				
				byte[]		recvBuffer	= NWReceive();
				string[]	arrCMDS		= parseRecvBuff(recvBuffer);
				if(arrCMDS[1] == CMD_SUCCESS)
					result	= true;

			}
			catch ( System.Exception )
			{
			}
            return result;
		}
		#endregion

		///packet function
		/// <summary>
		///  Send the byte data to the client
		/// </summary>
		/// <param name="sendBuff">byte array data to send</param>
		private void NWSend(byte[] sendBuff)
		{
			try
			{
				NetworkStream	ns	= mConnectedClient.GetStream();
				ns.Write(sendBuff, 0, sendBuff.Length);
			}
			catch (System.Exception )
			{
			}
		}
		/// <summary>
		/// receive packet data from the client
		/// </summary>
		/// <returns>completed received buffers</returns>
		private byte[]	NWReceive()
		{
			// Does a single Read of up to 1024 bytes and returns the whole buffer with unused
			// bytes left zero, even if the read throws. Those zeros decode to NUL characters that
			// land in the last split field, the footer, so fields 1 and 2 compare cleanly. An
			// all-zero buffer splits into one field, so callers reading field 1 throw and treat
			// that as failure.
			byte[]	recvBuff		= new byte[1024];
            try
			{
				NetworkStream	ns	= mConnectedClient.GetStream();
				ns.Read(recvBuff, 0, recvBuff.Length);
			}
			catch ( System.Exception )
			{
			}
			return recvBuff;
		}
		/// <summary>
		/// prepare command for make communication packet for sending packet data to the client
		/// </summary>
		/// <param name="cmd">command to send</param>
		/// <returns>
		///	byte array command ready to send to client(with header and footer)
		/// </returns>
		private byte[]	prepareCmd(string cmd)
		{
			string	strCmd	= cmd;
			try
			{
				strCmd	= "+++" + strCmd + "+++" + footer();
				// Uses the same framing as BackupTask.prepareCmd. For "CMD_LIST_DIR+++A" the body
				// "+++CMD_LIST_DIR+++A+++3" has 23 characters, so the length field is "027".
				string	strCmdLength	= (strCmd.Length + 4).ToString("D3");
				strCmd	= header() + strCmdLength + strCmd;
			}
			catch (System.Exception )
			{
			}
			return System.Text.Encoding.UTF8.GetBytes(strCmd);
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
				arrCMDS			= strBuff.Split(new string[]{"+++"}, StringSplitOptions.None);
			}
			catch (System.Exception )
			{
			}
			return arrCMDS;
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
		private void waitApp()
		{
			try
			{
				System.Threading.Thread.Sleep(750);
			}
			catch(Exception ) {}
		}
	}
}
