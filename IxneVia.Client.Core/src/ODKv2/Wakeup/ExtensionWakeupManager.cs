/*
 * Keeps the active wakeup rules of each extension, keyed by extension uid and then by rule name,
 * and stops each rule as it is taken out. Callers create, list and remove rules under one lock.
 * Creating a rule replaces and stops any rule with the same name. A removal event from the
 * extension data manager stops and drops every rule of that extension. The private helpers expect
 * the caller to hold the lock; RemoveRule takes it again, which works because C# locks are
 * reentrant.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.ODKv2.Wakeup
{
    internal class ExtensionWakeupManager
    {
        private readonly ODKv2ExtensionManager _extManager;
        private object _sync = new object();

        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        /// <summary>
        /// The outer key is the extension uid and the inner key is the rule name. An inner map can
        /// be left empty after single removals, because only RemoveExtension drops the uid entry.
        /// </summary>
        private Dictionary<string, Dictionary<string, IExtensionWakeupRule>> _activeRules = new Dictionary<string, Dictionary<string, IExtensionWakeupRule>>();

        public ExtensionWakeupManager(ODKv2ExtensionManager extensionManager)
        {
            _extManager = extensionManager;
            // Subscribing here makes the rules of a removed extension stop without any call to
            // Remove.
            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved += OnExtensionRemoved;
        }

        public List<IExtensionWakeupRule> GetAll(string uid)
        {
            var result = new List<IExtensionWakeupRule>();
            lock (_sync)
            {
                Dictionary<string, IExtensionWakeupRule> val = null;
                if (!_activeRules.TryGetValue(uid, out val))
                    return result;

                // ToList copies the rules, so the caller can enumerate them after the lock is
                // released. An unknown uid gives an empty list.
                return val.Values.ToList();
            }
        }

        public bool Remove(string uid, string name = null)
        {
            lock (_sync)
            {
                // A null or empty name clears all rules of the uid and reports true even if none
                // existed.
                if (string.IsNullOrEmpty(name))
                {
                    RemoveExtension(uid);
                    return true;
                }

                return RemoveRule(uid, name);
            }
        }

        public bool CreateRule(string uid, string name, ODKv2API.WakeupOptions option, out string error)
        {
            lock (_sync)
            {
                if (!_activeRules.ContainsKey(uid))
                {
                    _activeRules[uid] = new Dictionary<string, IExtensionWakeupRule>();
                }

                return CreateRuleImp(uid, name, option, out error);
            }
        }

        private bool CreateRuleImp(string uid, string name, ODKv2API.WakeupOptions option, out string error)
        {
            // Stopping and removing a rule with the same name first replaces it and keeps Add from
            // throwing on a duplicate key. The old rule is gone even if the factory then fails.
            RemoveRule(uid, name);

            var newRule = WakeupRulesFactory.CreateRule(uid, name, option, out error);
            if (newRule == null)
                return false;

            _activeRules[uid].Add(name, newRule);
            return true;
        }

        private bool RemoveRule(string uid, string name)
        {
            try
            {
                lock (_sync)
                {
                    Dictionary<string, IExtensionWakeupRule> val = null;
                    if (!_activeRules.TryGetValue(uid, out val))
                        return false;

                    IExtensionWakeupRule toDelete = null;
                    if (!val.TryGetValue(name, out toDelete))
                        return false;

                    toDelete.Stop();
                    val.Remove(name);
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Remove rule |{uid}-{name}| error", ex);
            }

            return true;
        }

        private void RemoveExtension(string uid)
        {
            try
            {
                Dictionary<string, IExtensionWakeupRule> val = null;
                if (!_activeRules.TryGetValue(uid, out val))
                    return;

                val.Values.ForEach(x => x.Stop());
                val.Clear();

                _activeRules.Remove(uid);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Clear App '{uid}' rules error.", ex);
                // The uid entry is dropped even when a rule's Stop threw, so a failing rule cannot
                // keep the extension's map in place.
                try
                {
                    _activeRules.Remove(uid);
                }
                catch { }
            }
        }

        private void OnExtensionRemoved(object sender, ExtensionRemovedEventArgs args)
        {
            lock (_sync)
            {
                RemoveExtension(args.ExtensionData.UID);
            }
        }
    }
}
