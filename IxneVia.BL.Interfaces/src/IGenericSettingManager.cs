/*
 * String key-value store: list keys, get, put and delete, each reporting success, plus a typed get
 * for reference types.
 */
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces
{    
    public interface IGenericSettingManager
    {
        IEnumerable<string> GetKeys();
        string Get(string key);
        bool Put(string key, string data);
        bool Delete(string key);

        T Get<T>(string key) where T : class;
    }
}
