/*
 * Picks the NFC card reader from the LKS_NFC_READER environment variable: 999 gives a
 * file-watching virtual reader, 204 or a missing or non-numeric value gives the plug-in reader,
 * and any other number gives null. NFCReaderPlugIn loads the reader in its constructor. If a
 * CardReader_NNN.wpk file exists, it copies it to an .exe, runs that with "-y", and deletes the
 * .wpk once the exit code is 0. It then loads CardReader_NNN.dll, preferring the copy in a
 * subfolder of the same name, and creates the first matching ICardReader type. It registers a
 * native callback through Init. Card reads reach OnDataRead only between StartReader and
 * StopReader.
 */
using CardReader_Interface;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using WELVOLIA.Common.Interfaces;

namespace WELVOLIA.Common.DeviceAsKeyboardReaders
{
  static class NFCReaderFactory
  {
    private const int SCR3310_READER_MODEL = 204;
    private const int VIRTUAL_NFC_READER_MODEL = 999;

    static internal IDataReadingDevice Builder()
    {
      int nfcReaderModel;

      // An unset or non-numeric variable falls back to model 204.
      if (!int.TryParse(Environment.GetEnvironmentVariable("LKS_NFC_READER"), out nfcReaderModel))
      {
        nfcReaderModel = SCR3310_READER_MODEL;
      }
      switch (nfcReaderModel)
      {
        case VIRTUAL_NFC_READER_MODEL:
          return new VirtualNFCReader(Environment.CurrentDirectory);
        case SCR3310_READER_MODEL:
          return new NFCReaderPlugIn(nfcReaderModel);
        default:
          // Callers get null for any unknown model number.
          return null;
      }
    }
  }

  public class NFCReaderPlugIn : IDataReadingDevice
  {
    private Boolean _started;
    private ICardReader _innerReader;

    public event DataDeviceReaderNotifyEvent OnDataRead;

    /// <summary>
    /// If no type matches, it still returns true and leaves Model null, so the constructor checks
    /// _innerReader, not the result.
    /// </summary>
    private bool LoadModel(String ModelStore, String ModelName, out ICardReader Model, out String ErrorMessage)
    {
      Model = null;
      ErrorMessage = "Unknown error";

      try
      {
        // Load an assembly from ModelStore.
        FileInfo _model_dll_finfo = new FileInfo(ModelStore);

        if (!File.Exists(_model_dll_finfo.FullName))
        {
          ErrorMessage = "Store Not Found: " + ModelStore + ", Path: " + _model_dll_finfo.FullName;
          return false;
        }

        Assembly assembly = Assembly.LoadFrom(_model_dll_finfo.FullName);

        // Get type of class from ModelName
        foreach (Type t in assembly.GetTypes())
        {
          // Types are matched by the name of the interface they implement.
          if (t.GetInterface("ICardReader") != null)
          {
            // An empty ModelName accepts the first reader type. Otherwise the type's full name
            // must contain ModelName, for example "CardReader_204", and the first match in
            // GetTypes order wins.
            if (String.IsNullOrEmpty(ModelName) || (t.FullName.Contains(ModelName)))
            {
              // Return a class instance
              try
              {
                Model = (ICardReader)assembly.CreateInstance(t.FullName);

                return true;
              }
              catch (Exception _ex)
              {
                ErrorMessage = String.Format("Store: {0}, Model: {1}, CreateInstance() failed. Exception: {2}", ModelStore, ModelName, _ex.Message);

                return false;
              }
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        ErrorMessage = String.Format("Store: {0}, Model: {1}, Exception: {2}", ModelStore, ModelName, ex.Message);

        return false;
      }

    } // LoadModel

    private void LoadModelFromDll(Int32 Model)
    {
      try
      {
        String _path;
        String _errors;
        String _dll;
        String _newDLLName;
        String _newDLLNameWorkspace;
        String _dllNameExe;

        // Pads the model to three digits: 204 gives "CardReader_204" and 5 gives "CardReader_005".
        _newDLLName = String.Format("CardReader_{0}", Model.ToString("000"));
        _dll = String.Format("{0}.dll", _newDLLName);

        _path = _newDLLName;

        _newDLLNameWorkspace = String.Format("CardReader_{0}.wpk", Model.ToString("000"));
        _dllNameExe = String.Format("CardReader_{0}.exe", Model.ToString("000"));

        // First run the wpk file to extract its changes into the new dll file.
        if (File.Exists(_newDLLNameWorkspace))
        {
          try
          {
            try
            {
              // The .wpk is kept unless the extracted program exits with 0, so a failed extraction
              // is tried again on the next construction.
              File.Copy(_newDLLNameWorkspace, _dllNameExe, true);
              Process _proc = Process.Start(_dllNameExe, "-y");
              _proc.WaitForExit();
              if (_proc.ExitCode == 0)
              {
                try
                {
                  File.Delete(_newDLLNameWorkspace);
                }
                catch
                {
                }
              }
            }
            catch
            {
            }
            finally
            {
              // Removes the copied .exe with up to 10 tries, one second apart, stopping as soon as
              // the file is gone.
              for (Int32 _retries = 0; _retries < 10; _retries++)
              {
                if (!File.Exists(_dllNameExe))
                {
                  break;
                }

                try
                {
                  File.Delete(_dllNameExe);
                }
                catch
                {
                }

                System.Threading.Thread.Sleep(1000);
              } // for
            }
          } // try
          catch
          {
          }
        }

        // Check if the card reader has a new dll.
        if (File.Exists(Path.Combine(_path, _dll)))
        {
          _dll = Path.Combine(_path, _dll);
        }

        // Failures are not reported; the reader is just left without an inner reader and never
        // raises events.
        if (!LoadModel(_dll, _newDLLName, out _innerReader, out _errors))
        {
          _innerReader = null;
        }
      }
      catch
      {
      }

    } // LoadModelFromDll

    internal NFCReaderPlugIn(Int32 model)
    {
      _started = false;
      LoadModelFromDll(model);
      if (_innerReader != null)
      {
        // Keeping the delegate in a field keeps it from being garbage-collected while native code
        // holds its function pointer.
        _event = CardReadEventHandler;
        _innerReader.Init("COMx", Marshal.GetFunctionPointerForDelegate(_event));
      }
    }
    CardReaderEvent _event;

    private void CardReadEventHandler(TYPE_CARD_EVENT EventCode, String CardData, String CardData2)
    {
      // Only card-read events are forwarded, and only after StartReader. CardData2 is not used.
      if (_started && EventCode == TYPE_CARD_EVENT.CARD_EVENT_CARD_READ)
      {
        if (OnDataRead != null)
        {
          OnDataRead(this, CardData);
        }
      }
    }

    /// <summary>
    /// Start and Stop only gate event forwarding; the inner reader stays initialised throughout.
    /// </summary>
    public void StartReader()
    {
      _started = true;
    }

    public void StopReader()
    {
      _started = false;
    }
  }
}
