/*
 * Declares a disposable manager that registers achievements by id, takes rule updates, and raises
 * events when a rule is fulfilled or an extension's data is stored.
 */
using IxneVia.Client.BL.Achievements;
using IxneVia.Client.BL.Achievements.Rules;
using System;
using Ixnevia.ODK.Common;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.BL.Achievements
{
	public interface IAchievementsManager : IDisposable
	{
		void AddAchievement(string id, Achievement i_Achievement);
		void Init();
		void UpdateAchievementRule(AchievementRuleBase i_Rule);
		event EventHandler<AchievementRuleEventArgs> AchievementRuleFulfilled;
		event Action<string> ExtensionDataStored;
		void ExtensionDataStoredOnServer(string i_UID);
	}
}
