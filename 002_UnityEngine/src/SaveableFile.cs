using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Static JSON load helpers shared by every SaveableFile&lt;T&gt;; paths are always built as
/// directory + "/" + name + extension.
/// </summary>
public abstract class SaveableFile
{
    public const bool PrettyPrint = true;
    public const string DefaultExtension = ".data";

    protected static string JoinPath(string directory, string fileName, string fileExtension)
        => directory + "/" + fileName + fileExtension;

    // Returns all the files found at the given directory as type SaveableFile<T>
    public static bool GetAllFilesAtPath<T>(string directory, string fileExtension, out List<SaveableFile<T>> allFiles, bool loadImmediately = false)
    {
        if (!Directory.Exists(directory))
        {
            allFiles = new List<SaveableFile<T>>();
            return false;
        }

        // The extension doubles as the search filter, so it must include its dot, as
        // DefaultExtension does.
        string[] filePaths = Directory.GetFiles(directory, "*" + fileExtension, SearchOption.TopDirectoryOnly);
        allFiles = new List<SaveableFile<T>>(filePaths.Length);

        foreach (string path in filePaths)
        {
            allFiles.Add(Open<T>(path, loadImmediately));
        }
        return true;
    }

    // Find a file at the given path and use it create a new SaveableFile<T> from it.
    public static SaveableFile<T> Open<T>(string filePath, bool loadImmediately = false)
        => Open<T>(Path.GetDirectoryName(filePath),
                    Path.GetFileNameWithoutExtension(filePath),
                    Path.GetExtension(filePath),
                    loadImmediately);

    /// <summary>
    /// Attempts to create a new SaveableFile from the specified directory, name, and extension. Access the SaveableFile.SaveData for the save content.
    /// </summary>
    public static SaveableFile<T> Open<T>(string directory, string fileName, string fileExtension = DefaultExtension, bool loadImmediately = false)
    {
        T data = default;
        bool loadSucceeded = true;
        // With no immediate load, data stays default and loadSucceeded stays true, so nothing is
        // written.
        if (loadImmediately)
        {
            loadSucceeded = LoadDataFromFile(directory, fileName, fileExtension, out data);
        }

        // A failed immediate load passes saveImmediately = true, so the file is recreated from
        // default data; a null default is not written because Save returns false on null.
        return new SaveableFile<T>(data, directory, fileName, fileExtension, !loadSucceeded);
    }

    public static bool LoadDataFromFile<T>(string directory, string fileName, string fileExtension, out T data)
        => LoadDataFromFile(JoinPath(directory, fileName, fileExtension), out data);

    public static bool LoadDataFromFile<T>(string filePath, out T data)
    {
        data = default;

        if (!File.Exists(filePath))
        {
            return false;
        }

        string fileJson = File.ReadAllText(filePath);
        // An empty file counts as a failed load and leaves data at default.
        if (string.IsNullOrEmpty(fileJson))
        {
            return false;
        }

        try
        {
            data = JsonUtility.FromJson<T>(fileJson);
        }
        catch (System.Exception)
        {
            return false;
        }
        return true;
    }

    public static bool LoadDataFromFileOverwrite<T>(string filePath, ref T data)
    {
        // Overwrites are only possible for reference types. Use LoadDataFromFile for value types.
        if (!typeof(T).IsClass || data == null)
            return LoadDataFromFile(filePath, out data);

        if (!File.Exists(filePath))
        {
            return false;
        }

        string fileJson = File.ReadAllText(filePath);
        if (string.IsNullOrEmpty(fileJson))
        {
            return false;
        }

        // Fields missing from the JSON keep their current values on the existing instance.
        JsonUtility.FromJsonOverwrite(fileJson, data);
        return true;
    }
}

public class SaveableFile<T> : SaveableFile
{
    public string FileName { get; private set; }
    public string FullPath => SaveableFile.JoinPath(FileDirectory, FileName, FileExtension);
    public readonly string FileDirectory;
    public readonly string FileExtension;
    public T SaveData;
    public bool Exists => File.Exists(FullPath);

    /// <summary>
    /// True only when the file exists and its text differs from the current pretty-printed JSON; a
    /// file not yet written reads as unmodified.
    /// </summary>
    public bool Modified
    {
        get
        {
            if (!File.Exists(FullPath))
                return false;
            string prev = File.ReadAllText(FullPath);
            // Must use the same PrettyPrint setting as Save, or every comparison would read as
            // modified.
            string current = JsonUtility.ToJson(SaveData, PrettyPrint);
            return prev != current;
        }
    }

    public SaveableFile(T data, string directory, string fileName, string fileExtension = DefaultExtension, bool saveImmediately = false)
    {
        this.SaveData = data;
        this.FileDirectory = directory;
        this.FileName = fileName;
        this.FileExtension = fileExtension;

        if (saveImmediately)
        {
            Save();
        }
    }

    /// <summary>
    /// Renames the file without changing the directory or file extension
    /// </summary>
    /// <param name="newName">The new name to give the file</param>
    public void RenameFile(string newName)
    {
        // File.Move throws if the source is missing or the target exists; FileName changes only
        // after the move returns.
        string newPath = FileDirectory + "/" + newName + FileExtension;
        File.Move(FullPath, newPath);
        this.FileName = newName;
    }

    /// <summary>
    /// Saves the current SaveData to the specified directory, name, and extension.
    /// </summary>
    /// <returns>True if the operation succeeded.</returns>
    public bool Save()
    {
        // Runs before the null check, so the directory is created even when nothing is saved.
        Directory.CreateDirectory(FileDirectory);

        if (SaveData == null)
            return false;

        string fileJson = ToJson();
        if (string.IsNullOrEmpty(fileJson))
        {
            return false;
        }

        // If !Directory.Exists, this will throw DirectoryNotFoundException
        File.WriteAllText(FullPath, fileJson);
        SyncFileSystem();
        return true;
    }

    static string ComputeSha256Hash(string rawData)
    {
        using (var sha256 = System.Security.Cryptography.SHA256.Create())
        {
            byte[] hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawData));
            var builder = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                builder.Append(hash[i].ToString("x2"));
            }
            return builder.ToString();
        }
    }

    public string ToJson() => JsonUtility.ToJson(SaveData, PrettyPrint);

    private void SyncFileSystem()
    {
    }

    /// <summary>
    /// Saves the given T data immediately and replaces the current SaveData. This is normally what you want to do!
    /// </summary>
    /// <param name="data">The data to save to file and use in place of SaveData</param>
    public void SaveFromData(T data)
    {
        this.SaveData = data;
        Save();
    }

    /// <summary>
    /// Saves a copy of the current SaveData using the existing directory and file extension.
    /// </summary>
    /// <param name="copyName">The new file name.</param>
    public SaveableFile<T> SaveCopy(string copyName)
        => new SaveableFile<T>(SaveData, FileDirectory, copyName, FileExtension, true);

    /// <summary>
    /// If the file at the directory exists, its content will be loaded into this SaveableFile's SaveData
    /// </summary>
    /// <returns>True if the operation succeeded</returns>
    public bool Load(bool overwrite = false)
    {
        // With overwrite, the JSON is merged into the current SaveData instance instead of
        // replacing it.
        T data = overwrite ? SaveData : default;
        if (LoadDataFromFileOverwrite(FullPath, ref data))
        {
            this.SaveData = data;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Will delete the saved file from disk.
    /// </summary>
    /// <returns>True if the operation succeeded</returns>
    public bool Delete()
    {
        if (!File.Exists(FullPath))
            return false;

        File.Delete(FullPath);
        SyncFileSystem();
        return true;
    }

    // Returns all the files found at the given directory as type SaveableFile<T>
    public static bool GetAllFilesAtPath(string directory, string fileExtension, out List<SaveableFile<T>> allFiles)
        => GetAllFilesAtPath(directory, fileExtension, out allFiles, false);

    // Find a file at the given path and use it create a new SaveableFile<T> from it.
    public static SaveableFile<T> Open(string filePath) => Open<T>(filePath);

    /// <summary>
    /// Attempts to create a new SaveableFile from the specified directory, name, and extension. Access the SaveableFile.SaveData for the save content.
    /// </summary>
    public static SaveableFile<T> Open(string directory, string fileName, string fileExtension = DefaultExtension) => Open<T>(directory, fileName, fileExtension, false);

    public static bool LoadDataFromFile(string directory, string fileName, string fileExtension, out T data) => LoadDataFromFile<T>(directory, fileName, fileExtension, out data);

    public static bool LoadDataFromFile(string filePath, out T data) => LoadDataFromFile<T>(filePath, out data);


    public static bool LoadDataFromFileOverwrite(string filePath, ref T data) => LoadDataFromFileOverwrite<T>(filePath, ref data);
}
