// Stand-in for the PDF program's SDK (Mirilix.SDK): its settings classes, written for this
// project because the real SDK can't be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Mirilix.SDK
{
    public class DataHash
    {
        protected Dictionary<string, string> m_oValues = new Dictionary<string, string>();

        public void Set(string key, object value)
        {
            m_oValues[key] = value is bool ? ((bool)value ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void SetString(string key, string value)
        {
            m_oValues[key] = value;
        }

        public string GetString(string key)
        {
            string value;
            return m_oValues.TryGetValue(key, out value) ? value : null;
        }

        public int GetInt(string key)
        {
            int value;
            int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            return value;
        }

        public bool GetBool(string key)
        {
            string value = GetString(key);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public double GetDouble(string key)
        {
            double value;
            double.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }
    }

    public abstract class AConversionSettings : DataHash
    {
        public static readonly string DEFAULT_PROJECTS_FOLDER =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PDF Projects");

        protected JobOpts m_oJobOpts;
        private Dictionary<string, string> m_oSaved = new Dictionary<string, string>();

        public string AppName
        {
            get { return GetString("AppName"); }
        }

        // Loads the program's own settings: its name, its registry key and its job options.
        protected void Initialize(string pluginName)
        {
            SetString("AppName", PushbuttonPub.APP_NAME);
            SetString("PluginName", pluginName);
            SetString("BrewRegPath", JobOpts.REG_PATH);
            m_oJobOpts = JobOpts.Load();
        }

        public void UpdateSettings()
        {
            m_oSaved = new Dictionary<string, string>(m_oValues);
        }

        public void RestoreSettings()
        {
            m_oValues = new Dictionary<string, string>(m_oSaved);
        }

        public JobOpts GetJobOptsCopy()
        {
            return m_oJobOpts.Copy();
        }

        public abstract void Reload();
        public abstract void Restore();
        public abstract int Update();
    }

    public class JobOpts
    {
        internal const string REG_PATH = @"Software\Mirilix Software\Pushbutton PDF\Settings";

        public int ImageCompression = 1;
        public int JpegQuality = 75;
        public int ImageResolution = 300;
        public int ImageAliasingText;
        public int ImageAliasingGraphics;
        public bool LineMergeOn;
        public int BlendMode;
        public double BlendAlpha = 1.0;
        public bool PDFPostProcess;
        public int PDFVersion = 14;
        public bool PDFProcessMasks;
        public bool PDFFixStripedImages;
        public bool PDFOptimizeSolidColorImages;
        public bool PDFRemoveTextClipping;

        public JobOpts Copy()
        {
            return (JobOpts)MemberwiseClone();
        }

        // Keeps every option under the program's key, where Load finds it again.
        public void Save()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_PATH + @"\JobOpts"))
            {
                foreach (FieldInfo field in typeof(JobOpts).GetFields(BindingFlags.Public | BindingFlags.Instance))
                    key.SetValue(field.Name, Convert.ToString(field.GetValue(this), CultureInfo.InvariantCulture));
            }
        }

        internal static JobOpts Load()
        {
            JobOpts opts = new JobOpts();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_PATH + @"\JobOpts"))
            {
                if (key != null)
                {
                    foreach (FieldInfo field in typeof(JobOpts).GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        string value = key.GetValue(field.Name) as string;
                        if (value != null)
                            field.SetValue(opts, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
                    }
                }
            }
            return opts;
        }
    }
}
