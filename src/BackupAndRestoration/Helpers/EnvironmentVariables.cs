/*
 * Expands %NAME% references against the logged-in user's own environment rather than the
 * service's. The user's values are read from that user's registry hive under the impersonated SID,
 * their cross-references are resolved once, and the result is cached per SID in the single shared
 * instance. Names still unknown go to the process-wide expansion, and any failure, including
 * failing to impersonate, falls back to system expansion alone.
 */
using EPNetUtils.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace BackupAndRestoration.Helpers
{
    /// <summary>
    /// Singleton class
    /// </summary>
    public class EnvironmentVariables
    {
        /// <summary>
        /// volatile together with the lock in Instance gives double-checked creation, so the lock
        /// is taken only while no instance exists yet.
        /// </summary>
        private static volatile EnvironmentVariables _self;
        private static object _sync = new object();
        /// <summary>
        /// Keyed by user SID, case-insensitively. Each inner map, also case-insensitive, maps that
        /// user's variable names to values.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> usersEnvironmentVariables = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Read in this order, so a name present in both keys takes its Environment value.
        /// </summary>
        private string[] registryKeysLoad = new string[] { "Volatile Environment", "Environment" };


        private EnvironmentVariables() { }

        public static EnvironmentVariables Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new EnvironmentVariables();
                        }
                    }
                }

                return _self;
            }
        }

        private Dictionary<string, string> GetUserEnvironmentVariables()
        {
            Dictionary<string, string> userVars = null;
            using (ImpersonatorHelper helper = new ImpersonatorHelper())
            {
                if (!helper.IsImpersonated)
                    throw new Exception("Unable to impersonate");

                // GetCurrent(true) returns the impersonated identity, or null when the thread
                // isn't impersonating. In that case null is returned and the caller uses system
                // expansion.
                using (WindowsIdentity windowsID = WindowsIdentity.GetCurrent(true))
                {
                    if (windowsID != null)
                    {
                        string curSid = windowsID.User.Value;
                        // A cached SID returns its map at once, so the registry is read only on
                        // the first call per user.
                        if (usersEnvironmentVariables.TryGetValue(curSid, out userVars))
                            return userVars;

                        LoadUserEnvironmentVariables(ref userVars, curSid);
                        usersEnvironmentVariables.Add(curSid, userVars);
                    }
                }
            }
            return userVars;
        }

        private void LoadUserEnvironmentVariables(ref Dictionary<string, string> variables, string sid)
        {
            if (variables == null)
                variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (string regKey in registryKeysLoad)
            {
                string[] valueNames = RegistriesHelper.GetUserValueNames(sid, regKey);
                foreach (string valueName in valueNames)
                {
                    string value = RegistriesHelper.GetUserValue(sid, regKey, valueName);
                    if (value != null)
                        variables[valueName] = value;
                }
            }

            // One pass resolves %X% inside values using other values from the same set. For
            // example, TEMP = %USERPROFILE%\Temp becomes the USERPROFILE value plus \Temp.
            // References to names absent from the set stay as they are.
            for (int i = 0; i < variables.Count; i++)
            {
                var item = variables.ElementAt(i);
                string key = item.Key;
                string val = item.Value;
                if (val.Contains("%"))
                {
                    string[] envSplitted = val.Split(new[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string env in envSplitted)
                    {
                        if (variables.ContainsKey(env))
                        {
                            variables[key] = variables[key].Replace("%" + env + "%", variables[env]);
                        }
                    }
                }
            }
        }


        public string ExpandEnvironmentVariables(string name, bool appendSuffixSeparatorChar = false)
        {
            try
            {
                if (name.Contains("%"))
                {
                    var variable = GetUserEnvironmentVariables();
                    if (variable == null)
                        return System.Environment.ExpandEnvironmentVariables(name);

                    // Splitting on % drops the percent signs, so every piece that isn't a known
                    // variable is rewrapped in %...%, whether it was a name or literal text. For
                    // example, with APPDATA = D:\Data, %APPDATA%\Logs becomes D:\Data%\Logs%.
                    string[] splittedVariables = name.Split(new[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (string item in splittedVariables)
                    {
                        if (variable.ContainsKey(item))
                        {
                            sb.Append(variable[item]);
                        }
                        else
                        {
                            sb.Append(string.Format("{1}{0}{1}", item, "%"));
                        }
                    }
                    name = sb.ToString();
                    // The system expands any remaining names it knows, then every leftover % is
                    // removed, turning the example into D:\Data\Logs. A literal % in the input is
                    // removed as well.
                    name = System.Environment.ExpandEnvironmentVariables(name);
                    name = name.Replace("%", string.Empty);
                }
            }
            catch (Exception ex)
            {
                // Impersonation and registry errors end here, and expansion uses the service's own
                // environment instead.
                Logging.Logger.Instance.WriteLog(GetType(), EPNetUtils.Core.LogLevel.ERROR, "User environment variables are not available for [{0}], the system ones are used, Exception={1}", name, ex.ToString());
                name = System.Environment.ExpandEnvironmentVariables(name);
            }
            if (appendSuffixSeparatorChar)
                return string.Format("{0}{1}", name, System.IO.Path.DirectorySeparatorChar);
            else
                return name;
        }

        /// <summary>
        /// Uses only the process environment and always appends the separator.
        /// </summary>
        public string ExpandSystemEnvironmentVariables(string name)
        {
            return string.Format("{0}{1}", System.Environment.ExpandEnvironmentVariables(name), System.IO.Path.DirectorySeparatorChar);
        }
    }
}
