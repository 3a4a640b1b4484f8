// Stand-in for the Chromium renderer binding (Xilium.CefGlue): the value containers that carry
// process messages. They hold their values for real, in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
    public sealed class CefBinaryValue : IDisposable
    {
        /// <summary>Releases the native handle; nothing is held here.</summary>
        public void Dispose() { }

        private readonly byte[] _data;

        private CefBinaryValue(byte[] data) { _data = data ?? new byte[0]; }

        public byte[] ToArray() => (byte[])_data.Clone();
    }

    /// <summary>One value of any CEF type.</summary>
    public sealed class CefValue : IDisposable
    {
        /// <summary>Releases the native handle; nothing is held here.</summary>
        public void Dispose() { }

        internal object Data;

        public CefValueType ValueType { get; internal set; } = CefValueType.Null;

        public static CefValue Create() => new CefValue();

        internal static CefValue Of(CefValueType type, object data) => new CefValue { ValueType = type, Data = data };

        public bool GetBool() => Data is bool b && b;
        public int GetInt() => Data is int i ? i : 0;
        public double GetDouble() => Data is double d ? d : (Data is int i ? i : 0);
        public string GetString() => Data as string;
        public CefBinaryValue GetBinary() => Data as CefBinaryValue;
        public CefDictionaryValue GetDictionary() => Data as CefDictionaryValue;
        public CefListValue GetList() => Data as CefListValue;
        public CefValue Copy() => Of(ValueType, Data);
    }

    public sealed class CefListValue : IDisposable
    {
        /// <summary>Releases the native handle; nothing is held here.</summary>
        public void Dispose() { }

        private readonly List<CefValue> _items = new List<CefValue>();

        public static CefListValue Create() => new CefListValue();

        public int Count => _items.Count;

        public bool SetSize(int size)
        {
            while (_items.Count < size) _items.Add(CefValue.Create());
            if (_items.Count > size) _items.RemoveRange(size, _items.Count - size);
            return true;
        }

        private CefValue At(int index) => index >= 0 && index < _items.Count ? _items[index] : null;

        private bool Put(int index, CefValueType type, object data)
        {
            if (index < 0) return false;
            if (index >= _items.Count) SetSize(index + 1);
            _items[index] = CefValue.Of(type, data);
            return true;
        }

        public CefValueType GetValueType(int index) => At(index)?.ValueType ?? CefValueType.Invalid;
        public bool GetBool(int index) => At(index)?.GetBool() ?? false;
        public int GetInt(int index) => At(index)?.GetInt() ?? 0;
        public double GetDouble(int index) => At(index)?.GetDouble() ?? 0;
        public string GetString(int index) => At(index)?.GetString();
        public CefBinaryValue GetBinary(int index) => At(index)?.GetBinary();
        public CefDictionaryValue GetDictionary(int index) => At(index)?.GetDictionary();
        public CefListValue GetList(int index) => At(index)?.GetList();

        public bool SetValue(int index, CefValue value) => value != null && Put(index, value.ValueType, value.Data);
        public bool SetNull(int index) => Put(index, CefValueType.Null, null);
        public bool SetBool(int index, bool value) => Put(index, CefValueType.Bool, value);
        public bool SetInt(int index, int value) => Put(index, CefValueType.Int, value);
        public bool SetDouble(int index, double value) => Put(index, CefValueType.Double, value);
        public bool SetString(int index, string value) => Put(index, CefValueType.String, value);
        public bool SetDictionary(int index, CefDictionaryValue value) => Put(index, CefValueType.Dictionary, value);
        public bool SetList(int index, CefListValue value) => Put(index, CefValueType.List, value);

        public CefListValue Copy()
        {
            var copy = new CefListValue();
            foreach (var item in _items) copy._items.Add(item.Copy());
            return copy;
        }
    }

    public sealed class CefDictionaryValue : IDisposable
    {
        /// <summary>Releases the native handle; nothing is held here.</summary>
        public void Dispose() { }

        private readonly Dictionary<string, CefValue> _items = new Dictionary<string, CefValue>();

        public static CefDictionaryValue Create() => new CefDictionaryValue();

        public string[] GetKeys() => _items.Keys.ToArray();

        private CefValue At(string key) => key != null && _items.TryGetValue(key, out var v) ? v : null;

        private bool Put(string key, CefValueType type, object data)
        {
            if (key == null) return false;
            _items[key] = CefValue.Of(type, data);
            return true;
        }

        public CefValueType GetValueType(string key) => At(key)?.ValueType ?? CefValueType.Invalid;
        public bool GetBool(string key) => At(key)?.GetBool() ?? false;
        public int GetInt(string key) => At(key)?.GetInt() ?? 0;
        public double GetDouble(string key) => At(key)?.GetDouble() ?? 0;
        public string GetString(string key) => At(key)?.GetString();
        public CefBinaryValue GetBinary(string key) => At(key)?.GetBinary();
        public CefDictionaryValue GetDictionary(string key) => At(key)?.GetDictionary();
        public CefListValue GetList(string key) => At(key)?.GetList();

        public bool SetBool(string key, bool value) => Put(key, CefValueType.Bool, value);
        public bool SetInt(string key, int value) => Put(key, CefValueType.Int, value);
        public bool SetString(string key, string value) => Put(key, CefValueType.String, value);
        public bool SetList(string key, CefListValue value) => Put(key, CefValueType.List, value);
    }

    /// <summary>A named message between the browser and renderer processes.</summary>
    public sealed class CefProcessMessage : IDisposable
    {
        /// <summary>Releases the native handle; nothing is held here.</summary>
        public void Dispose() { }

        private CefProcessMessage(string name, CefListValue arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        public static CefProcessMessage Create(string name) => new CefProcessMessage(name, CefListValue.Create());

        public string Name { get; }
        public CefListValue Arguments { get; }
        public CefProcessMessage Copy() => new CefProcessMessage(Name, Arguments.Copy());
    }
}
