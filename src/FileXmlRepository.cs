/*
 * Keeps data-protection key XML as one encrypted file per key in a "data-protection" folder under
 * the app's data directory. StoreElement encrypts an element through KeyMaterialStore and writes
 * it as friendlyName.xml; GetAllElements decrypts every entry in that folder. Any entry that fails
 * to read or decrypt is logged and deleted, which includes the exception KeyMaterialStore throws
 * while no key or IV is set, so KeyMaterialStore must be set up before keys are loaded.
 */
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

class FileXmlRepository : IXmlRepository
{
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly ILogger _logger;

    public FileXmlRepository(
        IGlobalAppSettingsSnapshot appSettingsSnapshot,
        ILoggerFactory loggerFactory)
    {
        _appSettingsSnapshot = appSettingsSnapshot;
        // Log entries go under the ManicTimeAuthenticationModule category, not this class.
        _logger = loggerFactory.CreateLogger<ManicTimeAuthenticationModule>();
    }

    public IReadOnlyCollection<XElement> GetAllElements()
    {
        var directory = GetDirectory();

        if (!directory.Exists)
        {
            // A folder that was never created means no keys yet, not an error.
            return Array.Empty<XElement>();
        }

        // Every entry is tried, not only .xml files; failed ones come back null and are dropped.
        var xElements = directory
            .EnumerateFileSystemInfos("*")
            .Select(GetFileContents)
            .Where(e => e != null)
            .Cast<XElement>()
            .ToArray();

        return xElements;
    }

    public void StoreElement(XElement element, string friendlyName)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // Allowed characters are ASCII letters, digits, '-', '_', '.' and space, so "key-1a2b"
        // passes while "a/b" or "" throws.
        if (string.IsNullOrEmpty(friendlyName) ||
            !friendlyName.All(IsFileNameCharacter))
        {
            throw new InvalidOperationException("friendlyName is required and must be alphanumeric. value was: " + friendlyName);
        }

        var directory = GetDirectory();

        // Create does nothing when the folder already exists.
        directory.Create();

        var fileName = Path.Combine(directory.FullName, friendlyName + ".xml");

        _logger.LogInformation("Storing file {friendlyName} {fileName}", friendlyName, fileName);

        // A file with the same name is overwritten.
        File.WriteAllBytes(fileName, KeyMaterialStore.Encrypt(element));
    }

    private XElement GetFileContents(FileSystemInfo fs)
    {
        return GetFileContents(fs.FullName);
    }

    private XElement GetFileContents(string path)
    {
        // Null marks a failed load; GetAllElements filters it out.
        XElement result = null;
        try
        {
            result = KeyMaterialStore.Decrypt(File.ReadAllBytes(path));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to load the dataprotection file {path}", path);
            // The file is removed so it is not retried on later loads.
            File.Delete(path);
        }

        return result;
    }

    private DirectoryInfo GetDirectory()
    {
        // The path is rebuilt from the settings on each call.
        return new DirectoryInfo(Path.Combine(_appSettingsSnapshot.DataDir(), "data-protection"));
    }

    private bool IsFileNameCharacter(char character)
    {
        if (char.IsAsciiLetterOrDigit(character))
        {
            return true;
        }

        if (character is '-' or '_' or '.' or ' ')
        {
            return true;
        }
            
        return false;
    }
}
