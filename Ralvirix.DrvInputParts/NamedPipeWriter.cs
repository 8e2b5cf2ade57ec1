/*
 * Sends one request line to a local named pipe server and turns its first reply into a success
 * flag.
 */
using System;
using System.Text;
using System.IO.Pipes;
using System.IO;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.DrvInputParts {
  class NamedPipeWriter {
    /// <summary>
    /// Connect timeout in milliseconds; 180000 is three minutes.
    /// </summary>
    private static readonly int CONNECT_TIMEOUT = 180000;

    private string pipeName;
    private NamedPipeClientStream pipeStream;

    public NamedPipeWriter(string pipeName) {
      this.pipeName = pipeName;
    }

    /// <summary>
    /// Returns true only when the first reply is "1", and false for any other reply or a connect
    /// timeout. If the server closes the pipe without replying, or the stream is already disposed,
    /// it returns true.
    /// </summary>
    public bool Sender(string request) {
      pipeStream = new NamedPipeClientStream(pipeName);
      try {
        pipeStream.Connect(CONNECT_TIMEOUT);
      } catch (TimeoutException) {
        Logger.Error("Cannot connect pipe." + pipeName);
        return false;
      }

      bool result = true;
      try {
        using (StreamWriter sw = new StreamWriter(pipeStream, Encoding.UTF8)) {
          sw.WriteLine(request);
          sw.Flush();

          using (StreamReader sr = new StreamReader(pipeStream, Encoding.UTF8)) {
            string s;
            while ((s = sr.ReadLine()) != null) {
              Logger.Debug("Response: " + s);

              if (s == "1") {
                return result = true;
              } else {
                return result = false;
              }
            }
          }
        }
      } catch (ObjectDisposedException) {
        return result;
      }

      return true;
    }
  }
}
