/*
 * Stands in for an NFC reader by watching NFCCard.txt in a given folder. Each write to the file
 * raises OnDataRead with its text. A read of the same card within 5 seconds of the last accepted
 * one is dropped. Events flow only between StartReader and StopReader, which toggle the watcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WELVOLIA.Common.Interfaces;

namespace WELVOLIA.Common.DeviceAsKeyboardReaders
{
  internal class VirtualNFCReader : IDataReadingDevice
  {
    /// <summary>
    /// The watcher reacts only to last-write changes of NFCCard.txt, directly in the folder passed
    /// to the constructor.
    /// </summary>
    private FileSystemWatcher _watcher;
    private readonly Stopwatch _stopper;
    private String _lastRead = "";

    public event DataDeviceReaderNotifyEvent OnDataRead;

    public VirtualNFCReader(String cardPath)
    {
      _stopper = new Stopwatch();
      FileWatcherInitialization(cardPath);
    }

    public void StartReader()
    {
      _watcher.EnableRaisingEvents = true;
    }

    public void StopReader()
    {
      _watcher.EnableRaisingEvents = false;
    }

    private void FileWatcherInitialization(String cardPath)
    {
      _watcher = new FileSystemWatcher(cardPath);
      _watcher.NotifyFilter = NotifyFilters.LastWrite;
      _watcher.Changed += OnCardFileCreatedOrChanged;
      _watcher.Filter = "NFCCard.txt";
      _watcher.IncludeSubdirectories = false;
    }

    private String ReadNFCCard(String nfcFile)
    {
      // Waits 2 seconds for the writer to finish, then tries up to 10 reads 100 ms apart. It
      // returns "" if every read fails, and the caller ignores that.
      Thread.Sleep(2000);

      for (Int32 _retries = 0; _retries < 10; _retries++)
      {
        try
        {
          return File.ReadAllText(nfcFile);
        }
        catch
        {
          Thread.Sleep(100);
        }
      }

      return "";
    }

    private void OnCardFileCreatedOrChanged(object sender, FileSystemEventArgs e)
    {
      // Without a subscriber the file is not read at all.
      if (OnDataRead != null)
      {
        String _card = ReadNFCCard(e.FullPath);

        if (_card != "")
        {
          // Ignore the same card read again within five seconds
          if (_card == _lastRead && _stopper.IsRunning && _stopper.ElapsedMilliseconds < 5000)
          {
            return;
          }

          // The five-second window is measured from this accepted read, so a different card
          // restarts it.
          _stopper.Stop();
          _stopper.Reset();
          _stopper.Start();

          _lastRead = _card;
          OnDataRead(this, _lastRead);
        }
      }
    }
  }
}
