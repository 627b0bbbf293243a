/*
 * Runs a collection-file import on a background thread and passes what the importer reports on to
 * subscribers. The constructor picks the importer class by name from ImportInfo.FileType, hooks
 * the importer's read event to NotifyEvent, and creates the worker thread without starting it.
 * StartImporting starts that thread, which calls Validate and then Import once; StopImporting
 * aborts it if it is still running. Each item the importer raises goes through NotifyEvent to
 * ImportedReceivedEvent, and exceptions from handlers are logged, not rethrown.
 */
using System;
using System.Threading;
using Bralavia.Logger;
using Bralavia.Utilities;


namespace WELVOLIA.Common.CollectionImport
{
    public class ImportManager 
    {
        private IImportCollectionFile  m_import_file;
        private WaitableQueue          m_queue;
        private Thread                 m_thread;
        private ManualResetEvent       ev_pending      = new ManualResetEvent(false);
        private ManualResetEvent       ev_end_of_file  = new ManualResetEvent(false);

        public event ImportedReadEventHandler ImportedReceivedEvent;

        //------------------------------------------------------------------------------
        // PURPOSE: ImportManager constructor
        //
        //  PARAMS:
        //     - INPUT:
        //           - ImportInfo  _import_info          ( File and format information for the import file )
        //
        //     - OUTPUT: 
        //
        // RETURNS:
        //
        //   NOTES:
        //
        public ImportManager(ImportInfo _import_info)
        {
            try
            { 
                Type objectType;
                // The class name is the enum member name of FileType, so the importer must be in
                // this namespace. Without an assembly-qualified name, Type.GetType searches only
                // the calling assembly and mscorlib.
                objectType    = Type.GetType("WELVOLIA.Common.CollectionImport." + _import_info.FileType);
                // Activator needs a public constructor on the importer that takes an ImportInfo.
                m_import_file = (IImportCollectionFile) Activator.CreateInstance(objectType, _import_info);
                m_import_file.ImportedReadEvent += new ImportedReadEventHandler(NotifyEvent);

                m_queue = new WaitableQueue();
                m_thread = new Thread(new ThreadStart(ImportedThread));
            } 
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }// ImportManager 

        //------------------------------------------------------------------------------
        // PURPOSE: Start importing process
        //
        //  PARAMS:
        //     - INPUT:
        //         
        //
        //     - OUTPUT: 
        //
        // RETURNS:
        //
        //   NOTES:
        //
        public void StartImporting()
        {
            // A Thread can be started only once; a second call throws ThreadStateException.
            m_thread.Start();
        } // StartImporting


        //------------------------------------------------------------------------------
        // PURPOSE: Stop importing process
        //
        //  PARAMS:
        //     - INPUT:
        //
        //     - OUTPUT: 
        //
        // RETURNS:
        //
        //   NOTES:
        //
        public void StopImporting()
        {
            if (m_thread != null && m_thread.IsAlive) //If a thread is called to start but not finish, the thread.IsAlive = false; therefore, I add a check for null
            {
                m_thread.Abort();
            }
        } // StopImporting


        //------------------------------------------------------------------------------
        // PURPOSE: Processing thread
        //
        //  PARAMS:
        //     - INPUT:
        //
        //     - OUTPUT: 
        //
        // RETURNS:
        //
        //   NOTES:
        //
        public void ImportedThread()
        {
            try
            {
                // Validate and Import share one try block, so if Validate throws, Import is
                // skipped and the exception is only logged.
                m_import_file.Validate();
                m_import_file.Import();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        } // ImportedThread


        private void NotifyEvent(IImported IImported)
        {
            try
            {
                // Handlers run on whichever thread the importer raises its event from.
                if (ImportedReceivedEvent != null)
                {
                    ImportedReceivedEvent(IImported);
                }
            }
            catch (ObjectDisposedException ex)
            {
                // An ObjectDisposedException from a handler is logged as an error rather than as
                // an exception; neither case reaches the importer.
                Log.Error("Se cerró la ventana de forma inesperada durante la inserción de elementos en UI: " + ex.Message);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        } // NotifyEvent
    }
}
