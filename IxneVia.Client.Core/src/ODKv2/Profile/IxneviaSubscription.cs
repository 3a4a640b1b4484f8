/*
 * Exposes an extension's subscription plans to its browser page under the name "subscriptions".
 * Both getters check login first and answer an error object through the callback when no user is
 * logged in. Otherwise they answer with data that the session's subscription manager holds for
 * this extension's UID. The change notification is wired lazily: the manager's SubscriptionChanged
 * is hooked only when the page first adds an "onSubscriptionChanged" listener, and Dispose unhooks
 * it. Changes for other extensions are ignored, and matching ones push the current plan ids to the
 * page.
 */
using ODKv2API;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.Core.Windows;
using Ixnevia.Subscriptions.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.ODKv2.Profile
{
    public class IxneviaSubscription : ODKv2APILocalHelper, IIxneviaSubscription
    {
        #region Members

        /// <summary>
        /// Static, so one logger is shared by every instance.
        /// </summary>
        private static ILogger _logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Once set, it stays true, so a second "onSubscriptionChanged" listener does not hook the
        /// manager event a second time.
        /// </summary>
        private bool _didRegisterChangedEvent;

        #endregion

        #region Constructors

        internal IxneviaSubscription(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent, string propertyName)
            : base(browserView, extension, parent, propertyName) { }

        #endregion

        protected override string Name => "subscriptions";

        #region IIxneviaSubscription implementation

        public void getActivePlans(JSFunctionDescriptor<ActivePlansResult> callback)
        {
            // With no callback there is nobody to answer, so the request is dropped.
            if (callback == null)
                return;

            if (!LoginSession.Instance.NewLoginService.LoggedIn)
            {
                callback.Invoke(new ActivePlansResult() { Error = "user not logged in" });
                return;
            }

            // The helper returns null when the manager has no list or throws; the answer still
            // reports Success true, with plans set to null.
            int[] plans = GetExtensionSubscriptionsIds();
            callback.Invoke(new ActivePlansResult() { Success = true, plans = plans });
        }

        public void getDetailedActivePlans(SubscriptionState state, JSFunctionDescriptor<DetailedActivePlansResult> callback)
        {
            getDetailedActivePlans(callback); // The additional 'state' parameter is not used.
        }

        public void getDetailedActivePlans(JSFunctionDescriptor<DetailedActivePlansResult> callback)
        {
            if (callback == null)
                return;

            if (!LoginSession.Instance.NewLoginService.LoggedIn)
            {
                callback.Invoke(new DetailedActivePlansResult() { Error = "user not logged in" });
                return;
            }

            DetailedActivePlan[] plans = GetExtensionSubscriptions();
            callback.Invoke(new DetailedActivePlansResult() { Success = true, plans = plans });
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event never meets a null delegate.
        /// </summary>
        public event EventHandler onSubscriptionChanged = (s, e) => { };

        #endregion

        #region Overridden methods

        public override void Dispose()
        {
            // Unhooks the handler that OnEventListenerAdded may have attached, before the base
            // class releases its own resources.
            LoginSession.Instance.SubscriptionManager.SubscriptionChanged -= SubscriptionChanged;
            base.Dispose();
        }

        protected override void OnEventListenerAdded(string eventName)
        {
            if (!_didRegisterChangedEvent && eventName == "onSubscriptionChanged")
            {
                LoginSession.Instance.SubscriptionManager.SubscriptionChanged += SubscriptionChanged;
                _didRegisterChangedEvent = true;
            }

            base.OnEventListenerAdded(eventName);
        }

        #endregion

        #region Private methods

        private void SubscriptionChanged(Subscription subscription)
        {
            // The manager raises this for every extension's subscriptions; only changes whose
            // ExtensionId equals this instance's UID reach the page.
            if (subscription.ExtensionId != UID)
                return;

            this.InvokeEvent("onSubscriptionChanged", new { plans = GetExtensionSubscriptionsIds() }, string.Empty);
        }

        /// <summary>
        /// Projects each subscription to its PlanId; for two subscriptions with plans 3 and 7 the
        /// page gets [3, 7]. A null list or any exception yields null, and the exception is logged
        /// with the UID.
        /// </summary>
        private int[] GetExtensionSubscriptionsIds()
        {
            try
            {
                List<Subscription> extensionSubscriptions = LoginSession.Instance.SubscriptionManager.GetExtensionSubscriptions(UID, true);

                if (extensionSubscriptions == null)
                    return null;

                return extensionSubscriptions.Select(x => x.PlanId).ToArray();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx(string.Format("get extension |{0}| subscriptions error", UID), ex);
                return null;
            }
        }

        /// <summary>
        /// Builds one DetailedActivePlan per subscription, in list order. A null list or an
        /// exception outside the per-plan block returns null after logging.
        /// </summary>
        private DetailedActivePlan[] GetExtensionSubscriptions()
        {
            try
            {
                List<Subscription> extensionSubscriptions = LoginSession.Instance.SubscriptionManager.GetExtensionSubscriptions(UID, true);

                if (extensionSubscriptions == null)
                    return null;

                List<DetailedActivePlan> plans = new List<DetailedActivePlan>();

                extensionSubscriptions.ForEach((sub) =>
                {
                    var detailedPlan = new DetailedActivePlan();
                    detailedPlan.PlanId = sub.PlanId;
                    detailedPlan.State = sub.State;
                    // For example, an expiry 30 days away with a 5-day grace is reported as 25
                    // days away.
                    detailedPlan.ExpiryDate = sub.Expiry - sub.Grace; //Subtract the grace time from extension ExpiryDate
                    // Title and Description are null-safe, but Price and PeriodMonths dereference
                    // Plan. When Plan is null the exception is swallowed, and the plan is still
                    // added with the values set so far.
                    try
                    {
                        detailedPlan.Title = sub.Plan?.Title;
                        detailedPlan.Description = sub.Plan?.Description;
                        detailedPlan.Price = sub.Plan.Price;
                        detailedPlan.PeriodMonths = sub.Plan.PeriodMonths;
                    }
                    catch
                    {

                    }

                    plans.Add(detailedPlan);
                });
                return plans.ToArray();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx(string.Format("get extension |{0}| subscriptions error", UID), ex);
                return null;
            }
        }

        #endregion
    }
}
