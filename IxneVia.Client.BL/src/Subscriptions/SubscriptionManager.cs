// Stand-in for the billing service's subscription records: no server is called and the user
// holds no subscription (unpaid), so every app sees no active plan.
using System;
using System.Collections.Generic;
using Ixnevia.Subscriptions.Model;

namespace Ixnevia.Subscriptions
{
    /// <summary>
    /// The user's subscriptions to apps' plans.
    /// </summary>
    public class SubscriptionManager
    {
        /// <summary>Raised when one of the user's subscriptions changes.</summary>
        public event Action<Subscription> SubscriptionChanged;

        /// <summary>
        /// The user's subscriptions to the app's plans (only the active ones, with i_ActiveOnly).
        /// </summary>
        public List<Subscription> GetExtensionSubscriptions(string i_ExtensionId, bool i_ActiveOnly)
        {
            return new List<Subscription>();
        }
    }
}

namespace Ixnevia.Subscriptions.Model
{
    public enum SubscriptionState
    {
        Active,
        Cancelled,
        Expired
    }

    /// <summary>A plan an app sells.</summary>
    public class SubscriptionPlan
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public double Price { get; set; }
        public int PeriodMonths { get; set; }
    }

    /// <summary>The user's subscription to one of an app's plans.</summary>
    public class Subscription
    {
        public string ExtensionId { get; set; }
        public int PlanId { get; set; }
        public SubscriptionState State { get; set; }
        public DateTime Expiry { get; set; }
        /// <summary>The time after the paid period during which the plan still works.</summary>
        public TimeSpan Grace { get; set; }
        public SubscriptionPlan Plan { get; set; }
    }
}
