// Stand-in for the host program's plug-in contract (WperHelper.Core), which is not part of this
// project: the interfaces and event types that the plug-ins call, with the members they call.
using System;
using System.Collections.Generic;
using WperHelper.Core.Model;

namespace WperHelper.Core.Interface
{
    /// <summary>
    /// A plug-in: the host sets the three services, then calls Start; End when it closes.
    /// </summary>
    public interface IPlugin
    {
        ICore CoreServices { get; set; }

        IConfigurationManager ConfigurationManager { get; set; }

        log4net.ILog Logger { get; set; }

        void Start();

        void End();
    }

    /// <summary>
    /// The host's services.
    /// </summary>
    public interface ICore
    {
        SerializableDictionary<string, string> MakeServicesResult(bool isSuccess, string message, Dictionary<string, string> result);

        /// <summary>
        /// Calls the public method arg.FunctionName of the plug-in named service with arg.Parameters.
        /// </summary>
        SerializableDictionary<string, string> GetPluginResult(string service, ServiceArg arg);

        void SendNotification(IPlugin sender, string message);

        bool IsConnectInternet();

        void AddCount(string name, string id);

        /// <summary>
        /// Asks the server; the answer comes back through ServerReturned.
        /// </summary>
        void InvokeServerFunction(string serviceName, ServiceArg arg);

        event EventHandler<ServerFunctionReturnedEventArgs> ServerReturned;

        IHashCheck HashCheck { get; }

        IEncrypter Encrypter { get; }
    }

    public interface IConfigurationManager
    {
        T GetPluginConfiguration<T>(string groupName, string pluginName, string key, T defaultValue);

        void SetPluginConfiguration<T>(string groupName, string pluginName, string key, T value);

        event ConfigurationChangedHandler ConfigurationChanged;
    }

    public delegate void ConfigurationChangedHandler(object sender, ConfigurationChangedEventArgs e);

    public class ConfigurationChangedEventArgs : EventArgs
    {
    }

    public class ServerFunctionReturnedEventArgs : EventArgs
    {
        public SerializableDictionary<string, string> ServerFunctionResults { get; set; }
    }

    public class ServiceArg
    {
        public string FunctionName { get; set; }

        public string[] Parameters { get; set; }
    }

    public interface IHashCheck
    {
        /// <summary>
        /// True when the file's hash is the given code.
        /// </summary>
        bool CheckFile(string path, string code);
    }

    public interface IEncrypter
    {
        string Encrypt(string text);

        string Decrypt(string text);
    }
}
