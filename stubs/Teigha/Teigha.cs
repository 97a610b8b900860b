// Stand-in for the Teigha .NET SDK, which no registry serves: only the members that Program.cs calls. readFile
// hands the reading of the drawing to libredwg through read.mjs, run by Node.js.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Teigha.Core
{
    public class MemoryTransaction { }

    // Managed objects need no freeing, so a transaction holds nothing.
    public class MemoryManager
    {
        public static MemoryManager GetMemoryManager() => new MemoryManager();
        public MemoryTransaction StartTransaction() => new MemoryTransaction();
        public void StopTransaction(MemoryTransaction transaction) { }
    }
}

namespace Teigha.TD
{
    public enum OpenMode { kForRead }
    public enum FileShareMode { kShareDenyNo }

    public class ExSystemServices { }

    public static class TD_Db
    {
        public static void odInitialize(ExSystemServices services) { }
        public static void odUninitialize() { }
    }

    public class ExHostAppServices
    {
        bool output_disabled;

        // When disabled, what libredwg prints while it reads is not shown.
        public void disableOutput(bool disable) { output_disabled = disable; }

        public OdDbDatabase readFile(string path, bool allowCPConversion, bool partialLoad, FileShareMode shareMode)
        {
            var info = new ProcessStartInfo("node") { RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "read.mjs"));
            info.ArgumentList.Add(path);
            using (Process node = Process.Start(info))
            {
                var errors = node.StandardError.ReadToEndAsync();
                string json = node.StandardOutput.ReadToEnd();
                node.WaitForExit();
                // On failure the script's last line on standard error says why.
                if (node.ExitCode != 0) throw new Exception(errors.Result.TrimEnd().Split('\n').Last());
                if (!output_disabled) Console.Error.Write(errors.Result);
                return new OdDbDatabase(new OdDbBlockTable(JsonSerializer.Deserialize<List<List<JsonElement>>>(json)
                    .Select(record => new OdDbBlockTableRecord(record.Select(ToEntity).ToList())).ToList()));
            }
        }

        static OdDbEntity ToEntity(JsonElement entity)
        {
            switch (entity.GetProperty("type").GetString())
            {
                case "TEXT": return new OdDbText(entity.GetProperty("text").GetString());
                case "MTEXT": return new OdDbMText(entity.GetProperty("text").GetString());
                default: return new OdDbEntity();
            }
        }
    }

    public class OdDbDatabase(OdDbBlockTable block_table)
    {
        public OdDbObjectId getBlockTableId() => new OdDbObjectId(block_table);
    }

    // Names an object of the database; opening it hands that object back.
    public class OdDbObjectId(object obj)
    {
        public object openObject(OpenMode mode) => obj;
    }

    public class OdDbBlockTable(List<OdDbBlockTableRecord> records) : IDisposable
    {
        public OdDbBlockTableIterator newIterator() => new OdDbBlockTableIterator(records);
        public void Dispose() { }
    }

    public class OdDbBlockTableRecord(List<OdDbEntity> entities)
    {
        public OdDbObjectIterator newIterator() => new OdDbObjectIterator(entities);
    }

    // Walks a list from its first item to its last.
    public class OdListIterator<T>(List<T> items)
    {
        int index;
        public void start() { index = 0; }
        public bool done() => index >= items.Count;
        public void step() { index++; }
        protected T current() => items[index];
    }

    public class OdDbBlockTableIterator(List<OdDbBlockTableRecord> records) : OdListIterator<OdDbBlockTableRecord>(records)
    {
        public OdDbObjectId getRecordId() => new OdDbObjectId(current());
    }

    public class OdDbObjectIterator(List<OdDbEntity> entities) : OdListIterator<OdDbEntity>(entities)
    {
        public OdDbEntity entity(OpenMode mode) => current();
    }

    public class OdDbEntity { }

    public class OdDbText(string text) : OdDbEntity
    {
        public string textString() => text;
    }

    // The raw contents as stored, formatting codes and all.
    public class OdDbMText(string contents_string) : OdDbEntity
    {
        public string contents() => contents_string;
    }
}
