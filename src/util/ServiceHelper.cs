/*
 * Wraps a Windows ServiceController and resolves the service's executable path from the registry.
 * processSevices enumerates all services on the local machine, asks a predicate about each one's
 * name and display name, and wraps each accepted service. Each wrapper reads the ImagePath value
 * under the service's key in HKLM and expands environment variables in it at construction.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace CommonLib.util
{
    public class ServiceHelper
    {

        System.ServiceProcess.ServiceController sc;
        string execPath;

        public ServiceHelper(System.ServiceProcess.ServiceController sc1)
        {
            sc = sc1;
            // Resolved once here; ExecPath returns this cached string. If the service key or its
            // ImagePath value is absent, the constructor throws, and so does processSevices.
            execPath = GetImagePath(sc.ServiceName, "");
        }

        public string ExecPath
        {
            get
            {
                return execPath;
            }
        }

        public string ServiceName
        {
            get
            {
                return sc.ServiceName;
            }
        }

        public string DisplayName
        {
            get
            {
                return sc.DisplayName;
            }
        }

        /// <summary>
        /// The predicate receives ServiceName and DisplayName; returning true keeps that service.
        /// </summary>
        public static List<ServiceHelper> processSevices(Func<string,string,bool> act)
        {

            System.ServiceProcess.ServiceController[] scs = System.ServiceProcess.ServiceController.GetServices();
            List<ServiceHelper> ls = new List<ServiceHelper>();
            foreach (System.ServiceProcess.ServiceController sc in scs)
            {
                if(act(sc.ServiceName, sc.DisplayName))
                {
                    ServiceHelper sh = new ServiceHelper(sc);
                    ls.Add(sh);
                }
                
            }

            return ls;
        }

        private string GetImagePath(string ServiceName, string MachineName = "")
        {
            string serviceregistry =
            "SYSTEM\\CurrentControlSet\\Services\\" + ServiceName;
            RegistryKey LMkey = Registry.LocalMachine;
            RegistryKey key;
            // A non-empty MachineName opens HKLM on that remote machine; the constructor passes an
            // empty name, so the local registry is read.
            if (MachineName != "")
            {
                key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine,
                MachineName).OpenSubKey(serviceregistry);
            }
            else
            {
                key = LMkey.OpenSubKey(serviceregistry);
            }

            string v1 = key.GetValue("ImagePath").ToString();
            key.Close();

            // An empty MachineName expands variables against the local environment.
            return ExpandEnvironmentVariables(v1, "");
        }

        private string ExpandEnvironmentVariables(string path, string MachineName = "")
        {
            // For a remote machine, only %SystemRoot% is replaced, using that machine's SystemRoot
            // value; Replace is case-sensitive, so %systemroot% and other variables stay as
            // written.
            if (MachineName == "")
            {
                return Environment.ExpandEnvironmentVariables(path);
            }
            else
            {
                string EnvironmentRegistryValue = "Software\\Microsoft\\Windows NT\\CurrentVersion\\";
                RegistryKey key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, MachineName).OpenSubKey(EnvironmentRegistryValue);
                string SystemRootValue = key.GetValue("SystemRoot").ToString();
                key.Close();
                path = path.Replace("%SystemRoot%", SystemRootValue);
                return path;

            }
        }


        public override string ToString()
        {
            return sc.ServiceName;
        }
    }
}
