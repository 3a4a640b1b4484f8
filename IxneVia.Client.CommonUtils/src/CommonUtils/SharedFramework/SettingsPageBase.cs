/*
 * Settings pages whose subclasses declare public SettingsProperty<T> members; the constructor
 * finds these by reflection, names each after its member and registers its type with an XML
 * serializer. Values live in one dictionary keyed by property, and a missing entry means the
 * default. A save snapshots only the non-default values and queues them, and a background task
 * writes the file under a lock shared by all pages, first copying the previous file into a "bak"
 * folder. A load first flushes pending saves, then reads the main file or its backup and keeps
 * only entries that match a known name and exact type. It then swaps in the new values and raises
 * a change notification for every property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class SettingsPageBase
    {
        /// <summary>
        /// Shared by every page's serializer and by the clone and compare helpers, so JObject
        /// values are handled as JSON text everywhere.
        /// </summary>
        internal static SettingsSimpleTypeSerialization s_SettingsSimpleTypeSerialization = new SettingsSimpleTypeSerialization();

        /// <summary>
        /// Subclass field initializers have already run by now, but subclass constructor bodies
        /// have not, so every SettingsProperty member must be assigned inline or initProperties
        /// will dereference null.
        /// </summary>
        public SettingsPageBase(AppSettingsBase i_AppSettingsBase)
        {
            // The -1 sentinel means unset, so the thread that builds the first page becomes the
            // one IsMainThread compares against.
            if (s_MainThreadId == -1)
            {
                s_MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
            m_AppSettingsBase = i_AppSettingsBase;

            initProperties();
            initSerializer();
        }

        private static ILogger s_LoggerInternal;
        private static ILogger s_Logger
        {
            get
            {
                if (s_LoggerInternal == null)
                {
                    s_LoggerInternal = LogHelper.GetLogger(false);
                }

                return s_LoggerInternal;
            }
        }

        private static int s_MainThreadId = -1;

        public static bool IsMainThread
        {
            get { return System.Threading.Thread.CurrentThread.ManagedThreadId == s_MainThreadId; }
        }

        /// <summary>
        /// Held for the whole snapshot-and-enqueue step, so requests enter the queue in the order
        /// their snapshots were taken.
        /// </summary>
        private object _saveSync = new object();
        /// <summary>
        /// Holds only properties that were set, read or loaded; guarded by lock(this) and replaced
        /// whole on each load.
        /// </summary>
        private Dictionary<SettingsProperty, Object> m_Values = new Dictionary<SettingsProperty, Object>();
        private Dictionary<String, SettingsProperty> m_Properties;
        /// <summary>
        /// Assigned only in LoadSync, so WasExplicitlySet needs a load first.
        /// </summary>
        private HashSet<String> m_ExplicitlySetPropertyNames;
        /// <summary>
        /// FIFO queue of pending writes, guarded by locking the list itself.
        /// </summary>
        LinkedList<SaveRequest> m_SaveRequests = new LinkedList<SaveRequest>();
        /// <summary>
        /// Static, so file writes from all pages run one at a time.
        /// </summary>
        private readonly static object s_SaveLock = new object();
        private readonly XmlSerializer m_Serializer = new XmlSerializer(SettingsPageBase.s_SettingsSimpleTypeSerialization)
        {
            Flags = XmlSerializerFlags.ReadableXml | XmlSerializerFlags.UseAttribute | XmlSerializerFlags.AllowMultipleAddType | XmlSerializerFlags.UnknownTypeAsString
        };

        private readonly AppSettingsBase m_AppSettingsBase;

        protected AppSettingsBase AppSettingsBase
        {
            get { return m_AppSettingsBase; }
        }

        private class SaveRequest
        {
            public string Filename { get; set; }
            public Dictionary<SettingsProperty, Object> ClonedValues { get; set; }
        }

        private class PropertyNameValue
        {
            public string Name { get; set; }
            public Object Value { get; set; }
        }

        const string k_BackupFilenameSuffix = ".bak";

        /// <summary>
        /// Set from the directory of the first file passed in and reused by every page afterwards;
        /// for example, settings/Main.xml gives settings/bak/Main.xml.bak.
        /// </summary>
        static string s_BackupFolder = null;

        /// <summary>
        /// Creates the backup folder as a side effect, even when it is only called during a load.
        /// </summary>
        private string backupSaveFilename(string i_Filename)
        {
            FileInfo fileInfo = new FileInfo(i_Filename);
            if (string.IsNullOrEmpty(s_BackupFolder))
            {
                s_BackupFolder = System.IO.Path.Combine(fileInfo.Directory.ToString(), "bak");
            }

            if (!System.IO.Directory.Exists(s_BackupFolder))
                System.IO.Directory.CreateDirectory(s_BackupFolder);

            return Path.Combine(s_BackupFolder, fileInfo.Name + k_BackupFilenameSuffix);
        }

        /// <summary>
        /// Runs inside the base constructor, before the reflection scan.
        /// </summary>
        virtual protected void alterProperties() { }

        /// <summary>
        /// Member names become the keys in the file, so renaming a member orphans its stored value;
        /// on load that entry is dropped because GetProperty returns null. A field and a property
        /// with the same name make Dictionary.Add throw.
        /// </summary>
        private void initProperties()
        {
            alterProperties();
            m_Properties = new Dictionary<string, SettingsProperty>();
            foreach (FieldInfo fieldInfo in this.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // IsSubclassOf is false for the type itself, so a member declared as the abstract
                // SettingsProperty is skipped; only SettingsProperty<T> and its subclasses are
                // picked up.
                if (fieldInfo.FieldType.IsSubclassOf(typeof(SettingsProperty)))
                {
                    var settProp = (SettingsProperty)fieldInfo.GetValue(this);
                    settProp.Name = fieldInfo.Name;
                    settProp.SettingsPage = this;
                    m_Properties.Add(settProp.Name, settProp);
                }
            }
            foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (propertyInfo.PropertyType.IsSubclassOf(typeof(SettingsProperty)))
                {
                    var settProp = (SettingsProperty)propertyInfo.GetValue(this, null);
                    settProp.Name = propertyInfo.Name;
                    settProp.SettingsPage = this;
                    m_Properties.Add(settProp.Name, settProp);
                }
            }
        }

        /// <summary>
        /// Every stored value type must be registered before the first save or load: the record
        /// type, string, each property's T, then extra types from addTypes.
        /// </summary>
        private void initSerializer()
        {
            m_Serializer.AddType<String>();
            m_Serializer.AddType<PropertyNameValue>();

            foreach (KeyValuePair<string, SettingsProperty> kvp in m_Properties)
            {
                m_Serializer.AddType(kvp.Value.Type);
            }

            addTypes(m_Serializer);
        }

        protected virtual void addTypes(XmlSerializer i_Serializer)
        {

        }

        private void notifyChangedAllProperties()
        {
            foreach (SettingsProperty prop in m_Properties.Values)
            {
                propertyChanged(prop);
            }
            OnNotifiedAllProperties();
        }

        protected virtual void OnNotifiedAllProperties()
        {

        }

        /// <summary>
        /// GetValue calls this while holding lock(this), so overrides can run under the page lock.
        /// </summary>
        protected virtual void propertyChanged(SettingsProperty i_Property)
        {

        }

        /// <summary>
        /// Its callers (saveSync, clearSaveBackLog) hold m_Serializer, and it writes the file before
        /// it returns, on any thread. s_SaveLock is static, so writes from all pages
        /// happen one at a time.
        /// </summary>
        private void doSaveSync(SaveRequest i_Request)
        {
            try
            {
                lock (s_SaveLock)
                {
                    // When every value equals its default and no file exists yet, nothing is
                    // written.
                    if (i_Request.ClonedValues.Count == 0 && !File.Exists(i_Request.Filename))
                    {
                        return;
                    }
                    // Turns the snapshot into name/value records; this list is the whole file
                    // content.
                    LinkedList<PropertyNameValue> list = new LinkedList<PropertyNameValue>();
                    foreach (KeyValuePair<SettingsProperty, Object> kvp in i_Request.ClonedValues)
                    {
                        list.AddLast(new PropertyNameValue() { Name = kvp.Key.Name, Value = kvp.Value });
                    }
                    try
                    {
                        using (var destination = new MemoryStream())
                        {
                            // Serializing into memory first means a serializer exception reaches
                            // the catch below before the existing file or its backup is touched.
                            m_Serializer.SerializeList(destination, list);
                            destination.Flush();
                            destination.Position = 0;
                            using (StreamReader reader = new StreamReader(destination))
                            {
                                try
                                {
                                    // The old backup is replaced by a copy of the current file;
                                    // any failure here is swallowed so the new content is still
                                    // written.
                                    if (File.Exists(i_Request.Filename))
                                    {
                                        string backupSaveFilename = this.backupSaveFilename(i_Request.Filename);
                                        if (File.Exists(backupSaveFilename))
                                        {
                                            File.Delete(backupSaveFilename);
                                        }
                                        File.Copy(i_Request.Filename, backupSaveFilename);
                                    }
                                }
                                catch { }
                                // Overwrites the whole file, so a value that was reset to its
                                // default disappears from the file.
                                File.WriteAllText(i_Request.Filename, reader.ReadToEnd());
                                reader.Close();
                            }
                            destination.Close();
                        }
                    }
                    catch (Exception savingException)
                    {
                        s_Logger.LogError("Error when trying to save new settings file: " + i_Request.Filename + " - " + savingException);
                    }
                }
            }
            catch (System.Exception ex)
            {
                s_Logger.HandleCatch(ex, "Failed to save settings to: " + i_Request.Filename);
            }
        }

        /// <summary>
        /// Each background task pops the oldest request, not necessarily its own; if
        /// clearSaveBackLog already drained the queue, the task finds it empty and returns.
        /// </summary>
        private void saveSync()
        {
            lock (m_Serializer)
            {
                SaveRequest request;
                lock (m_SaveRequests)
                {
                    if (m_SaveRequests.Count == 0)
                    {
                        return;
                    }
                    request = m_SaveRequests.First.Value;
                    m_SaveRequests.RemoveFirst();
                }
                doSaveSync(request);
            }
        }

        /// <summary>
        /// Writes every queued request in order on the calling thread, taking locks in the same
        /// order as saveSync (serializer, then queue).
        /// </summary>
        private void clearSaveBackLog()
        {
            lock (m_Serializer)
            {
                SaveRequest[] requests;
                lock (m_SaveRequests)
                {
                    requests = new SaveRequest[m_SaveRequests.Count];
                    m_SaveRequests.CopyTo(requests, 0);
                    m_SaveRequests.Clear();
                }
                foreach (SaveRequest request in requests)
                {
                    doSaveSync(request);
                }
            }
        }

        /// <summary>
        /// Pending saves are flushed first so the file on disk reflects the latest queued save;
        /// nested locking of m_Serializer is fine because Monitor locks are reentrant.
        /// </summary>
        private void internalLoadSync(String i_Filename)
        {
            try
            {
                lock (m_Serializer)
                {
                    clearSaveBackLog();
                    List<PropertyNameValue> list = new List<PropertyNameValue>();
                    string backupFilename = this.backupSaveFilename(i_Filename);
                    // When neither file exists the list stays empty and every property reverts to
                    // its default.
                    if (File.Exists(i_Filename) || File.Exists(backupFilename))
                    {
                        string filenameToLoadFrom = i_Filename;
                        // With only the backup present, it is copied back into place; if the copy
                        // fails or still leaves no file, the backup is read directly.
                        if (!File.Exists(filenameToLoadFrom))
                        {
                            try
                            {
                                File.Copy(backupFilename, filenameToLoadFrom);
                                if (!File.Exists(filenameToLoadFrom))
                                    filenameToLoadFrom = backupFilename;
                            }
                            catch
                            {
                                filenameToLoadFrom = backupFilename;
                            }
                        }

                        using (FileStream fileStream = new FileStream(filenameToLoadFrom, FileMode.Open, PageFileAccess))
                        {
                            try
                            {
                                m_Serializer.DeserializeList(fileStream, list);
                            }
                            catch (Exception exTryGetFromMainSettingFile)
                            {
                                s_Logger.HandleCatch(exTryGetFromMainSettingFile, "Failed to read from file: " + filenameToLoadFrom);

                                // Falls back to the backup only when the main file failed and it
                                // was not the backup already being read.
                                if (filenameToLoadFrom != backupFilename && File.Exists(backupFilename))
                                {
                                    s_Logger.LogInfo("Attempting to load setting file from backup file:");
                                    using (FileStream backUpFileStream = new FileStream(backupFilename, FileMode.Open, PageFileAccess))
                                    {
                                        try
                                        {
                                            m_Serializer.DeserializeList(backUpFileStream, list);
                                        }
                                        catch (Exception exTryGetFromBackupFile)
                                        {
                                            s_Logger.HandleCatch(exTryGetFromBackupFile, "Failed to read from backup file: " + backupFilename);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Dictionary<SettingsProperty, Object> newValues = new Dictionary<SettingsProperty, Object>();
                    // Unknown names are dropped, and a value must have exactly the property's
                    // type, so a stored Int32 for an Int64 property is ignored. Null is kept only
                    // for reference types. A duplicate name makes Add throw; the outer catch logs
                    // it and m_Values stays as it was.
                    foreach (PropertyNameValue kvp in list)
                    {
                        SettingsProperty prop = GetProperty(kvp.Name);
                        if (prop != null)
                        {
                            if (kvp.Value == null || kvp.Value.GetType() == prop.Type)
                            {
                                if (kvp.Value != null || !prop.Type.IsValueType)
                                {
                                    newValues.Add(prop, kvp.Value);
                                }
                            }
                        }
                    }
                    // Swapping the whole dictionary under the lock means readers see either all
                    // old or all new values.
                    lock (this)
                    {
                        m_Values = newValues;
                    }
                }
            }
            catch (System.Exception ex)
            {
                s_Logger.HandleCatch(ex, "Failed to load settings from: " + i_Filename);
            }
        }

        /// <summary>
        /// Applies only to loads; the save path does not check ReadOnly.
        /// </summary>
        private FileAccess PageFileAccess => ReadOnly ? FileAccess.Read : FileAccess.ReadWrite;

        /// <summary>
        /// Value types reject null, and mismatched types are rejected, unless the matching
        /// ResolveDefault flag is fully set; then a fresh clone of the default is stored. The type
        /// test needs an exact match, so a subtype counts as a mismatch. propertyChanged fires
        /// outside the lock, even if the value did not change.
        /// </summary>
        public void SetValue(SettingsProperty i_Property, Object i_Value, eSetFlags i_Flags)
        {
            Object newValue;
            if (i_Value == null)
            {
                if (i_Property.Type.IsValueType)
                {
                    if ((i_Flags & eSetFlags.NullValueTypeResolveDefault) == eSetFlags.NullValueTypeResolveDefault)
                    {
                        newValue = i_Property.cloneDefaultValue();
                    }
                    else
                    {
                        throw new Exception(string.Format("Trying to set value type property '{0}' with null", i_Property.Name));
                    }
                }
                else
                {
                    newValue = null;
                }
            }
            else if (i_Property.Type == i_Value.GetType())
            {
                newValue = i_Value;
            }
            else if ((i_Flags & eSetFlags.TypeMismatchResolveDefault) == eSetFlags.TypeMismatchResolveDefault)
            {
                newValue = i_Property.cloneDefaultValue();
            }
            else
            {
                throw new Exception(string.Format(
                    "Trying to set property '{0}' of type '{1}' with item of type '{2}'",
                    i_Property.Name,
                    i_Property.Type.Name,
                    i_Value.GetType().Name));
            }
            lock (this)
            {
                m_Values[i_Property] = newValue;
            }
            propertyChanged(i_Property);
        }

        /// <summary>
        /// A missing entry is filled with a cloned default, stored and notified; with readOnly
        /// true, null is returned and nothing is stored. Stored defaults are filtered out again
        /// when saving.
        /// </summary>
        public Object GetValue(SettingsProperty i_Property, bool readOnly = false)
        {
            Object retVal = null;
            lock (this)
            {
                if (!m_Values.TryGetValue(i_Property, out retVal) && !readOnly)
                {
                    retVal = i_Property.cloneDefaultValue();
                    m_Values[i_Property] = retVal;
                    propertyChanged(i_Property);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reflects the names loaded by the last LoadSync; later SetValue calls do not add to it.
        /// </summary>
        public Boolean WasExplicitlySet(SettingsProperty i_Property)
        {
            return m_ExplicitlySetPropertyNames.Contains(i_Property.Name);
        }

        public SettingsProperty GetProperty(String i_Name)
        {
            return m_Properties.ContainsKey(i_Name) ? m_Properties[i_Name] : null;
        }

        /// <summary>
        /// Throws InvalidCastException when T does not match the property's type.
        /// </summary>
        public SettingsProperty<T> GetProperty<T>(String i_Name)
        {
            return (SettingsProperty<T>)GetProperty(i_Name);
        }

        /// <summary>
        /// Queues a save, then drains the queue on the calling thread so queued requests are
        /// written before this returns.
        /// </summary>
        public void SaveSync()
        {
            SaveAsync();
            clearSaveBackLog();
        }

        public void SaveAsync()
        {
            m_AppSettingsBase.SavePageAsync(this);
        }

        /// <summary>
        /// Values equal to their default are removed from the snapshot, so a property with default
        /// 5 and value 5 is not written. The others are deep-cloned, so later changes to mutable
        /// values do not reach the pending save. Keys are copied to an array first because the
        /// dictionary changes inside the loop.
        /// </summary>
        public void SaveAsync(string i_Filename)
        {
            try
            {
                lock (_saveSync)
                {
                    Dictionary<SettingsProperty, Object> clonedValues;
                    lock (this)
                    {
                        clonedValues = new Dictionary<SettingsProperty, Object>(m_Values);
                    }
                    var keys = new SettingsProperty[clonedValues.Count];
                    clonedValues.Keys.CopyTo(keys, 0);
                    foreach (var key in keys)
                    {
                        if (key.isEqaulToDefault(clonedValues[key]))
                        {
                            clonedValues.Remove(key);
                        }
                        else
                        {
                            clonedValues[key] = XmlSerializer.CloneObject(clonedValues[key], SettingsPageBase.s_SettingsSimpleTypeSerialization);
                        }
                    }
                    lock (m_SaveRequests)
                    {
                        m_SaveRequests.AddLast(new SaveRequest() { Filename = i_Filename, ClonedValues = clonedValues });
                    }
                    // One task is started per request; errors during the snapshot are logged, not
                    // thrown.
                    Task.Run(() => saveSync());
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx($"Save setting '{i_Filename}' async error", ex);
            }
        }

        /// <summary>
        /// The order matters: values load first, then the names present become the explicitly-set
        /// set, then every property is notified.
        /// </summary>
        public void LoadSync(String i_Filename)
        {
            internalLoadSync(i_Filename);
            m_ExplicitlySetPropertyNames = new HashSet<string>(m_Values.Select(x => x.Key.Name));
            notifyChangedAllProperties();
        }

        public void ReloadSync()
        {
            m_AppSettingsBase.LoadPageSync(this);
        }

        /// <summary>
        /// Shallow copy: the dictionary is new but the property objects are shared.
        /// </summary>
        public Dictionary<String, SettingsProperty> CloneProperties()
        {
            return new Dictionary<string, SettingsProperty>(m_Properties);
        }

        /// <summary>
        /// The runtime type name, so each subclass has its own name.
        /// </summary>
        public String Name { get { return this.GetType().Name; } }

        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// Holds only the default; the current value lives in the owning page, which sets SettingsPage
    /// during its scan.
    /// </summary>
    public abstract class SettingsProperty
    {
        private readonly Object m_DefaultValue;
        private String m_Name;

        public abstract Type Type { get; }

        public SettingsProperty(Object i_DefaultValue)
        {
            m_DefaultValue = i_DefaultValue;
        }

        /// <summary>
        /// Compares serialized forms, so distinct instances with the same content count as equal.
        /// </summary>
        internal Boolean isEqaulToDefault(Object i_Other)
        {
            return XmlSerializer.SerializewiseEquals(m_DefaultValue, i_Other, SettingsPageBase.s_SettingsSimpleTypeSerialization);
        }

        /// <summary>
        /// Returns a copy, so a caller that mutates the result cannot change the stored default.
        /// </summary>
        internal Object cloneDefaultValue()
        {
            return XmlSerializer.CloneObject(m_DefaultValue, SettingsPageBase.s_SettingsSimpleTypeSerialization);
        }

        /// <summary>
        /// Returns the shared default instance; mutating it changes the default for every later
        /// reset and comparison.
        /// </summary>
        internal Object getDefaultValue_BeWareWhenCallingThisMethod()
        {
            return m_DefaultValue;
        }

        internal SettingsPageBase SettingsPage { get; set; }

        public String Name
        {
            get { return m_Name; }
            internal set { m_Name = value; }
        }

        /// <summary>
        /// Uses the throwing flags, but the exception is caught and logged, so a rejected value
        /// leaves the current value unchanged.
        /// </summary>
        public void SetValue(Object i_Value)
        {
            try
            {
                SettingsPage.SetValue(this, i_Value, eSetFlags.TypeMismatchThrowException | eSetFlags.NullValueTypeThrowException);
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger(false).LogError("Error set setting value: " + m_Name + " - " + ex);
            }
        }

        public Object GetValue(bool readOnly = false)
        {
            return SettingsPage.GetValue(this, readOnly);
        }

        /// <summary>
        /// The first GetValue call may store and notify the default.
        /// </summary>
        public override string ToString()
        {
            if (GetValue() == null)
                return "(no value)";
            return GetValue().ToString();
        }
    }

    public class SettingsProperty<T> : SettingsProperty
    {
        public SettingsProperty(T i_DefaultValue)
            : base(i_DefaultValue)
        {
        }

        public override Type Type
        {
            get { return typeof(T); }
        }

        public T CloneDefaultValue()
        {
            return (T)cloneDefaultValue();
        }

        public T GetDefaultValue_BeCarefulWhenUsingThisResult()
        {
            return (T)getDefaultValue_BeWareWhenCallingThisMethod();
        }

        /// <summary>
        /// The getter fills in the default when missing. The setter reads without filling, skips
        /// equal values so no notification fires, and always sets when nothing is stored yet. Any
        /// exception from the cast or Equals falls back to setting.
        /// </summary>
        public T Value
        {
            get { return (T)GetValue(); }
            set
            {
                Object originalValue = GetValue(true);
                try
                {
                    if (originalValue == null ||
                        !((T)originalValue).Equals(value))
                    {
                        SetValue(value);
                    }
                }
                catch
                {
                    SetValue(value);
                }
            }
        }

        public static implicit operator T(SettingsProperty<T> x)
        {
            return x.Value;
        }
    }

    /// <summary>
    /// Treats JObject as a simple type carried as JSON text; reading text that parses to something
    /// other than an object, such as an array, makes the cast throw.
    /// </summary>
    public class SettingsSimpleTypeSerialization : ISimpleTypeSerialization
    {
        public bool IsSimpleType(System.Type i_Type)
        {
            return typeof(Newtonsoft.Json.Linq.JObject) == i_Type;
        }
        
        public string ConvertForSerialization(object i_Value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(i_Value);
        }

        public object ConvertForDeserialization(string i_Value)
        {
            return (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(i_Value);
        }
    }
}
