/*
 * Exposes this SDK's types to the scripting core. BuildInto logs and runs the host-class and enum
 * steps, which are both empty, so it adds nothing to the receiver. AppendModuleContext writes
 * seven host types into the caller's map under keys ending in "_Type".
 */
using Calvalor.Scripting.SDKCore.Factory;
using Serilog;
using Microsoft.ClearScript;
using calvalor.SDK.FTP.Classes;
using calvalor.SDK.FTP.Classes.Ftp;
using calvalor.SDK.FTP.Classes.SFtp;

namespace calvalor.SDK.FTP.Internal.Factory
{
    public class SDKFactory : ISDKFactory, IModuleSDKFactory
    {
        public static void BuildInto(ISDKReceiver receiver, Dictionary<string, object> parameters)
        {
            Log.Debug("SDK Factory für calvalor.SDK.FileSystem wird ausgeführt");
            AddGlobalSDKHostClasses(receiver);
            AddGlobalSDKEnumClasses(receiver);
        }

        public static void AppendModuleContext(IDictionary<string, object> map, Dictionary<string, object> parameters)
        {
            AppendModuleHostTypeMap(map);
        }

        private static void AddGlobalSDKHostClasses(ISDKReceiver receiver)
        {
        }

        private static void AddGlobalSDKEnumClasses(ISDKReceiver receiver)
        {
        }

        /// <summary>
        /// A null map gets a new dictionary that is filled and returned, but AppendModuleContext
        /// discards the return value, so only a map the caller passes in keeps the entries. The
        /// indexer replaces existing keys, so repeated calls do not throw.
        /// </summary>
        private static IDictionary<string, object> AppendModuleHostTypeMap(IDictionary<string, object> map = null)
        {
            if (map == null)
                map = new Dictionary<string, object>();
            // ClearScript's ToHostType wraps each Type so that a script engine can expose it to
            // scripts.
            map["FileInfo_Type"] = typeof(Classes.FileInfo).ToHostType();
            map["FTPConnectionSettings_Type"] = typeof(FTPConnectionSettings).ToHostType();
            map["FtpProgressInfo_Type"] = typeof(FtpProgressInfo).ToHostType();
            map["SFTPConnectionSettings_Type"] = typeof(SFTPConnectionSettings).ToHostType();
            map["SFtpProgressInfo_Type"] = typeof(SFtpProgressInfo).ToHostType();
            map["FTPProvider_Type"] = typeof(FTPProvider).ToHostType();
            map["SFTPProvider_Type"] = typeof(SFTPProvider).ToHostType();
        
            return map;
        }
    }
}
