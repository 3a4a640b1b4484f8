/*
 * Renews a token on a schedule. StartRenewTimer stores the token info and sets a timer for a share
 * of the token's lifetime. The timer callback then passes that info to the supplied renewal
 * delegate, and a failed renewal sets the timer again. A token with zero seconds left raises
 * TokenInvalidated instead.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;

namespace Ixnevia.Login.Logic {
public interface IRenewalToken
{
    string Token { get; }

    uint SecondsToExpiry { get; }

    DateTime IssuedAt { get; }

    DateTime Expiry { get; }
}

public class TokenRenewalManager<T> where T : IRenewalToken
{
    private static readonly ILogger _logger = LogHelper.GetLogger(false);

    private readonly string serviceName;
    private SleepAwareTimer renewTimer;
    private T renewalInfo;
    private readonly Action<T> renewalMethod;
    /// <summary>
    /// Share of the time from issue to expiry to wait before renewing; the default is 0.8.
    /// </summary>
    private readonly double timeFractionToWaitBeforeExpiry;

    public event Action TokenInvalidated;

    public TokenRenewalManager(string serviceName, Action<T> renewalMethod, double timeFractionToWaitBeforeExpiry = 0.8)
    {
        if (renewalMethod == null)
        {
            throw new ArgumentNullException("A renewal method must be provided");
        }

        this.serviceName = serviceName;
        this.renewalMethod = renewalMethod;
        this.timeFractionToWaitBeforeExpiry = timeFractionToWaitBeforeExpiry;
    }

    /// <summary>
    /// Returns an empty string until StartRenewTimer has stored token info.
    /// </summary>
    public string GetRefreshToken()
    {
        return renewalInfo?.Token ?? string.Empty;
    }

    /// <summary>
    /// A null argument is logged and ignored, so any earlier info and timer stay in place.
    /// </summary>
    public void StartRenewTimer(T renewalInfo)
    {
        lock (this)
        {
            if (renewalInfo == null)
            {
                _logger.LogError(
                    $"Failed to start timer '{serviceName}': renewal info is null");
                return;
            }

            this.renewalInfo = renewalInfo;

            RunTimer();
        }
    }

    private void RunTimer()
    {
        lock (this)
        {
            if (renewalInfo == null)
            {
                return;
            }

            // Disposing the old timer first means only one timer is pending when this runs again.
            renewTimer?.Dispose();

            if (renewalInfo.SecondsToExpiry == 0)
            {
                TokenInvalidated?.Invoke();
                return;
            }

            // Lifetime from issue to expiry. For example, 3600 s at 0.8 gives 2880 s, and after
            // 100 s have already passed, the wait is 2780 s.
            var jwt = renewalInfo.Expiry - renewalInfo.IssuedAt;

            // we want to start it a little bit before it expires, hence the 0.8
            var timeToWaitSec = (int)(jwt.TotalSeconds * timeFractionToWaitBeforeExpiry);
            // If more time has passed than the scaled lifetime, for example 3000 s against 2880 s,
            // the difference is negative and the wait is raised to 10 s.
            var timeSinceLastRefresh = (int)(DateTime.UtcNow - renewalInfo.IssuedAt).TotalSeconds;
            // make sure we don't wait too little
            var timeToWait = Math.Max(10, timeToWaitSec - timeSinceLastRefresh);
            _logger.LogInfo($"Renewing '{serviceName}' {$"token in {timeToWait} seconds"}");
            // No state is passed to the timer, so the callback reads the renewalInfo field.
            renewTimer = new SleepAwareTimer(RenewTimerCallback, null, TimeSpan.FromSeconds(timeToWait), TimeSpan.Zero);
        }
    }

    private void RenewTimerCallback(object renewalInfoObj)
    {
        try
        {
            _logger.LogWarning($"Time To renew '{serviceName}' token!");
            if (renewalInfo == null)
            {
                throw new ArgumentException("renewal info is of wrong type");
            }

            // The timer is released before renewing. After a successful renewal, nothing here sets
            // a new timer until StartRenewTimer is called again.
            renewTimer?.Dispose();
            renewTimer = null;
            renewalMethod(renewalInfo);
        }
        catch (Exception ex)
        {
            _logger.LogErrorEx($"Renew '{serviceName}' token error", ex);
            // The renewal is scheduled again; an expired token is reported as invalid there.
            RunTimer();
        }
    }
}
}
