using IxneVia.Client.Core.Browser;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.Core.ViewModels.Browser
{
	/// <summary>
	/// Tracks, per rule, how far a tab has progressed through the rule's ordered address fragments.
	/// </summary>
	internal class BrowserTabRuleController
	{
		private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

		private BrowserTabViewModel _viewModel;
		private BrowserTabExtraData _data;
		/// <summary>
		/// Maps rule name to the index of the next step to match; rules sharing a name share one
		/// counter.
		/// </summary>
		private Dictionary<string, int> rulesSteps = new Dictionary<string, int>();

		internal BrowserTabRuleController(BrowserTabViewModel viweModel, BrowserTabExtraData data)
		{
			_viewModel = viweModel;
			_data = data;

			if (_data.rules != null && _data.rules.rules != null)
			{
				foreach (var rule in _data.rules.rules)
				{
					rulesSteps[rule.name] = 0;
				}
			}
		}

		/// <summary>
		/// Each load can advance a rule by at most one step. For steps "a","b", a load containing
		/// "a" moves to index 1; then a load containing "b" reaches 2 and fires the rule.
		/// </summary>
		public void OnLoadEnd(string url)
		{
			if (_data.rules == null || _data.rules.rules == null)
				return;

			if (_data.rules.rules.Length == 0)
				return;

			foreach (var rule in _data.rules.rules)
			{
				// Only rules present at construction are tracked.
				if (rulesSteps.ContainsKey(rule.name))
				{
					int ruleStepIndex = rulesSteps[rule.name];
					if (ruleStepIndex < rule.steps.Length)
					{
						string step = rule.steps[ruleStepIndex];
						// Matching is a case-insensitive substring test, not a full address
						// comparison.
						if (url.ToLower().Contains(step.ToLower()))
						{
							s_Logger.LogInfo(string.Format("Browser rule step {0} / {1} found: {2}", ruleStepIndex, rule.steps.Length, rule.name));

							rulesSteps[rule.name]++;
							// Equality, not greater-or-equal, so a completed rule fires once and
							// its counter stays past the last step.
							if (rulesSteps[rule.name] == rule.steps.Length)
							{
								ExecuteRule(rule);
							}
						}
					}
				}
			}
		}

		private void ExecuteRule(IxneVia.Client.Core.RemoteConfiguration.BrowserRule rule)
		{
			s_Logger.LogInfo(string.Format("Execute browser rule: {0} action: {1}", rule.name, rule.action));
			if (rule.action == "hide")
			{
				// The browser is toggled only if it was hidden before, returning it to that state.
				if (_data.BrowserWasHidden == false)
				{
					s_Logger.LogInfo("Dismiss hiding browser Rule due to : browser was visible");
					return;
				}
				else
				{
					WindowsManager.Instance.BrowserManagerObj.ToggleShowHideBrowserWindow();
				}
			}
		}
	}
}
