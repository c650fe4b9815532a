/*
 * Keeps several ProperSave saves per run instead of one, and stores extra info for each save (run
 * id, favorite, note, folder) in a side file next to it. Before ProperSave writes a save, OnSaving
 * copies the existing file under a new name. After the write, OnSaved records the info, deletes
 * older stages of the run and deletes the oldest saves. Info is read through a cache keyed by file
 * name and save date, and every edit goes through ChangeInfo. Folder names are compared ignoring
 * case, and Export and Import carry the info as a trailer after the save bytes.
 */
using Newtonsoft.Json;
using ProperSave;
using RoR2;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zio;
using Zio.FileSystems;

namespace ProperSaveMultiSave;

static class SaveLibrary {
    // We use ProperSave's saves folder, but with our own file for the info,
    // so that ProperSave didn't try and load it.
    const string INFO_EXTENSION = ".multisave.json";
    /// <summary>
    /// Appended last in exported files; TakeInfo compares the file's final bytes with these to tell
    /// an export from a plain save.
    /// </summary>
    static readonly byte[] EXPORT_MARKER = Encoding.ASCII.GetBytes("MULTISAV");

    /// <summary>
    /// Keyed by save file name; the value pairs the header save date at read time with the info,
    /// which is null when no side file exists.
    /// </summary>
    static Dictionary<string, (DateTime date, SaveInfo info)> infoCache = new Dictionary<string, (DateTime date, SaveInfo info)>();

    /// <summary>
    /// Reset to null at each run start, so the first save of a run decides the id through GetRunId.
    /// </summary>
    static string runId;
    public const int MAX_NOTE = 48;
    public const int MAX_FOLDER_NAME = 32;
    const string FOLDERS_FILE = "ProperSaveMultiSave.folders.json";
    /// <summary>
    /// Stays null until MadeFolders first loads it from disk.
    /// </summary>
    static List<string> madeFolders;

    public static List<SaveFileMetadata> Saves => SaveFileMetadata.SavesMetadata;
    static FileSystem Files => ProperSavePlugin.SavesFileSystem;

    /// <summary>
    /// Must run before any save for the hooks and run id to take effect.
    /// </summary>
    public static void Init() {
        ProperSaveHooks.onSaving += OnSaving;
        ProperSaveHooks.onSaved += OnSaved;
        Run.onRunStartGlobal += run => runId = null;
    }

    static UPath InfoPath(SaveFileMetadata save) => ProperSavePlugin.SavesPath / (save.FileName + INFO_EXTENSION);

    /// <summary>
    /// The run id is settled even when no stage is copied, so the info written in OnSaved carries
    /// it. With stagesKept at 1 or less, nothing is copied.
    /// </summary>
    static void OnSaving(SaveFileMetadata current) {
        if (runId == null)
            runId = GetRunId(current);
        if (current == null || ProperSaveMultiSave.stagesKept.Value <= 1)
            return;
        if (current.FilePath == null || !Files.FileExists(current.FilePath.Value))
            return;
        try {
            // The stage we are leaving, read before the save is written again.
            var info = GetInfo(current);
            var bytes = Files.ReadAllBytes(current.FilePath.Value);
            Add(bytes, info != null ? info.CopyAs(runId) : new SaveInfo { RunId = runId });
        } catch (Exception e) {
            Log.Warning("Could not keep the stage before: " + e.Message);
        }
    }

    // If another save of the same run is more recent, this one starts a new run id.
    static string GetRunId(SaveFileMetadata current) {
        // Example: an older stage with run id R is loaded while a later save also has R;
        // continuing it gets a new id, so DeleteOldStages for this run leaves that later save
        // alone. A missing header counts as DateTime.MinValue.
        var id = GetInfo(current)?.RunId;
        if (id == null)
            return SaveInfo.NewRunId();
        var date = current.Header?.SaveDate ?? default;
        bool somewhereElse = Saves.Any(other =>
            !ReferenceEquals(other, current)
            && GetInfo(other)?.RunId == id
            && (other.Header?.SaveDate ?? default) > date);
        return somewhereElse ? SaveInfo.NewRunId() : id;
    }

    static void OnSaved(SaveFileMetadata save) {
        // Info is written before pruning; both pruning steps skip this save by reference.
        WriteInfo(save, SaveInfo.FromCurrentRun(GetInfo(save), runId));
        DeleteOldStages(save);
        DeleteOldest(save);
    }

    public static SaveInfo GetInfo(SaveFileMetadata save) {
        // Returns null for a null save or file name.
        if (save?.FileName == null)
            return null;
        var date = save.Header?.SaveDate ?? default;
        if (infoCache.TryGetValue(save.FileName, out var cached) && cached.date == date)
            return cached.info;
        SaveInfo info = null;
        try {
            // The date is part of the key so that a save that belongs to another
            // file under the same name is not given the wrong info.
            var path = InfoPath(save);
            if (Files.FileExists(path))
                info = SaveInfo.FromJson(Files.ReadAllText(path));
        } catch (Exception e) {
            Log.Warning($"Could not read the info of save {save.FileName}: " + e.Message);
        }
        // A failed or missing read is cached as null too, so it is not retried until the save date
        // changes.
        infoCache[save.FileName] = (date, info);
        return info;
    }

    static void WriteInfo(SaveFileMetadata save, SaveInfo info) {
        try {
            Files.WriteAllText(InfoPath(save), info.ToJson());
            // The cache is updated only after the write succeeds; on failure it keeps the previous
            // entry.
            infoCache[save.FileName] = (save.Header?.SaveDate ?? default, info);
        } catch(Exception e) {
            Log.Warning($"Could not write the info of save {save.FileName}: " + e.Message);
        }
    }

    public static bool IsFavorite(SaveFileMetadata save) => save != null && GetInfo(save)?.Favorite == true;
    public static void SetFavorite(SaveFileMetadata save, bool favorite) {
        ChangeInfo(save, info => info.Favorite = favorite);
    }

    public static string GetNote(SaveFileMetadata save) => save == null ? null : GetInfo(save)?.Note;
    public static void SetNote(SaveFileMetadata save, string note) {
        // Example: "  hi  " becomes "hi"; a 60-character note is cut to 48 and trimmed again;
        // blank input clears the note to null.
        note = note?.Trim();
        if (String.IsNullOrEmpty(note))
            note = null;
        else if (note.Length > MAX_NOTE)
            note = note.Substring(0, MAX_NOTE).Trim();
        ChangeInfo(save, info => info.Note = note);
    }

    public static string GetFolder(SaveFileMetadata save) => save == null ? null : GetInfo(save)?.Folder;

    // The folders a save can be put in: the ones the player made before moving
    // any save into them, plus the ones the saves already use.
    public static List<string> Folders => MadeFolders
        .Concat(Saves.Select(GetFolder))
        .Where(folder => folder != null)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .OrderBy(folder => folder, StringComparer.OrdinalIgnoreCase)
        .ToList();

    // Two folders cannot differ by case only.
    public static string CreateFolder(string folder) {
        // Returns null for a blank name. A case-insensitive match reuses the existing spelling:
        // with "Boss" present, "boss" returns "Boss". The name is stored even before any save uses
        // it.
        folder = CleanFolderName(folder);
        if (folder == null)
            return null;
        var same = Folders.FirstOrDefault(other => SameFolder(other, folder));
        if (same != null)
            folder = same;
        if (!MadeFolders.Any(other => SameFolder(other, folder))) {
            MadeFolders.Add(folder);
            WriteFolders();
        }
        return folder;
    }

    public static void SetFolder(SaveFileMetadata save, string folder) {
        folder = CreateFolder(folder);
        ChangeInfo(save, info => info.Folder = folder);
    }

    public static void RenameFolder(string folder, string newName) {
        // A new name differing only in case from this folder resolves to the folder's own
        // spelling, so the method returns without changes.
        newName = CreateFolder(newName);
        if (newName == null || folder == newName)
            return;
        // Removes the old name from the made list but keeps the entry matching the new name that
        // CreateFolder just ensured.
        MadeFolders.RemoveAll(other => SameFolder(other, folder) && !SameFolder(other, newName));
        WriteFolders();
        foreach (var save in Saves.Where(save => SameFolder(GetFolder(save), folder)).ToList())
            ChangeInfo(save, info => info.Folder = newName);
    }

    // The saves stay, they just go back to the main list.
    public static void DeleteFolder(string folder) {
        // Works without a matching made folder too, since saves are matched through their own
        // info.
        MadeFolders.RemoveAll(other => SameFolder(other, folder));
        WriteFolders();
        foreach (var save in Saves.Where(save => SameFolder(GetFolder(save), folder)).ToList())
            ChangeInfo(save, info => info.Folder = null);
    }

    /// <summary>
    /// With a null folder, counts saves in no folder, since SameFolder(null, null) is true.
    /// </summary>
    public static int CountIn(string folder) => Saves.Count(save => SameFolder(GetFolder(save), folder));

    static List<string> MadeFolders {
        get {
            // Lazy load; WriteFolders serializes this field directly, and each caller reaches it
            // through this property first.
            if (madeFolders == null)
                madeFolders = ReadFolders();
            return madeFolders;
        }
    }

    static List<string> ReadFolders() {
        try {
            var path = ProperSavePlugin.SavesPath / FOLDERS_FILE;
            // A missing or unreadable file, or JSON holding null, gives an empty list.
            if (Files.FileExists(path))
                return JsonConvert.DeserializeObject<List<string>>(Files.ReadAllText(path)) ?? new List<string>();
        } catch (Exception e) {
            Log.Warning("Could not read the folders: " + e.Message);
        }
        return new List<string>();
    }

    static void WriteFolders() {
        try {
            Files.WriteAllText(ProperSavePlugin.SavesPath / FOLDERS_FILE, JsonConvert.SerializeObject(madeFolders));
        } catch (Exception e) {
            Log.Warning("Could not write the folders: " + e.Message);
        }
    }

    /// <summary>
    /// Two nulls are equal, so null stands for "no folder" in comparisons.
    /// </summary>
    public static bool SameFolder(string a, string b) => String.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    // Whitespace is not a valid folder name, and names that are too long are cut.
    public static string CleanFolderName(string folder) {
        folder = folder?.Trim();
        if (String.IsNullOrEmpty(folder))
            return null;
        // Example: a 40-character name keeps its first 32 characters, then trailing spaces are
        // trimmed.
        return folder.Length > MAX_FOLDER_NAME ? folder.Substring(0, MAX_FOLDER_NAME).Trim() : folder;
    }

    static void ChangeInfo(SaveFileMetadata save, Action<SaveInfo> change) {
        // The cached instance is the one handed out, so a new one is changed
        // and only written once it is finished.
        var info = GetInfo(save)?.Copy() ?? new SaveInfo();
        change(info);
        WriteInfo(save, info);
    }

    /// <summary>
    /// Expects a non-null save. A failed file delete is only logged; the save still leaves the list
    /// and its extras are removed.
    /// </summary>
    public static void Delete(SaveFileMetadata save) {
        try {
            if(save.FilePath != null) {
                if(Files.FileExists(save.FilePath.Value))
                    Files.DeleteFile(save.FilePath.Value);
            }
        } catch (Exception e) {
            Log.Warning($"Could not delete save {save.FileName}: " + e.Message);
        }
        Saves.Remove(save);
        DeleteExtras(save);
    }

    public static void DeleteExtras(SaveFileMetadata save) {
        // Clears the selection so a deleted save is not left selected.
        if (ReferenceEquals(ProperSaveHooks.Selected, save))
            ProperSaveHooks.Select(null);
        if (save.FileName == null)
            return;
        // Dropping the cache entry matters because a new save under the same name would otherwise
        // reuse stale info if its date matched.
        infoCache.Remove(save.FileName);
        SaveContents.Forget(save);
        try {
            var path = InfoPath(save);
            if (Files.FileExists(path))
                Files.DeleteFile(path);
        } catch (Exception e) {
            Log.Warning($"Could not delete the info of save {save.FileName}: " + e.Message);
        }
    }

    // The run is over, so the stages kept of it are of no use any longer.
    public static void OnRunEndDeleted(SaveFileMetadata save) {
        // Deletes every non-favorite save with the current run id, including stages kept of it.
        DeleteExtras(save);
        if (runId == null)
            return;
        foreach (var other in Saves.Where(other => GetInfo(other)?.RunId == runId && !IsFavorite(other)).ToList())
            Delete(other);
    }

    // Keeps the most recent stages of the run and deletes the older ones.
    static void DeleteOldStages(SaveFileMetadata current) {
        // Example: stagesKept 3 gives 2, so the current save plus the two newest other stages of
        // the run remain. Favorites are neither counted nor deleted.
        int count = Math.Max(0, ProperSaveMultiSave.stagesKept.Value - 1);
        foreach (var save in Saves
            .Where(save => !ReferenceEquals(save, current) && GetInfo(save)?.RunId == runId && !IsFavorite(save))
            .OrderByDescending(save => save.Header?.SaveDate ?? default)
            .Skip(count)
            .ToList()) {
            Delete(save);
        }
    }

    // Compares the real date rather than the sort order.
    static void DeleteOldest(SaveFileMetadata current) {
        int max = ProperSaveMultiSave.maxSaves.Value;
        // A max of 0 or less turns this off.
        if (max <= 0 || Saves.Count <= max)
            return;
        // Example: max 10 with 12 saves deletes the 2 oldest; the count is taken before deleting.
        // Favorites and the current save are excluded, so more than max saves can remain.
        foreach (var save in Saves
            .Where(save => !ReferenceEquals(save, current) && !IsFavorite(save))
            .OrderBy(save => save.Header?.SaveDate ?? default)
            .Take(Saves.Count - max)
            .ToList()) {
            Log.Info($"More than {max} saves, deleting the oldest one ({ save.Header?.SaveDate:g})");
            Delete(save);
        }
    }

    public static void Export(SaveFileMetadata save, string path) {
        // Expects a save with a file path. Without info, the export is just the save bytes.
        var bytes = Files.ReadAllBytes(save.FilePath.Value);
        using var file = File.Create(path);
        file.Write(bytes, 0, bytes.Length);
        var info = GetInfo(save);
        if (info == null)
            return;
        var json = Encoding.UTF8.GetBytes(info.ToJson());
        file.Write(json, 0, json.Length);
        // The length uses BitConverter's machine byte order, which TakeInfo reads back the same
        // way.
        file.Write(BitConverter.GetBytes(json.Length), 0, 4);
        file.Write(EXPORT_MARKER, 0, EXPORT_MARKER.Length);
    }

    // Imported as a new run.
    public static SaveFileMetadata Import(string path) {
        var bytes = File.ReadAllBytes(path);
        // Strips any trailer, leaving only the save bytes.
        var info = TakeInfo(ref bytes);
        // The header is parsed here, before Add writes any file.
        using (var reader = new BinaryReader(new MemoryStream(bytes)))
            SaveFileHeader.Read(reader);
        // A new run id keeps the import out of the pruning of any existing run.
        return Add(bytes, info?.CopyAs(SaveInfo.NewRunId()));
    }

    // Copied as a new run.
    public static SaveFileMetadata Duplicate(SaveFileMetadata save) {
        // Copies the file bytes and info under a new run id, so the copy is pruned apart from the
        // original.
        return Add(Files.ReadAllBytes(save.FilePath.Value), GetInfo(save)?.CopyAs(SaveInfo.NewRunId()));
    }

    static SaveFileMetadata Add(byte[] bytes, SaveInfo info) {
        var save = new SaveFileMetadata();
        // Draws GUID names until one is unused.
        do {
            save.FileName = Guid.NewGuid().ToString();
        } while (Files.FileExists(save.FilePath.Value));
        Files.WriteAllBytes(save.FilePath.Value, bytes);
        // Read so that the sorting below has the header.
        save.ReadHeader();
        if (info != null)
            WriteInfo(save, info);
        // The new save is listed and sorted even when it has no info.
        Saves.Add(save);
        Sort();
        return save;
    }

    // An exported file is the save, then the info as JSON, its byte count in
    // four bytes and the marker. A file without the marker is a plain save.
    static SaveInfo TakeInfo(ref byte[] bytes) {
        int marker = bytes.Length - EXPORT_MARKER.Length;
        // Fewer than 4 bytes before the marker leaves no room for the length.
        if (marker < 4)
            return null;
        for (int i = 0; i < EXPORT_MARKER.Length; i++) {
            if (bytes[marker + i] != EXPORT_MARKER[i])
                return null;
        }
        // Example: 1000 bytes put the marker at 992, the length in bytes 988 to 991; a length of
        // 100 gives start 888, so the JSON is bytes 888 to 987 and the save is cut to 888 bytes.
        var length = BitConverter.ToInt32(bytes, marker - 4);
        var start = marker - 4 - length;
        // A bad length returns null and leaves the bytes untouched.
        if (length <= 0 || start < 0)
            return null;
        var info = SaveInfo.FromJson(Encoding.UTF8.GetString(bytes, start, length));
        Array.Resize(ref bytes, start);
        return info;
    }

    static void Sort() {
        // Saves whose content hash matches the current one come first, newest first in each group.
        var sorted = Saves
            .OrderByDescending(save => save.Header?.ContentHash == ProperSavePlugin.ContentHash)
            .ThenByDescending(save => save.Header?.SaveDate ?? default)
            .ToList();
        // Refills the same list instead of replacing it, since Saves is ProperSave's shared list.
        Saves.Clear();
        Saves.AddRange(sorted);
    }
}
