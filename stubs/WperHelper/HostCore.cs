// Stand-in for the host program's services (WperHelper.exe): plug-in calls, hash checks, the
// encrypter and the network check. There is no ROM catalogue server here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;
using WperHelper.Core.Interface;
using WperHelper.Core.Model;

namespace WperHelper
{
    public class HostCore : ICore, IHashCheck, IEncrypter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HostCore));

        public readonly Dictionary<string, IPlugin> Plugins = new Dictionary<string, IPlugin>();

        public event EventHandler<ServerFunctionReturnedEventArgs> ServerReturned;

        public IHashCheck HashCheck
        {
            get { return this; }
        }

        public IEncrypter Encrypter
        {
            get { return this; }
        }

        /// <summary>
        /// The given entries with "IsSuccess" and "Message" added.
        /// </summary>
        public SerializableDictionary<string, string> MakeServicesResult(bool isSuccess, string message, Dictionary<string, string> result)
        {
            SerializableDictionary<string, string> answer = result as SerializableDictionary<string, string>;
            if (answer == null)
            {
                answer = new SerializableDictionary<string, string>();
                foreach (KeyValuePair<string, string> pair in result)
                {
                    answer[pair.Key] = pair.Value;
                }
            }
            answer["IsSuccess"] = isSuccess.ToString();
            answer["Message"] = message;
            return answer;
        }

        /// <summary>
        /// Calls the public method arg.FunctionName of the plug-in whose name is service; a service
        /// that throws answers a failed result with its message.
        /// </summary>
        public SerializableDictionary<string, string> GetPluginResult(string service, ServiceArg arg)
        {
            IPlugin plugin;
            if (!Plugins.TryGetValue(service.TrimStart('/'), out plugin))
            {
                Log.WarnFormat("No plug-in named {0}", service);
                return MakeServicesResult(false, "No plug-in named " + service, new Dictionary<string, string>());
            }
            MethodInfo method = plugin.GetType().GetMethod(arg.FunctionName, BindingFlags.Public | BindingFlags.Instance);
            if (method == null || method.GetParameters().Length != arg.Parameters.Length)
            {
                Log.WarnFormat("{0} has no service {1} with {2} parameters", service, arg.FunctionName, arg.Parameters.Length);
                return MakeServicesResult(false, "No service " + arg.FunctionName, new Dictionary<string, string>());
            }
            try
            {
                return method.Invoke(plugin, arg.Parameters) as SerializableDictionary<string, string>
                    ?? MakeServicesResult(true, "", new Dictionary<string, string>());
            }
            catch (TargetInvocationException e)
            {
                Log.Error(string.Format("{0}.{1} failed", service, arg.FunctionName), e.InnerException);
                return MakeServicesResult(false, e.InnerException.Message, new Dictionary<string, string>());
            }
        }

        public void SendNotification(IPlugin sender, string message)
        {
            LogManager.GetLogger(sender.GetType()).Info(message);
        }

        public bool IsConnectInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable() && NetworkInterface.GetAllNetworkInterfaces()
                .Any(item => item.OperationalStatus == OperationalStatus.Up && item.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        public void AddCount(string name, string id)
        {
            Log.InfoFormat("Count {0} {1}", name, id);
        }

        /// <summary>
        /// No ROM catalogue server is here: the request is logged and never answered.
        /// </summary>
        public void InvokeServerFunction(string serviceName, ServiceArg arg)
        {
            Log.InfoFormat("No ROM server for {0}.{1}({2})", serviceName, arg.FunctionName, string.Join(", ", arg.Parameters));
        }

        /// <summary>
        /// True when the file's MD5 is code (hex, either case).
        /// </summary>
        public bool CheckFile(string path, string code)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream file = File.OpenRead(path))
            {
                return string.Equals(BitConverter.ToString(md5.ComputeHash(file)).Replace("-", ""), code.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// AES; the result is one line of Base64.
        /// </summary>
        public string Encrypt(string text)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string Decrypt(string text)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform transform = aes.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes CreateAes()
        {
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes("WperHelper", Encoding.UTF8.GetBytes("WperHelper.Core"), 1000);
            Aes aes = Aes.Create();
            aes.Key = key.GetBytes(32);
            aes.IV = key.GetBytes(16);
            return aes;
        }
    }
}
