/*
 * Reads a DWG drawing through the Teigha libraries and writes the strings of its single-line and
 * multi-line text entities to a UTF-16 text file, one WriteLine per entity. Main checks the
 * arguments and dispatches on the input type. DWGExtract starts a Teigha memory transaction,
 * initializes the system services, opens the database and output file, and walks every block table
 * record. ExtractBlock then writes each text entity's string, and Teigha is uninitialized after
 * the run even when it fails.
 */
using System;
using System.Text;
using Teigha.TD;
using Teigha.Core;
using System.IO;


namespace TeighaTextExport
{
     class Program
    {
        static void Main(string[] args)
        {
             // Expects input path, input type and output path; any other count exits silently.
             if (args.Length != 3) return;

            string in_file = args[0];
            string in_type = args[1];
            string out_file = args[2];

            try
            {
                // Only "dwg", in any letter case, is handled; any other type does nothing and
                // creates no output file.
                if (in_type.ToLower() == "dwg")
                {
                    DWGExtract(in_file, out_file);
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is printed, and the exit code stays 0.
                System.Console.WriteLine(ex.Message);
            }

        }

        static void DWGExtract(string dwg, string out_file)
        {
            MemoryManager memMgr = MemoryManager.GetMemoryManager();
            // The transaction is stopped in the finally block, so objects allocated during the run
            // are released together.
            MemoryTransaction mt = memMgr.StartTransaction();

            try
            {
                ExSystemServices ess = new ExSystemServices();
                ExHostAppServices has = new ExHostAppServices();

                // disable logging
                has.disableOutput(true);

                OdDbDatabase db = null;

                //initialize Teigha systems
                TD_Db.odInitialize(ess);
                //open database
                db = has.readFile(dwg, true, true, FileShareMode.kShareDenyNo);

                // FileMode.Create truncates an existing output file, and FileShare.Read lets other
                // processes read it while it is written.
                using (FileStream f_stream = File.Open(out_file, FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.Read))
                {
                    using (var writer = new StreamWriter(f_stream, Encoding.Unicode))
                    {
                        OdDbObjectId btId = db.getBlockTableId();

                        // These early returns still pass through the using blocks and the finally
                        // block, leaving an empty output file.
                        if (btId == null) return;
                        using (OdDbBlockTable bt = (OdDbBlockTable)btId.openObject(OpenMode.kForRead))
                        {
                            if (bt == null) return;
                            ExtractBlockTable(bt, writer);
                        }
                    }
                }
            }
            finally
            {
                memMgr.StopTransaction(mt);
                TD_Db.odUninitialize();
            }
        }

        static void ExtractBlockTable(OdDbBlockTable block_table, StreamWriter writer)
        {
            // Every record is visited, including layouts and block definitions, so text inside a
            // block definition is written once, however many times it is inserted.
            OdDbBlockTableIterator block_table_iterator = (OdDbBlockTableIterator)block_table.newIterator();
            if (block_table_iterator == null) return;

            block_table_iterator.start();
            for (; !block_table_iterator.done(); block_table_iterator.step())
            {
                OdDbObjectId obId = block_table_iterator.getRecordId();
                if (obId == null) continue;

                OdDbBlockTableRecord block_rec = (OdDbBlockTableRecord)obId.openObject(OpenMode.kForRead);
                if (block_rec == null) continue;

                ExtractBlock(writer, block_rec);
            }
        }

        static void ExtractBlock(StreamWriter writer, OdDbBlockTableRecord block)
        {
            
            OdDbObjectIterator obj_iterator =  block.newIterator();
            if (obj_iterator == null) return;

            obj_iterator.start();
            for (; !obj_iterator.done(); obj_iterator.step())
            {
                // Entities of any other type are skipped.
                OdDbEntity ent = obj_iterator.entity(OpenMode.kForRead);
                if (ent == null) continue;

                if (ent is OdDbText dbtext)
                {
                    writer.WriteLine(dbtext.textString());
                }
                else if (ent is OdDbMText dbmtext)
                {
                    writer.WriteLine(dbmtext.contents());
                }
            }
        }
    }
}
