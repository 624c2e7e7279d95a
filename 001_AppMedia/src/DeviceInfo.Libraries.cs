using System;
using System.Collections.Generic;
using System.IO;

namespace App.Media
{
	public sealed partial class DeviceInfo
	{
		public static Dictionary<string, byte[]> ReadPageCache()
		{
			var result = default(Dictionary<string, byte[]>);
			var appDataPath = ItunesLocator.GetUserAppDataPath(-1);
			if (appDataPath != null)
			{
				result = new Dictionary<string, byte[]>();
				var files = Directory.GetFiles(appDataPath);
				foreach (var file in files)
				{
					var readerDictionary = ItunesLocator.ReadPlistFile(file);
					if (readerDictionary != null)
					{
						if (readerDictionary.TryGetValue(StringTable.Get(821), out var outerObject) == true && outerObject is Dictionary<object, object> outerDictionary)
						{
							if (outerDictionary.TryGetValue(StringTable.Get(854), out var bytesDictionaryObject) == true && bytesDictionaryObject is Dictionary<object, object> bytesDictionary)
							{
								foreach (var pf in bytesDictionary)
								{
									if ((pf.Key is string prefName) && (pf.Value is byte[] prefValue))
									{
										result[prefName] = prefValue;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				result = null;
			}

			return result;
		}

		public byte[] GetWakeupToken()
		{
			return InvokeFunc<byte[]>(new Func<byte[]>(ReadWakeupToken));
		}

		private byte[] ReadWakeupToken()
		{
			var errorValue = AMDeviceCreateWakeupToken(Handle, 0, out var wakeupToken);

			if (errorValue == 0)
			{
				if (wakeupToken != IntPtr.Zero)
				{
					return NativeCoreFoundation.SerializeToBinaryPropertyList(wakeupToken, true);
				}
			}

			return null;
		}

		public Dictionary<string, object> GetDeviceInfo()
		{
			return InvokeFunc<Dictionary<string, object>>(new Func<Dictionary<string, object>>(ReadDeviceInfo));
		}

		private Dictionary<string, object> ReadDeviceInfo()
		{
			if (TryConnect() == true)
			{
				try
				{
					return NativeCoreFoundation.CFDictionaryToStringObjectDictionary(AMDeviceCopyValue(Handle,
					                                                                  NativeCoreFoundation.CreateCFString(StringTable.Get(903)), IntPtr.Zero), true);
				}
				catch
				{
					return default;
				}
				finally
				{
					EndConnection();
				}
			}
			else
			{
				return default;
			}
		}

		public Dictionary<string, object> GetDeviceSettings()
		{
			return InvokeFunc<Dictionary<string, object>>(new Func<Dictionary<string, object>>(ReadDeviceSettings));
		}

		private Dictionary<string, object> ReadDeviceSettings()
		{
			if (TryConnect())
			{
				try
				{
					return NativeCoreFoundation.CFDictionaryToStringObjectDictionary(AMDeviceCopyValue(Handle,
					                                                                  NativeCoreFoundation.CreateCFString(StringTable.Get(952)), IntPtr.Zero), true);
				}
				catch
				{
					return default;
				}
				finally
				{
					EndConnection();
				}
			}
			else
			{
				return default;
			}
		}

		public static long ReadTotalSize(Dictionary<string, object> diagnosticsInfo)
		{
			if (diagnosticsInfo != null)
			{
				if (diagnosticsInfo.TryGetValue("TotalDiskCapacity", out var totalSize) == true && totalSize is long lngTotalSize)
				{
					return lngTotalSize;
				}
			}

			return -1;
		}

		public static long ReadAvailableSize(Dictionary<string, object> diagnosticsInfo)
		{
			if (diagnosticsInfo != null)
			{
				if (diagnosticsInfo.TryGetValue("TotalDataAvailable", out var totalSize) == true && totalSize is long lngTotalSize)
				{
					return lngTotalSize;
				}
			}

			return -1;
		}

		public TrackLibrary GetTrackLibrary()
		{
			return InvokeFunc<TrackLibrary>(new Func<TrackLibrary>(ReadTrackLibrary));
		}

		private TrackLibrary ReadTrackLibrary()
		{
			TrackLibrary result = null;
			try
			{
				var pageKey = StringTable.Get(1065);
				AfcClient client;
				var wasCached = (client = FindCached(pageKey)) != null;
				if (wasCached == false)
				{
					client = LoadClient(pageKey);
				}

				if (client != null)
				{
					bool hasDatabase;
					var database = client.OpenFile(StringTable.Get(1092), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
					if (database != null && database.GetSize() != 0L)
					{
						hasDatabase = true;
					}
					else
					{
						database = client.OpenFile(StringTable.Get(1155), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
						hasDatabase = database != null && database.GetSize() > 0L;
					}

					bool hasCopy;
					string copyPath;
					var workingDirectory = GetWorkingDirectory();
					if (workingDirectory != null)
					{
						var source = client.OpenFile(StringTable.Get(1216), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
						if (source != null)
						{
							try
							{
								var directoryPath = workingDirectory.FullName;
								copyPath = Path.Combine(directoryPath, StringTable.Get(1303));
								bool copied;
								using (var output = File.Open(copyPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
								{
									copied = source.CopyTo(output, 4096, false);
								}

								if (copied == true)
								{
									var secondFile = client.OpenFile(StringTable.Get(1346), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
									if (secondFile != null)
									{
										try
										{
											var secondPath = Path.Combine(directoryPath, StringTable.Get(1441));
											using (var output = File.Open(secondPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
											{
												secondFile.CopyTo(output, 4096, false);
											}
										}
										catch
										{
										}
										finally
										{
											client.CloseFile(secondFile);
										}
									}

									var thirdFile = client.OpenFile(StringTable.Get(1492), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
									if (thirdFile != null)
									{
										try
										{
											var thirdPath = Path.Combine(directoryPath, StringTable.Get(1587));
											using (var output = File.Open(thirdPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
											{
												thirdFile.CopyTo(output, 4096, false);
											}
										}
										catch
										{
										}
										finally
										{
											client.CloseFile(thirdFile);
										}
									}

									hasCopy = true;
								}
								else
								{
									hasCopy = false;
								}
							}
							catch
							{
								copyPath = null;
								hasCopy = false;
							}
							finally
							{
								client.CloseFile(source);
							}
						}
						else
						{
							copyPath = null;
							hasCopy = false;
						}
					}
					else
					{
						copyPath = null;
						hasCopy = false;
					}

					if (hasDatabase == true || hasCopy == true)
					{
						try
						{
							if (AfcClient.IsDirectoryInfo(client.GetFileInfo(StringTable.Get(1638))) == false)
							{
								client.CreateDirectory(StringTable.Get(1638));
							}
							else if (legacyMode == true)
							{
								client.DeleteDirectory(StringTable.Get(1638));
								client.CreateDirectory(StringTable.Get(1638));
							}

							legacyMode = false;
							result = TrackConverter.CreateTrackLibrary(hasDatabase ? database : null, hasCopy ? copyPath : null, DeviceName);
						}
						finally
						{
							if (hasDatabase == true)
							{
								try
								{
									client.CloseFile(database);
								}
								catch
								{
								}
							}

							if (hasCopy == true)
							{
								try
								{
									File.Delete(copyPath);
									File.Delete(copyPath + StringTable.Get(1663));
									File.Delete(copyPath + StringTable.Get(1672));
								}
								catch
								{
								}
							}
						}
					}
					else
					{
						result = null;
					}
				}
				else
				{
					result = null;
				}

				if (wasCached == false)
				{
					ReleaseCore(pageKey);
				}
			}
			catch
			{
				result = null;
			}

			return result;
		}

		public DeviceFolder GetPurchases()
		{
			return InvokeFunc<DeviceFolder>(new Func<DeviceFolder>(ReadPurchases));
		}

		private DeviceFolder ReadPurchases()
		{
			DeviceFolder result;
			try
			{
				var pageKey = StringTable.Get(1065);
				AfcClient client;
				var wasCached = (client = FindCached(pageKey)) != null;
				if (wasCached == false)
				{
					client = LoadClient(pageKey);
				}

				if (client != null)
				{
					result = PurchaseSync.ReadPurchases(client, ReadTrackLibrary());
				}
				else
				{
					result = null;
				}

				if (wasCached == false)
				{
					ReleaseCore(pageKey);
				}
			}
			catch
			{
				result = null;
			}

			return result;
		}

		public SourceRoot GetPhotoLibrary()
		{
			return InvokeFunc<SourceRoot>(new Func<SourceRoot>(ReadPhotoLibrary));
		}

		private SourceRoot ReadPhotoLibrary()
		{
			SourceRoot result = null;
			try
			{
				var pageKey = StringTable.Get(1065);
				AfcClient client;
				var wasCached = (client = FindCached(pageKey)) != null;
				if (wasCached == false)
				{
					client = LoadClient(pageKey);
				}

				if (client != null)
				{
					bool hasCopy;
					string copyPath;
					var workingDirectory = GetWorkingDirectory();
					if (workingDirectory != null)
					{
						var source = client.OpenFile(StringTable.Get(1681), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
						if (source != null)
						{
							try
							{
								var directoryPath = workingDirectory.FullName;
								copyPath = Path.Combine(directoryPath, StringTable.Get(1728));
								bool copied;
								using (var output = File.Open(copyPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
								{
									copied = source.CopyTo(output, 4096, false);
								}

								if (copied == true)
								{
									var secondFile = client.OpenFile(StringTable.Get(1755), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
									if (secondFile != null)
									{
										try
										{
											var secondPath = Path.Combine(directoryPath, StringTable.Get(1810));
											using (var output = File.Open(secondPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
											{
												secondFile.CopyTo(output, 4096, false);
											}
										}
										catch
										{
										}
										finally
										{
											client.CloseFile(secondFile);
										}
									}

									var thirdFile = client.OpenFile(StringTable.Get(1845), FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
									if (thirdFile != null)
									{
										try
										{
											var thirdPath = Path.Combine(directoryPath, StringTable.Get(1900));
											using (var output = File.Open(thirdPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
											{
												thirdFile.CopyTo(output, 4096, false);
											}
										}
										catch
										{
										}
										finally
										{
											client.CloseFile(thirdFile);
										}
									}

									hasCopy = true;
								}
								else
								{
									hasCopy = false;
								}
							}
							catch
							{
								copyPath = null;
								hasCopy = false;
							}
							finally
							{
								client.CloseFile(source);
							}
						}
						else
						{
							copyPath = null;
							hasCopy = false;
						}
					}
					else
					{
						copyPath = null;
						hasCopy = false;
					}

					if (hasCopy == true)
					{
						try
						{
							var version = new Version(5, 0);
							try
							{
								string versionValue;
								version = (versionValue = FetchDeviceValue14()) == null ? new Version(5, 0) : new Version(versionValue);
							}
							catch
							{
							}

							result = LibraryLoader.LoadLibrary(hasCopy ? copyPath : null, version, DeviceName);
						}
						finally
						{
							if (hasCopy == true)
							{
								try
								{
									File.Delete(copyPath);
									File.Delete(copyPath + StringTable.Get(1663));
									File.Delete(copyPath + StringTable.Get(1672));
								}
								catch
								{
								}
							}
						}
					}
					else
					{
						result = null;
					}
				}
				else
				{
					result = null;
				}

				if (wasCached == false)
				{
					ReleaseCore(pageKey);
				}
			}
			catch
			{
				result = null;
			}

			return result;
		}

		public bool CheckCondition(string path, bool reload)
		{
			return Invoke<bool, string, bool>(new Func<string, bool, bool>(IsCached), path, reload);
		}
	}
}
