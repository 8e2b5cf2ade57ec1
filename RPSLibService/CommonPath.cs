/*
 * Reads the service's settings. DataPath and LogPath each open the same HKLM registry key and
 * return one string value from it. ConfigPath appends a fixed file name to the data folder, and
 * ConfigTimeout parses a timeout from that XML file. Each failure is logged through Logger and
 * returned as null, or as a timeout value for ConfigTimeout. Failures include a missing key, a
 * value of the wrong type, a registry or file exception and an unparsable number. Callers
 * therefore test for null or empty strings instead of catching exceptions.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RPSLibService
{
    class CommonPath
    {
        static public String DataPath()
        {
            try
            {
                RegistryKey rk = null;
                // OpenSubKey returns null rather than throwing when the key is absent, so that
                // case is logged and reported as "no path".
                if ((rk = Registry.LocalMachine.OpenSubKey(
                    "Software\\Ralvirix\\Pslib\\RPSLibService")) == null) {
                    Logger.ErrorLogger("Registry open error. Object is null.");
                    return null;
                }

                // The as cast yields null when the value is missing or stored as a non-string type
                // such as a DWORD, so the caller sees the same null as for a missing key.
                String datapath = rk.GetValue("DataPath") as String;
                rk.Close();
                return datapath;
            }
            catch (ArgumentNullException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (IOException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (Exception ex)
            {
                // Because this catch-all follows the specific catches, no exception leaves the
                // method; every branch logs and returns null.
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
        }

        static public String LogPath()
        {
            try
            {
                RegistryKey rk = null;
                if ((rk = Registry.LocalMachine.OpenSubKey(
                    "Software\\Ralvirix\\Pslib\\RPSLibService")) == null)
                {
                    Logger.ErrorLogger("Registry open error. Object is null.");
                    return null;
                }

                // Same key as DataPath, but the value named "Log" is read.
                String datapath = rk.GetValue("Log") as String;
                rk.Close();
                return datapath;
            }
            catch (ArgumentNullException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (IOException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
            catch (Exception ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return null;
            }
        }

        static public String ConfigPath()
        {

            // A missing or empty registry value makes the config path null too. For example, a
            // DataPath of C:\Data gives C:\Data\RPSLibService.config.
            String datapath = DataPath();
            if (String.IsNullOrEmpty(datapath)) return null;

            return
                String.Format(
                "{0}\\RPSLibService.config",
                datapath);

        }

        static public UInt32 ConfigTimeout()
        {
            // The default of 180 is returned when there is no config path, the file can't be
            // opened, or the first "timeout" element fails to parse.
            UInt32 retTimeout = 180;

            String configpath = ConfigPath();

            if (String.IsNullOrEmpty(configpath)) return retTimeout;

            try
            {
                XmlReader reader = XmlReader.Create(configpath);
                // Each "timeout" element at any depth is read and the last one parsed wins. If a
                // later parse throws, the catch returns the value from the last successful parse.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "timeout":
                                // The text is parsed as a signed Int32 and then cast, so "-1"
                                // becomes 4294967295 instead of failing.
                                retTimeout = (UInt32)Int32.Parse(reader.ReadString());
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return retTimeout;
            }

            return retTimeout;
        }
    }
}
