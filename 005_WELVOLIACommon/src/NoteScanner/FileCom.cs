using System;

using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using System.Timers;
using System.Reflection;

using System.Net.Sockets;
using WELVOLIA.Common;
using Bralavia.Logger;

namespace WELVOLIA.Common.NoteScanner
{
  public class FileCom : ICommunication
  {
    // Attributes

    StreamReader m_reader;

    #region Constuctors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="Params">Serial port params</param>
    public FileCom(Object Params)
    {
    }

    #endregion

    #region ICommunication Members
    /// <summary>
    /// Initializes communication.
    /// </summary>
    /// <param name="Params">Communication configuration parameters</param>
    /// <returns>Returns true if correct</returns>
    public bool Initialize(object Params)
    {
      string _path;

      try
      {
        // CodeBase is a URI, so the first six characters are removed after appending the file name
        // to leave a local path; this assumes a "file:\" style prefix of exactly that length.
        _path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
        _path += "\\VirtualCounter.txt";
        _path = _path.Remove(0, 6);
        // The file name is fixed and must sit next to the executing assembly; any failure to open
        // it makes Initialize return false after logging.
        m_reader = new StreamReader(_path);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }

    /// <summary>
    /// Returns True when the connection has been initialized
    /// </summary>
    public bool IsInitialized()
    {
      if (m_reader == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Sends the command passed as parameter.
    /// </summary>
    /// <param name="Command">Command to be sent</param>
    /// <returns>Returns true if command cas sent</returns>
    public bool SendCommand(string Command)
    {
      // Commands go nowhere in file mode, so every send reports success.
      return true;
    }

    /// <summary>
    /// Receives a command from the file
    /// </summary>
    /// <param name="Command">Command received</param>
    /// <returns>Returns true if a command can be read</returns>
    public bool ReceiveCommand(out string Command)
    {
      string _line;
      try
      {
        Command = "";


        // ReadLine returns null at end of file, which is reported as "no message" rather than an
        // error; Command is then left empty.
        _line = m_reader.ReadLine();

        if (_line != null)
        {
          Command = _line;

          return true;
        }

        return false;

      }
      catch (Exception ex)
      {

        throw ex;
      }
    }

    /// <summary>
    /// Closes the file.
    /// </summary>
    public bool CloseConnection()
    {
      // Safe to call more than once, because the reader is cleared after closing.
      if (m_reader != null)
      {
        m_reader.Close();
        m_reader = null;
      }

      return true;
    }

    #endregion

  } // FileCom
}
