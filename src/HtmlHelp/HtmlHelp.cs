/*
 * Opens and closes a product help window through a help DLL found via the registry. OpenHelpTopic
 * reads a setup key and then the product key. It takes the major version from the version value to
 * build the registry value name that holds the help folder, loads the DLL from that folder, and
 * calls an init method and a display method by name on every exported type. Each failure stores a
 * message in strError, which GetHelpError returns, and makes OpenHelpTopic return false.
 * CloseHelpWindow uses the assembly that OpenHelpTopic loaded and does nothing before a load has
 * succeeded.
 */
using System;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

namespace BelneLia.SLM.SLMCommute.HtmlHelp
{
    public class HtmlHelp
    {
        /// <summary>
        /// This message and the next are the texts stored in strError for the registry and file
        /// checks below.
        /// </summary>
        private const string HTMLHELP_DLL_NOT_FOUND = "BelneLia Help libraries not found on this system.";
        private const string SLM_Commute_HELP_FILES = "SLM Commute Help files not found on this system.";
        private const string strBelneLiaSetUp_RegKey = @"SOFTWARE\BelneLia\Setup\";
        private const string strProduct_RegKey = @"SOFTWARE\BelneLia\SLM Commute\";
        private const string strProductTitle = "BelneLia SLM Commute";
        private const string strLandingPagePath_Key = "HtmlHelpRoot";
        private const string strHelpExtractExePath_Key = "HtmlHelpExtractor";
        private const string strHtmlHelpFolderLocation1 = "HtmlHelp";
        private const string strHtmlHelpFolderLocation2 = "FolderLocation";
        private const string strRegDllPath_key = "";
        private const string strHtmlHelp_Dll = "BelneLia.HtmlHelp.StrongNameInvoke.dll";
        private const string strProductTitle_RegKey = "ATProductTitle";
        private const string strATVersion_RegKey = "ATProductVersion";
        private const string strAspenCommon_RegKey = "ASPENCOMMON";
        private const string strAspenCommon64_RegKey = "ASPENCOMMON64";
        /// <summary>
        /// Set by OpenHelpTopic and read by CloseHelpWindow; it stays null until Assembly.LoadFile
        /// succeeds.
        /// </summary>
        private Assembly _helpDllVar;
        /// <summary>
        /// Becomes true only after the init and display calls have run for every exported type.
        /// </summary>
        private bool _isHelpAccessed;



        string strLandingPagePath = "";
        string strHelpExtractExePath = "";
        string strAspenCommonDir = "";
        string strHtmlDir = "";
        string strError = "";

        public HtmlHelp()
        {
            strError = "";
            _isHelpAccessed = false;
        }

        /// <summary>
        /// This function displays the html help landing page of the product.
        /// </summary>
        public bool OpenHelpTopic()
        {
            string strHtmlPath;
            // Cleared at the start of each call, so GetHelpError reports only the most recent
            // failure.
            strError = "";

            // OpenSubKey returns null when the key is absent. A 32-bit process on 64-bit Windows
            // reads the redirected 32-bit view of HKLM\SOFTWARE.
            RegistryKey objKey = Registry.LocalMachine.OpenSubKey(strBelneLiaSetUp_RegKey);

            if (objKey == null)
            {
                strError = SLM_Commute_HELP_FILES;
                return false;
            }

            //Get Help Folder and Version Registry key.
            strAspenCommonDir = objKey.GetValue(strAspenCommon_RegKey)?.ToString();
            objKey.Close();
            // A missing value becomes null through ?. and a blank one is treated the same way;
            // both stop here.
            if (String.IsNullOrWhiteSpace(strAspenCommonDir))
            {
                strError = SLM_Commute_HELP_FILES;
                return false;
            }

            RegistryKey objProdHelpKey = Registry.LocalMachine.OpenSubKey(strProduct_RegKey);
            if (objProdHelpKey == null)
            {
                strError = SLM_Commute_HELP_FILES;
                return false;
            }
            // The version value is required here, the same as the setup value above.
            string strProdVersion = objProdHelpKey.GetValue(strATVersion_RegKey)?.ToString();
            if (strProdVersion == null)
            {
                objProdHelpKey.Close();
                strError = SLM_Commute_HELP_FILES;
                return false;
            }
            string strVer;
            if (strProdVersion.IndexOf('.') != -1)
            {
                strVer = strProdVersion.Substring(0, strProdVersion.IndexOf('.'));
            }
            else
            {
                strVer = strProdVersion;
            }

            string strRegRootFolder;
            // With strVer "12", a 64-bit process looks up "HtmlHelp12FolderLocation64" and a
            // 32-bit process looks up "HtmlHelp12FolderLocation".
            if (Environment.Is64BitProcess)
            {
                //record the setting in the registry as HtmlHelp"+strVer+"FolderLocation64
                strRegRootFolder = strHtmlHelpFolderLocation1 + strVer + strHtmlHelpFolderLocation2 + "64";
            }
            else
            {
                strRegRootFolder = strHtmlHelpFolderLocation1 + strVer + strHtmlHelpFolderLocation2;
            }


            strLandingPagePath = objProdHelpKey.GetValue(strLandingPagePath_Key)?.ToString();
            strHelpExtractExePath = objProdHelpKey.GetValue(strHelpExtractExePath_Key)?.ToString();
            // Unlike the two values above, this one is required.
            strHtmlDir = objProdHelpKey.GetValue(strRegRootFolder)?.ToString();
            objProdHelpKey.Close();
            // Only null is rejected here. An empty value gets through, and Path.Combine then
            // returns the bare DLL name, which File.Exists resolves against the current directory.
            if (strHtmlDir == null)
            {
                strError = SLM_Commute_HELP_FILES;
                return false;
            }

            string strHelpdllPath = Path.Combine(strHtmlDir, strHtmlHelp_Dll);
            // The file is checked before loading so that a missing DLL gets its own message
            // instead of the generic load failure.
            if (!File.Exists(strHelpdllPath))
            {
                strError = HTMLHELP_DLL_NOT_FOUND;
                return false;
            }

            _helpDllVar = null;

            try
            {
                // Every load exception is swallowed; the null check below turns it into the
                // initialization message.
                _helpDllVar = Assembly.LoadFile(strHelpdllPath);
            }
            catch (Exception)
            {
            }

            if (_helpDllVar == null)
            {
                strError = "The application cannot initialize HTML Help components.";
                return false;
            }

            strHtmlPath = strLandingPagePath;
            // GetEntryAssembly can return null, for example under an unmanaged host. The ?. then
            // makes strAppVersion null, and the check below fails.
            var strAppVersion = Assembly.GetEntryAssembly()?.GetName().Version.ToString();
            // strProductTitle is a non-empty constant, so its test always passes. The other four
            // values can still be null or empty.
            if (String.IsNullOrEmpty(strHtmlPath) || String.IsNullOrEmpty(strHelpExtractExePath) ||
                String.IsNullOrEmpty(strProductTitle) || String.IsNullOrEmpty(strVer) || String.IsNullOrEmpty(strAppVersion))
            {
                strError = SLM_Commute_HELP_FILES;
                return false;
            }
            // This loop is outside the try, so exceptions from CreateInstance (for example, a type
            // without a public parameterless constructor) or from InvokeMember (a missing method)
            // propagate to the caller.
            foreach (Type type in _helpDllVar.GetExportedTypes())
            {
                object obj = Activator.CreateInstance(type);
                // The methods are bound by name at run time. The argument order is: title, full
                // version string, application version, landing page, title again, extractor path
                // and false.
                type.InvokeMember("HtmlHelpInitWrap",
                                                  BindingFlags.InvokeMethod,
                                                  null,
                                                  obj,
                                                  new object[] { strProductTitle, strProdVersion, strAppVersion, strHtmlPath, strProductTitle, strHelpExtractExePath, false });

                // Display runs after init on the same instance obj, with the landing page path.
                type.InvokeMember("HtmlHelpDisplayTopicWrap",
                                                  BindingFlags.InvokeMethod,
                                                  null,
                                                  obj,
                                                  new object[] { strHtmlPath });
            }

            _isHelpAccessed = true;
            return true;
        }

        /// <summary>
        /// This function returns a string containing the BelneLia HTML Help error. 
        /// </summary>
        public string GetHelpError()
        {
            // This is empty after a successful OpenHelpTopic or before any call.
            return strError;
        }

        /// <summary>
        /// This function closes the help topic window.
        /// </summary>
        public void CloseHelpWindow()
        {
            //unload the help libraries
            if (_helpDllVar != null)
            {
                // New instances are created here, so the close calls do not reach the objects that
                // OpenHelpTopic created.
                foreach (Type type in _helpDllVar.GetExportedTypes())
                {
                    object obj = Activator.CreateInstance(type);
                    type.InvokeMember("HtmlHelpCloseWrap",
                                                      BindingFlags.InvokeMethod,
                                                      null,
                                                      obj,
                                                      new object[] { });
                }

            }
        }
    }
}
