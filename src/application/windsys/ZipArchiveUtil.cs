/*
 * Packs a directory tree into a ZIP with UTF-8 entry names and an optional password, and unpacks
 * such an archive again. CreateFromDirectory prefixes every entry with the source folder's own
 * name through ToEntryName. It writes the root directory entry first, then each subdirectory, then
 * each file. ExtractAll resolves each entry under the destination, rejects any that would land
 * outside it, and recomputes CRC-32 while copying. It reports a wrong password or corrupt data as
 * a ZipException with the shared message constants. PathComparison makes both path checks
 * case-insensitive on Windows only.
 */
namespace zentaLio.application.windsys
{
	using ICSharpCode.SharpZipLib;
	using ICSharpCode.SharpZipLib.Checksum;
	using ICSharpCode.SharpZipLib.Core;
	using ICSharpCode.SharpZipLib.Zip;
	using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using StringComparison = System.StringComparison;
	using UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64;
	public static class ZipArchiveUtil
	{
		private const int BestCompressionLevel = 9;
		public const string PasswordErrorMessage = "Invalid password";
		public const string CrcErrorMessage = "CRC mismatch";
		public static void CreateFromDirectory(string sourceDir, string zipPath, string password)
		{
			// Trimming trailing separators makes GetFileName return the folder name;
			// "C:\data\forms\" gives the root name "forms".
			string fullPath = Path.GetFullPath(sourceDir).TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
			string rootName = Path.GetFileName(fullPath);
			string zipFullPath = Path.GetFullPath(zipPath);
			string[] directories = Directory.GetDirectories(fullPath, "*", SearchOption.AllDirectories);
			// The archive itself is excluded when it is being written inside the source tree, so
			// it is never packed into itself.
			string[] files = (from f in Directory.GetFiles(fullPath, "*", SearchOption.AllDirectories)
				where !string.Equals(Path.GetFullPath(f), zipFullPath, PathComparison)
				select f).ToArray<string>();
			using (FileStream targetStream = new FileStream(zipFullPath, FileMode.Create, FileAccess.Write))
			{
				using (ZipOutputStream zipOutputStream = new ZipOutputStream(targetStream, StringCodec.FromEncoding(Encoding.UTF8)))
				{
					// Level 9 is deflate's maximum, the same value as BestCompressionLevel.
					zipOutputStream.SetLevel(9);
					zipOutputStream.UseZip64 = UseZip64.Dynamic;
					// A null or empty password leaves the entries unencrypted.
					if (!string.IsNullOrEmpty(password))
					{
						zipOutputStream.Password = password;
					}
					// The root entry is named after the folder, so extraction recreates the folder
					// itself under destDir, not just its contents.
					ZipArchiveUtil.PutDirectoryEntry(zipOutputStream, rootName + "/", fullPath);
					foreach (string dir in directories)
					{
						ZipArchiveUtil.PutDirectoryEntry(zipOutputStream, ZipArchiveUtil.ToEntryName(rootName, fullPath, dir) + "/", dir);
					}
					foreach (string file in files)
					{
						ZipEntry zipEntry = new ZipEntry(ZipArchiveUtil.ToEntryName(rootName, fullPath, file))
						{
							DateTime = File.GetLastWriteTime(file),
							Size = new FileInfo(file).Length,
							IsUnicodeText = true
						};
						zipOutputStream.PutNextEntry(zipEntry);
						using (FileStream sourceStream = File.OpenRead(file))
						{
							sourceStream.CopyTo(zipOutputStream);
						}
						zipOutputStream.CloseEntry();
					}
					zipOutputStream.Finish();
				}
			}
		}
		public static string ExtractAll(string zipPath, string destDir, string password)
		{
			string fullPath = Path.GetFullPath(destDir).TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
			// Comparing against the path plus a trailing separator stops a sibling such as
			// "C:\out2" from counting as inside "C:\out".
			string separator = fullPath + Path.DirectorySeparatorChar;
			string firstEntryName = null;
			ZipFile zipFile = new ZipFile(zipPath, StringCodec.FromEncoding(Encoding.UTF8));
			string result;
			try
			{
				if (!string.IsNullOrEmpty(password))
				{
					zipFile.Password = password;
				}
				foreach (ZipEntry entry in zipFile)
				{
					if (firstEntryName == null)
					{
						// This first name is what the method returns. For archives made by
						// CreateFromDirectory it is the root folder entry, such as "forms/". An
						// archive with no entries returns null.
						firstEntryName = entry.Name;
					}
					string targetPath = Path.GetFullPath(Path.Combine(fullPath, entry.Name));
					// An entry such as "../x" resolves outside fullPath and aborts the extraction;
					// files already extracted stay on disk.
					if (!targetPath.StartsWith(separator, PathComparison) && !string.Equals(targetPath, fullPath, PathComparison))
					{
						throw new InvalidNameException("Entry is outside the target directory: " + entry.Name);
					}
					if (entry.IsDirectory)
					{
						Directory.CreateDirectory(targetPath);
					}
					else if (entry.IsFile)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
						// An encrypted entry is rejected before any read when no password was
						// given.
						if (entry.IsCrypted && string.IsNullOrEmpty(password))
						{
							throw new ZipException("Invalid password");
						}
						Crc32 actualCrc = new Crc32();
						try
						{
							using (Stream inputStream = zipFile.GetInputStream(entry))
							{
								using (FileStream outputStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
								{
									byte[] buffer = new byte[81920];
									int bytesRead;
									// Data is copied in 81920-byte chunks, and the CRC is updated
									// over exactly the bytes read in each chunk.
									while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
									{
										actualCrc.Update(new ArraySegment<byte>(buffer, 0, bytesRead));
										outputStream.Write(buffer, 0, bytesRead);
									}
								}
							}
						}
						catch (SharpZipBaseException ex) when (entry.IsCrypted)
						{
							// A read failure on an encrypted entry is reported as a wrong
							// password; failures on unencrypted entries propagate unchanged.
							throw new ZipException("Invalid password", ex);
						}
						// The CRC is compared only when the entry records one and is not
						// AES-encrypted. With traditional encryption a wrong password produces
						// wrong bytes, so a mismatch on a crypted entry is reported as "Invalid
						// password" rather than "CRC mismatch". The file has already been written
						// when this throws.
						if (entry.HasCrc && entry.AESKeySize == 0 && (long)actualCrc.Value != (long)entry.Crc)
						{
							throw new ZipException(entry.IsCrypted ? "Invalid password" : "CRC mismatch");
						}
						// The timestamp is set after the output stream is closed, so the copy's
						// own writes cannot replace it.
						File.SetLastWriteTime(targetPath, entry.DateTime);
					}
				}
				result = firstEntryName;
			}
			finally
			{
				if (zipFile != null)
				{
					((IDisposable)zipFile).Dispose();
				}
			}
			return result;
		}
		private static StringComparison PathComparison
		{
			get
			{
				// Outside Windows, paths differing only in case are treated as distinct.
				if (!OperatingSystem.IsWindows())
				{
					return StringComparison.Ordinal;
				}
				return StringComparison.OrdinalIgnoreCase;
			}
		}
		/// <summary>
		/// The entry carries no data; the trailing "/" that the caller appends is what marks it as
		/// a directory.
		/// </summary>
		private static void PutDirectoryEntry(ZipOutputStream zos, string entryName, string dirPath)
		{
			ZipEntry zipEntry = new ZipEntry(entryName)
			{
				DateTime = Directory.GetLastWriteTime(dirPath),
				IsUnicodeText = true
			};
			zos.PutNextEntry(zipEntry);
			zos.CloseEntry();
		}
		private static string ToEntryName(string rootName, string baseDir, string path)
		{
			// For example, baseDir "C:\data\forms" and path "C:\data\forms\a\b.xml" give
			// "forms/a/b.xml".
			string relative = Path.GetRelativePath(baseDir, path).Replace(Path.DirectorySeparatorChar, '/');
			return rootName + "/" + relative;
		}
	}
}
