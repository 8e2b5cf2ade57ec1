/*
 * Wraps the Windows print spooler API to read details of an installed printer queue: its level-2
 * printer record, its port, the port's monitor, a TCP/IP host address and the driver record. It
 * also runs a DocumentProperties dialog that turns a PrintTicket into a DEVMODE and back. Most
 * queries open the queue with OpenPrinter, call once with no buffer to learn the size, allocate,
 * call again to fill, marshal the result into a struct declared here, then close the handle and
 * free the buffer in finally. Port queries take pPortName from GetPrinterInfo and pass it to the
 * nested Internal class. Internal enumerates every port to find the monitor and, for TCPMON ports,
 * asks the port's Xcv object for its host address. No state is kept between calls.
 */
using System;
using System.ComponentModel;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.PrintUtil
{
    /// <summary>
    /// This structure contains information about an installed printer queue.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public struct PRINTER_INFO_2
    {
        /// <summary>
        /// Field order and types follow the spooler's level-2 printer record, which GetPrinter
        /// writes into the buffer; moving, adding or retyping a field shifts every later field
        /// during marshaling.
        /// </summary>
        public string pServerName;
        public string pPrinterName;
        public string pShareName;
        public string pPortName;
        public string pDriverName;
        public string pComment;
        public string pLocation;
        /// <summary>
        /// Kept as raw pointers because they point at variable-size native data that sequential
        /// marshaling cannot convert into managed objects.
        /// </summary>
        public IntPtr pDevMode;
        public string pSepFile;
        public string pPrintProcessor;
        public string pDatatype;
        public string pParameters;
        public IntPtr pSecurityDescriptor;
        public UInt32 Attributes;
        public UInt32 Priority;
        public UInt32 DefaultPriority;
        public UInt32 StartTime;
        public UInt32 UntilTime;
        public UInt32 Status;
        public UInt32 cJobs;
        public UInt32 AveragePPM;
    }

    /// <summary>
    /// This structure contains information about a port.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public struct PORT_INFO_2
    {
        /// <summary>
        /// Field order follows the spooler's level-2 port record returned by EnumPorts. The
        /// marshaled size of this struct is also the stride used to step through the port array.
        /// </summary>
        public string pPortName;
        public string pMonitorName;
        public string pDescription;
        public uint fPortType;
        public uint Reserved;
    }

    /// <summary>
    /// This structure describes the version and location of the printer driver.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public struct DRIVER_INFO_2
    {
        /// <summary>
        /// Field order follows the spooler's level-2 driver record returned by GetPrinterDriver;
        /// pConfigFile is the field GetDriverConfigFileName reads.
        /// </summary>
        public uint cVersion;
        public string pName;
        public string pEnvironment;
        public string pDriverPath;
        public string pDataFile;
        public string pConfigFile;
    }

    /// <summary>
    /// Defines internal PDL names.
    /// </summary>
    public enum PDL
    {
        /// <summary>
        /// Members take consecutive values from 0 in the order written, so inserting a member
        /// shifts the numeric value of every member after it.
        /// </summary>
        PCL5e = 0, PCL6, PCL6_KIM_EXP, PCL6_KIM_DOM, Reserved, YAPD_PDF, YAPD_EMF, YAPD_TIFF, GDI_Driver, RPCS_KIM_Generic, YAPD_RPCS_DOM,
        YAPD_RPCS_EXP, CommonPDL, YAPD_RPCSR_EXP, YAPD_RPCSR_DOM, YAPD_PS3_EXP, YAPD_PS3_DOM, YAPD_PCL5, PCFAX_Generic_DOM, PCFAX_Generic_EXP,
        YAPD_UD_PCL6, YAPD_UD_PS3, YAPD_XPS, Unknown
    }

    /// <summary>
    /// Defines internal OEM names.
    /// </summary>
    public enum OemName
    {
        /// <summary>
        /// Values are also implicit and consecutive from 0, so the order of members sets their
        /// numbers.
        /// </summary>
        Family = 0, RALVIRIX, RalvirixPrintingSolution, Founder, Gestetner, HITACHI_KOHKI, IBM, InfoPrint, IKON, infotec, LANIER, Lenovo, NRG, SamSung, SAVIN, Stone, TOSHIBA_TEC, CASIO, Suton, GelSprinter, Sindoh, STANDARD, KMBJ, OEMGeneric, Unknown
    }

    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the runtime's stack-walk permission check for unmanaged
    /// calls on every P/Invoke in this class.
    /// </summary>
    [System.Security.SecurityCritical, System.Security.SuppressUnmanagedCodeSecurity]
    internal static class PrintSpoolerNativeMethods
    {
        /// <summary>
        /// Mode flags for DocumentProperties. DM_PROMPT and DM_IN_PROMPT share the value 4. The
        /// dialog call combines out buffer, in buffer and prompt, which gives 2 | 8 | 4 = 14.
        /// </summary>
        internal const int DM_OUT_BUFFER = 2;
        internal const int DM_PROMPT = 4;
        internal const int DM_IN_PROMPT = 4;
        internal const int DM_IN_BUFFER = 8;

        #region details of printer

        /// <summary>
        /// A handle from a successful call must be released with ClosePrinter. A null pDefault
        /// opens the queue with default access.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool OpenPrinter(string pPrinterName, out IntPtr hPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        internal static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Called twice by its users: first with a null buffer and size 0 to read pcbNeeded, then
        /// with a buffer of that size.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

        /// <summary>
        /// A null pName enumerates ports on the local machine; pcReturned gives the number of
        /// records packed at the start of the buffer.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool EnumPorts(string pName, uint Level, IntPtr pPort, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

        /// <summary>
        /// A zero pEnvironment asks for the driver of the current environment; the sizing pattern
        /// is the same as GetPrinter's.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool GetPrinterDriver(IntPtr hPrinter, IntPtr pEnvironment, int Level, IntPtr pDriverInfo, int cbBuf, out int pcbNeeded);

        /// <summary>
        /// Bound to the wide entry point so that pszDataName is passed as a UTF-16 string whatever
        /// the platform default.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "XcvDataW", SetLastError = true)]
        internal static extern bool XcvData(IntPtr hXcv, [MarshalAs(UnmanagedType.LPWStr)] string pszDataName, IntPtr pInputData, uint cbInputData, IntPtr pOutputData, uint cbOutputData, out uint pcbOutputNeeded, out uint pwdStatus);

        #endregion

        #region document properities

        /// <summary>
        /// With fMode 0 the call returns the byte size of the DEVMODE buffer. With prompt and
        /// buffer flags it returns 1 when the dialog is confirmed. Negative values mean failure.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        internal static extern int DocumentProperties(IntPtr hwnd,
                                                      IntPtr hPrinter,
                                                      [MarshalAs(UnmanagedType.LPWStr)] string pDeviceName,
                                                      IntPtr pDevModeOutput,
                                                      IntPtr pDevModeInput,
                                                      int fMode);
        #endregion
    }

    /// <summary>
    /// It is utility of printer and associated printer driver
    /// </summary>
    public class PrintSpoolerAPIAccessor
    {
        /// <summary>
        /// Get printer information
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <returns>printer information</returns>
        public static PRINTER_INFO_2 GetPrinterInfo(string printerName)
        {
            IntPtr hPrinter;
            int lastError;
            // If the open fails no handle exists, so the method throws before the try block, whose
            // finally would close the handle.
            if (!PrintSpoolerNativeMethods.OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                lastError = Marshal.GetLastWin32Error();
                Logger.Error(string.Format("OpenPrinter failed [{0}]", lastError));
                throw new System.ComponentModel.Win32Exception(lastError);
            }

            IntPtr buffer = IntPtr.Zero;
            try
            {
                int byteNeeded;

                Int32 dwBytesNeeded = 0;
                // The return value is ignored on purpose, because this sizing call fails with an
                // empty buffer; only dwBytesNeeded is used.
                PrintSpoolerNativeMethods.GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out dwBytesNeeded);
                // A size of zero means the call failed for some reason other than a short buffer,
                // so there is nothing to allocate.
                if (dwBytesNeeded <= 0)
                {
                    Logger.Error("GetPrinter failed.");
                    throw new Exception("GetPrinter failed.");
                }
                buffer = Marshal.AllocHGlobal(dwBytesNeeded);
                // The second call has exactly the requested size; a failure here reports the real
                // Win32 error code.
                if (!PrintSpoolerNativeMethods.GetPrinter(hPrinter, 2, buffer, dwBytesNeeded, out byteNeeded))
                {
                    lastError = Marshal.GetLastWin32Error();
                    Logger.Error(string.Format("GetPrinter failed [{0}]", lastError));
                    throw new System.ComponentModel.Win32Exception(lastError);
                }
                // The string fields are read out into the returned struct here, before finally
                // frees the native buffer.
                PRINTER_INFO_2 info = (PRINTER_INFO_2)Marshal.PtrToStructure(buffer, typeof(PRINTER_INFO_2));
                return info;
            }
            finally
            {
                // Runs on every path after a successful open, including the throws above; freeing
                // a buffer still at IntPtr.Zero does nothing.
                PrintSpoolerNativeMethods.ClosePrinter(hPrinter);
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Get port of print queue 
        /// </summary>
        /// <param name="printerName">queue name</param>
        /// <returns>port</returns>
        public static string GetPortName(string printerName)
        {
            // Does not check for an empty name, so errors from GetPrinterInfo reach the caller as
            // exceptions.
            PRINTER_INFO_2 info = GetPrinterInfo(printerName);
            return info.pPortName;
        }

        /// <summary>
        /// Get monitor name of print queue
        /// </summary>
        /// <param name="printerName">printerName</param>
        /// <returns>monitor name</returns>
        public static string GetMonitorName(string printerName)
        {
            // An empty or null name returns null without touching the spooler; a name for a queue
            // that does not exist still throws from GetPrinterInfo.
            if (string.IsNullOrEmpty(printerName))
                return null;

            string monitor = null;
            
            PRINTER_INFO_2 info = PrintSpoolerAPIAccessor.GetPrinterInfo(printerName);
            string port = info.pPortName;

            // Internal.GetMonitorName swallows its own failures, so a port that is not found or a
            // failed enumeration both come back as null.
            monitor = Internal.GetMonitorName(port);

            if (string.IsNullOrEmpty(monitor))
            {
                Logger.Info(string.Format("{0}'s monitor is not able to get.", printerName));
            }

            return monitor;
        }

        /// <summary>
        /// "Standard TCP/IP" or "LPR"
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public static bool IsTCPMon(string printerName)
        {
            // An empty name gives false instead of an exception.
            if (string.IsNullOrEmpty(printerName))
                return false;

            PRINTER_INFO_2 info = GetPrinterInfo(printerName);
            string port = info.pPortName;

            // True only when the port's monitor is TCPMON.DLL, compared without regard to letter
            // case.
            return Internal.IsTCPMon(port);
        }

        /// <summary>
        /// Get host address of print queue
        /// </summary>
        /// <param name="printerName">printerName</param>
        /// <returns>host address</returns>
        public static string GetHostAddress(string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
                return null;

            string address = null;

            PRINTER_INFO_2 info = PrintSpoolerAPIAccessor.GetPrinterInfo(printerName);
            string port = info.pPortName;

            // Host addresses are requested only from TCPMON ports; for any other monitor the
            // method returns null and only logs at debug level.
            if (Internal.IsTCPMon(port))
            {
                // This can throw if the port's Xcv object cannot be opened. A nonzero monitor
                // status instead yields an empty string, which the check below handles like null.
                address = Internal.GetHostAddress(port);

                if (string.IsNullOrEmpty(address))
                {
                    Logger.Info(string.Format("{0}'s monitor is tcpmon but I cannot get host address.", printerName));
                }
            }
            else
            {
                Logger.Debug(string.Format("{0}'s monitor is not tcpmon, so I cannot get host address.", printerName));
            }

            return address;
        }

        /// <summary>
        /// Open "print setup" dialog box and get PrintTicket
        /// </summary>
        /// <param name="owner">parent window</param>
        /// <param name="printerName">printer name</param>
        /// <param name="printTicketIn">input print ticket</param>
        /// <returns></returns>
        public static PrintTicket DocumentProperties(IntPtr owner, string printerName, PrintTicket printTicketIn)
        {
            // Stays null, and is returned as null, when the printer cannot be opened, the dialog
            // is cancelled or any step throws.
            PrintTicket printTicketOut = null;

            IntPtr inBuffer = IntPtr.Zero;
            IntPtr outBuffer = IntPtr.Zero;

            IntPtr hPrinter = IntPtr.Zero;
            try
            {
                // The second argument is the client Print Schema version the converter works with.
                PrintTicketConverter ptConverter = new PrintTicketConverter(printerName, 1);
                // The incoming ticket is converted on top of the user's default DEVMODE, so
                // settings the ticket leaves out take the user defaults.
                Byte[] bDevMode = ptConverter.ConvertPrintTicketToDevMode(printTicketIn, BaseDevModeType.UserDefault);
                // The native call needs the DEVMODE in unmanaged memory, so the bytes are copied
                // into a buffer freed in finally.
                inBuffer = Marshal.AllocHGlobal(bDevMode.Length);
                Marshal.Copy(bDevMode, 0, inBuffer, bDevMode.Length);

                // Returns early without an exception; finally still runs and frees inBuffer.
                if (!PrintSpoolerNativeMethods.OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                {
                    return null;
                }

                // fMode 0 only asks for the required output size. outBuffer is still zero here,
                // and the owner window is not used yet.
                int nBytes = PrintSpoolerNativeMethods.DocumentProperties(IntPtr.Zero, hPrinter, printerName, outBuffer, inBuffer, 0);

                outBuffer = Marshal.AllocHGlobal(nBytes);
                // Shows the dialog parented to owner, starts it from inBuffer, and writes the
                // user's result into outBuffer; the flags add up to 14.
                int nResult = PrintSpoolerNativeMethods.DocumentProperties(owner, hPrinter, printerName, outBuffer, inBuffer, PrintSpoolerNativeMethods.DM_OUT_BUFFER | PrintSpoolerNativeMethods.DM_IN_BUFFER | PrintSpoolerNativeMethods.DM_IN_PROMPT);

                // 1 means the user confirmed the dialog; cancel or failure leaves printTicketOut
                // null.
                if (nResult == 1)
                {
                    // Copies the whole nBytes block, including any driver-private data after the
                    // public DEVMODE fields, so the converter sees the full record.
                    byte[] bDevModeOut = new byte[nBytes];
                    Marshal.Copy(outBuffer, bDevModeOut, 0, nBytes);
                    printTicketOut = ptConverter.ConvertDevModeToPrintTicket(bDevModeOut);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the converter or from allocation are only logged at debug level;
                // the caller gets null.
                Logger.Debug("Failed to open [DocumentProperties] dialog." + e.Message);
            }
            finally
            {
                // Frees both buffers and closes the handle whether or not the dialog ran; buffers
                // still at IntPtr.Zero are ignored.
                Marshal.FreeHGlobal(inBuffer);
                Marshal.FreeHGlobal(outBuffer);
                PrintSpoolerNativeMethods.ClosePrinter(hPrinter);
            }

            return printTicketOut;
        }

        /// <summary>
        /// Get printer driver information
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <returns>information of printer driver</returns>
        public static Nullable<DRIVER_INFO_2> GetDriverInfo2(string printerName)
        {
            // Returns a null Nullable instead of throwing when the name is empty.
            if (string.IsNullOrEmpty(printerName))
                return null;

            IntPtr hPrinter;
            int lastError;
            if (!PrintSpoolerNativeMethods.OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                lastError = Marshal.GetLastWin32Error();
                Logger.Error(string.Format("OpenPrinter failed [{0}]", lastError));
                throw new System.ComponentModel.Win32Exception(lastError);
            }

            IntPtr buffer = IntPtr.Zero;
            try
            {
                int byteNeeded;

                Int32 dwBytesNeeded = 0;
                // Sizing call whose failure is expected; the zero environment pointer selects the
                // current environment's driver.
                PrintSpoolerNativeMethods.GetPrinterDriver(hPrinter, IntPtr.Zero, 2, IntPtr.Zero, 0, out dwBytesNeeded);
                if (dwBytesNeeded <= 0)
                {
                    Logger.Error("GetPrinterDriver failed.");
                    throw new Exception("GetPrinterDriver failed.");
                }
                buffer = Marshal.AllocHGlobal(dwBytesNeeded);
                if (!PrintSpoolerNativeMethods.GetPrinterDriver(hPrinter, IntPtr.Zero, 2, buffer, dwBytesNeeded, out byteNeeded))
                {
                    lastError = Marshal.GetLastWin32Error();
                    Logger.Error(string.Format("GetPrinterDriver failed [{0}]", lastError));
                    throw new System.ComponentModel.Win32Exception(lastError);
                }
                // The driver paths are read into the struct before finally releases the buffer and
                // the handle.
                DRIVER_INFO_2 info = (DRIVER_INFO_2)Marshal.PtrToStructure(buffer, typeof(DRIVER_INFO_2));
                return info;
            }
            finally
            {
                PrintSpoolerNativeMethods.ClosePrinter(hPrinter);
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Get driver configuration filename
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <returns>name of printer driver configuration module</returns>
        public static string GetDriverConfigFileName(string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
                return null;

            try
            {
                // Errors from GetDriverInfo2, such as a Win32Exception for an unknown printer, are
                // caught below and become null.
                Nullable<DRIVER_INFO_2> info = GetDriverInfo2(printerName);
                if (false == info.HasValue)
                {
                    return null;
                }

                string filePath = info.Value.pConfigFile;
                if (string.IsNullOrEmpty(filePath))
                {
                    Logger.Info(string.Format("The name of device-driver's configuration.dll of {0} is not abele to get.", printerName));
                    return null;
                }
                // Removes the directory and extension, so a config file of C:\drivers\xyzui.dll
                // becomes xyzui.
                return System.IO.Path.GetFileNameWithoutExtension(filePath);
            }
            catch
            {
                // Any failure while reading the driver record is reduced to a log line and a null
                // result.
                Logger.Info(string.Format("The name of device-driver's configuration.dll of {0} is not abele to get.", printerName));
                return null;
            }
        }

        /// <summary>
        /// Get driver name
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <returns>name</returns>
        public static string GetDriverName(string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
                return null;

            try
            {
                // Reading Value inside the try means any failure in the lookup goes to the catch
                // and returns null.
                Nullable<DRIVER_INFO_2> info = GetDriverInfo2(printerName);
                string name = info.Value.pName;

                if (string.IsNullOrEmpty(name))
                {
                    Logger.Info(string.Format("The driver name of {0} is not abele to get.", printerName));
                    return null;
                }
                return name;
            }
            catch
            {
                // Callers that list printers treat this null as a reason to skip the queue.
                Logger.Info(string.Format("The driver name of {0} is not abele to get.", printerName));
                return null;
            }
        }

        /// <summary>
        /// Internal methods want to call by Friend.
        /// </summary>
        private class Internal
        {
            /// <summary>
            /// Get monitor name
            /// </summary>
            /// <param name="portName">port name</param>
            /// <returns>monitor name of port</returns>
            internal static string GetMonitorName(string portName)
            {
                string name = null;
                IntPtr pPort = IntPtr.Zero;
                IntPtr pBuffer = IntPtr.Zero;
                try
                {
                    uint pcbNeeded, cReturned;
                    // Sizing call for level-2 port records on the local machine; its failure is
                    // expected and only pcbNeeded is used.
                    PrintSpoolerNativeMethods.EnumPorts(null, 2, IntPtr.Zero, 0, out pcbNeeded, out cReturned);
                    if (pcbNeeded <= 0)
                    {
                        Logger.Error("EnumPorts failed.");
                        throw new Exception("EnumPorts failed.");
                    }

                    // pBuffer keeps the start of the allocation for freeing, while pPort is moved
                    // forward record by record.
                    pBuffer = Marshal.AllocHGlobal((int)pcbNeeded);
                    pPort = pBuffer;
                    if (!PrintSpoolerNativeMethods.EnumPorts(null, 2, pPort, pcbNeeded, out pcbNeeded, out cReturned))
                    {
                        int lastError = Marshal.GetLastWin32Error();
                        Logger.Error(string.Format("EnumPorts failed [{0}]", lastError));
                        throw new System.ComponentModel.Win32Exception(lastError);
                    }

                    // The loop covers at most cReturned records and stops at the first match,
                    // leaving name null if no port matches.
                    for (int i = 0; i < cReturned; i++)
                    {
                        PORT_INFO_2 pCurrent = (PORT_INFO_2)Marshal.PtrToStructure(pPort, typeof(PORT_INFO_2));
                        // Uses an ordinal, case-sensitive string comparison, so a port name that
                        // differs only in case does not match.
                        if (portName == pCurrent.pPortName)
                        {
                            name = pCurrent.pMonitorName;
                            break;
                        }

                        // Steps by the marshaled size of one record: three string pointers plus
                        // two uints, which is 8*3 + 4 + 4 = 32 bytes in a 64-bit process.
                        pPort = new IntPtr(pPort.ToInt64() + Marshal.SizeOf(typeof(PORT_INFO_2)));
                    }
                }
                catch
                {
                }
                finally
                {
                    // The empty catch above swallows every exception, including the ones this
                    // method throws itself, so callers see only a null name. The base allocation
                    // is freed here.
                    Marshal.FreeHGlobal(pBuffer);
                }

                return name;
            }

            /// <summary>
            /// Get host address of Port
            /// </summary>
            /// <param name="portName"></param>
            /// <returns>host address</returns>
            /// <remarks>TCP/IP port only</remarks>
            internal static string GetHostAddress(string portName)
            {
                // Starts as an empty string, so a nonzero monitor status returns an empty string
                // rather than null.
                string address = "";
                // The ",XcvPort <port>" form opens the port's Xcv object rather than a queue; a
                // port named MyPort gives ",XcvPort MyPort" for the local server.
                string printerName = ",XcvPort " + portName;

                IntPtr hPrinter;
                int lastError;
                // A failed open throws here, outside the try, so the caller of GetHostAddress
                // receives the Win32Exception.
                if (!PrintSpoolerNativeMethods.OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
                {
                    lastError = Marshal.GetLastWin32Error();
                    Logger.Error(string.Format("OpenPrinter failed [{0}]", lastError));
                    throw new System.ComponentModel.Win32Exception(lastError);
                }

                IntPtr buffer = IntPtr.Zero;
                try
                {
                    uint cbOutputNeeded, wdStatus;
                    // First call only sizes the output: with a zero-length buffer it reports the
                    // bytes needed in cbOutputNeeded.
                    PrintSpoolerNativeMethods.XcvData(hPrinter, "HostAddress", IntPtr.Zero, 0, buffer, 0, out cbOutputNeeded, out wdStatus);

                    buffer = Marshal.AllocHGlobal((int)cbOutputNeeded);

                    #region doing C++ code XcvData() method

                    // From "XcvData" function document of MSDN
                    // The return value of the function is TRUE for success or FALSE for a general or undefined error.
                    // Check GetLastError for any error conditions.If the return value of the function is TRUE, 
                    // the value returned by GetLastError is undefined. A value of TRUE can result if the call to the Xcv object
                    // itself succeeds, even if an error condition exists in the monitor.
                    // So please don't check return value of the function. Next start reporting process by using value in "pdwStatus"
                        
                    #endregion

                    PrintSpoolerNativeMethods.XcvData(hPrinter, "HostAddress", IntPtr.Zero, 0, buffer, cbOutputNeeded, out cbOutputNeeded, out wdStatus);

                    // Zero in wdStatus is the monitor's success status; any other value is logged
                    // and the empty address is returned.
                    if (wdStatus != 0)
                    {
                        Logger.Error(string.Format("XcvData failed [{0}]", wdStatus));
                        return address;
                    }

                    // Reads the null-terminated string the monitor wrote into the buffer.
                    address = Marshal.PtrToStringAuto(buffer);
                }
                finally
                {
                    // Runs after the early return too, so the Xcv handle and the buffer are
                    // released on every path after a successful open.
                    PrintSpoolerNativeMethods.ClosePrinter(hPrinter);
                    Marshal.FreeHGlobal(buffer);
                }

                return address;
            }

            /// <summary>
            /// Wheather the port type is "Standard TCP/IP" or "LPR"
            /// </summary>
            /// <param name="portName"></param>
            /// <returns></returns>
            internal static bool IsTCPMon(string portName)
            {
                // A port not found in the enumeration gives a null monitor and so false.
                string monitorName = GetMonitorName(portName);
                if (false == string.IsNullOrEmpty(monitorName))
                {
                    if (monitorName.Equals("TCPMON.DLL", StringComparison.CurrentCultureIgnoreCase))
                        return true;
                    
                    return false;
                }

                return false;
            }
        }
    }
}
