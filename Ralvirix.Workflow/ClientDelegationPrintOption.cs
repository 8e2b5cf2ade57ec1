/*
 * Holds a printer name, a SelectEachJob flag and a list of DelegationUser entries, each with a
 * user code, login user name, auth setting name, name and IsChecked flag.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvirix.ClientPortal.Workflow
{
    public class ClientDelegationPrintOption
    {
        public bool SelectEachJob { get; set; }
        public List<DelegationUser> DelegationUserList { get; set; }
        public string PrinterName { get; set; }
    }

    public class DelegationUser
    {
        public string UserCode { get; set; }
        public string LoginUserName { get; set; }
        public string AuthSettingName { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }
}
