/*
 * Keeps device configurations as XML files in a per-product folder and moves parameters between
 * those files, the connected device and the cloud. Loading parses a file into Control entries and
 * writes them to the device while the background parameter read is paused. Saving reads every
 * parameter from the device and serializes the handler's current parameters. Cloud download
 * fetches a configuration by product id and padded serial number and stores it under that serial.
 * Names pass through EscapeFileName and get the configuration extension. Each call that adds,
 * deletes or renames a file raises FilesChanged, but saving over an existing file does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfigurationBackup;
using AlvoRia.Services.IO;

namespace AlvoRia.Services.DeviceConfigV2
{
	using IO = System.IO;

	public class LocalConfigStorage : ILocalConfigStorage
	{
		private ConfigurationHandler configurationHandler;
		private IFileSystemService fileSystemService;
		private ILogger logger;
		private IProduct device;
		private IEConnectMobileClientApi eConnectApi;

		/// <summary>
		/// Root element name for every serialized file; LoadFile does not check it and reads only
		/// its Parameter children.
		/// </summary>
		private const string serializedWrapperElementTag = "Parameters";

		/// <summary>
		/// Signals that the set of files in the product folder changed, so listeners can read Files
		/// again.
		/// </summary>
		public event EventHandler FilesChanged;

		public LocalConfigStorage(
			ConfigurationHandler configurationHandler,
			IFileSystemService fileSystemService,
			ILogger logger,
			IProduct device,
			IEConnectMobileClientApi eConnectApi
		)
		{
			this.configurationHandler = configurationHandler;
			this.fileSystemService = fileSystemService;
			this.logger = logger;
			this.device = device;
			this.eConnectApi = eConnectApi;
		}

		public async Task LoadFile(string filePath, CancellationToken cancellationToken, Action<int> onProgress)
		{
			var fileContent = IO.File.ReadAllText(filePath);
			// XElement.Parse runs here, before the background read is stopped, so malformed XML
			// throws without touching the device. The Select is lazy, though: a missing or
			// non-numeric Paramid, or a missing Value, only throws when the write enumerates it
			// inside the try, and the background read is still restarted.
			var dataItems = GetConfigurationFromXml(fileContent);

			await configurationHandler.StopBackgroundParameterReadFromDevice();

			try
			{
				await configurationHandler.WriteParameterCollectionToDevice(
					dataItems,
					cancellationToken,
					onProgress,
					false);

				// Cleared only after the whole write succeeded; a failed or cancelled write leaves
				// the pending cache in place.
				device.DeviceInfo.PendingConfigurationCache = null;
			}
			finally
			{
				// Runs whether the write succeeded or threw, so background reading resumes either
				// way.
				configurationHandler.StartBackgroundParameterReadFromDevice();
			}
		}

		public async Task SaveFile(string name, bool mayOverWrite, CancellationToken cancellationToken, Action<int> onProgress)
		{
			// With mayOverWrite false, an existing target throws IOException FILE_ALREADY_EXISTS
			// before anything is read from the device.
			string filePath = GetSafeFilePath(name, !mayOverWrite);
			// Checked before writing, because afterwards the file always exists; it decides below
			// whether the set of files changed.
			bool willOverwrite = IO.File.Exists(filePath);

			logger.LogTrace($"Try to save file {filePath}");

			await configurationHandler.StopBackgroundParameterReadFromDevice();

			// Refreshes Configuration.Parameters from the device first, so the file holds device
			// values rather than earlier cached ones.
			await configurationHandler.ReadAllParametersFromDevice(onProgress, cancellationToken, false);
			var content = SerializeParameters(configurationHandler.Configuration.Parameters);

			IO.File.WriteAllText(filePath, content);

			if (!willOverwrite) {
				FilesChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public void DeleteFile(string filePath)
		{
			IO.File.Delete(filePath);
			FilesChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Escapes the name, then builds the full path in the product folder. The existence check
		/// applies only when asked; SaveFile with mayOverWrite true passes false.
		/// </summary>
		private string GetSafeFilePath(string name, bool throwOnFileExistence)
		{
			var safeName = EscapeFileName(name);
			var filePath = GetFilePathFromName(safeName);

			if (throwOnFileExistence && IO.File.Exists(filePath))
			{
				throw new IO.IOException("FILE_ALREADY_EXISTS");
			}

			return filePath;
		}

		public void RenameFile(string oldFilePath, string newName, Action<string> setNewFilePath)
		{
			// The guard throws FILE_ALREADY_EXISTS before the move, so a rename never replaces
			// another configuration.
			var safeFilePath = GetSafeFilePath(newName, throwOnFileExistence: true);
			IO.File.Move(oldFilePath, safeFilePath);
			// The caller's callback gets the new path before FilesChanged is raised.
			setNewFilePath(safeFilePath);
			FilesChanged?.Invoke(this, EventArgs.Empty);
		}

		public async Task DownloadConfigFromCloudAndSaveInLocalStorage(string serialNumber, CancellationToken cancellationToken)
		{
			// Pads to six characters with leading zeros, e.g. 42 becomes 000042; a longer serial
			// is left as is.
			string paddedSerialNumber = serialNumber.PadLeft(6, '0');

			logger.LogInformation("Replacing configuration from cloud, by serial number");
			// A cancellable 200 ms pause; cancellation here throws before any request is sent.
			await Task.Delay(200, cancellationToken);

			var getDeviceConfigurationRequest = new GetDeviceConfigurationRequest(device.DeviceInfo.ProductInfo.Id, paddedSerialNumber);

			// Throws FILE_ALREADY_EXISTS before the download if a file for this serial already
			// exists.
			string safeName = GetSafeFilePath(paddedSerialNumber, throwOnFileExistence: true);
			var parameters = await eConnectApi.GetDeviceConfiguration(getDeviceConfigurationRequest, cancellationToken);
			// Uses the Control overload, which writes an empty value for null ControlData.
			var content = SerializeParameters(parameters);

			string filePath = GetFilePathFromName(safeName);
			logger.LogDebug($"Saving file: {filePath}");
			IO.File.WriteAllText(filePath, content); ;
			FilesChanged?.Invoke(this, EventArgs.Empty);
		}

		private Control ParseXmlElement(XElement xElement)
		{
			// Paramid must be a decimal integer; int.Parse throws on anything else, e.g.
			// Paramid="0x1F". Value is kept as the raw string.
			var parameterId = int.Parse(xElement.Attribute("Paramid").Value);
			var parameterValue = xElement.Attribute("Value").Value;

			return new Control(parameterId, parameterValue);
		}

		private string GetFilePathFromName(string name)
		{
			// The extension is applied after combining. This is why EscapeFileName removes dots:
			// ChangeExtension would otherwise turn a name like v1.2 into v1 with the configuration
			// extension.
			return IO.Path.ChangeExtension(IO.Path.Combine(GetProductFolderPath(), name), AppData.ConfigurationFileExtension);
		}

		public IEnumerable<string> Files
		{
			get
			{
				// Lists every file in the folder, whatever its extension.
				return IO.Directory.EnumerateFiles(GetProductFolderPath());
			}
		}

		private string GetProductFolderPath()
		{
			string root = fileSystemService.GetProductFolderPath(configurationHandler.LocalStorageDirectory);
			// Created on every call, so listing and writing do not fail on a missing folder;
			// CreateDirectory does nothing when the folder exists.
			IO.Directory.CreateDirectory(root);
			return root;
		}

		/// <summary>
		/// Replaces each character the platform forbids in file names, then each dot, with an
		/// underscore, e.g. a/b.c becomes a_b_c.
		/// </summary>
		public string EscapeFileName(string fileName)
		{
			foreach (char invalidFileNameChar in IO.Path.GetInvalidFileNameChars())
			{
				fileName = fileName.Replace(invalidFileNameChar, '_');
			}
			fileName = fileName.Replace('.', '_');
			return fileName;
		}

		private IEnumerable<Control> GetConfigurationFromXml(string xmlStr)
		{
			var parameterElements = XElement.Parse(xmlStr).Elements("Parameter");
			return parameterElements.Select(element => ParseXmlElement(element));
		}

		public string GetName(string filePath)
		{
			// Gives the display name, the escaped name that GetFilePathFromName started from.
			return IO.Path.GetFileNameWithoutExtension(filePath);
		}

		public DateTime GetLastWriteTime(string filePath)
		{
			return IO.File.GetLastWriteTime(filePath);
		}

		/// <summary>
		/// Serializes device parameter controls through their own GetXmlElement, wrapped in one
		/// Parameters root.
		/// </summary>
		private string SerializeParameters(IEnumerable<ParameterBaseControl> parameters)
		{
			return new XElement(serializedWrapperElementTag, parameters.Select(x => x.GetXmlElement()))
				.ToString();
		}

		/// <summary>
		/// Used for cloud data: each Control becomes an element via the static GetXmlElement, built
		/// from its id and the ControlData text.
		/// </summary>
		private string SerializeParameters(IEnumerable<Control> parameters)
		{
			return new XElement(
				serializedWrapperElementTag,
				parameters.Select(x => ParameterBaseControl.GetXmlElement(x.ControlId, x.ControlData == null ? "" : x.ControlData.ToString())
			)).ToString();
		}
	}
}
