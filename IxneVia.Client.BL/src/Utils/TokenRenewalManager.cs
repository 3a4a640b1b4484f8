/*
 * Schedules a one-shot renewal of a token at a fraction of its remaining lifetime and reports when
 * renewal can no longer be scheduled. StartRenewTimer stores the renewal info and calls RunTimer,
 * which replaces any earlier SleepAwareTimer with a new one. When the timer fires, the callback
 * drops the timer and passes the stored info to the renewal delegate. If that delegate throws,
 * RunTimer is called again, and it raises TokenInvalidated once the computed delay turns negative.
 * StartRenewTimer and RunTimer lock on the instance.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.BL.Utils
{
  internal class TokenRenewalManager<T> where T : IRenewalToken
  {
    private static readonly ILogger _logger = CommonUtils.Logging.LogHelper.GetLogger(false);

    private readonly string _serviceName;

    public event Action TokenInvalidated;

    private SleepAwareTimer _renewTimer;
    private T _renewalInfo;
    private readonly Action<T> _renewalMethod;
    private readonly double _timeFractionToWaitBeforeExpiry;

    public TokenRenewalManager(string serviceName, Action<T> renewalMethod, double timeFractionToWaitBeforeExpiry = 0.8)
    {
      if (renewalMethod == null)
      {
        throw new ArgumentNullException("A renewal method must be provided");
      }
      _serviceName = serviceName;
      _renewalMethod = renewalMethod;
      _timeFractionToWaitBeforeExpiry = timeFractionToWaitBeforeExpiry;
    }

    public string GetRefreshToken()
    {
      // Returns an empty string both before any info is stored and when the stored token is null.
      return _renewalInfo != null ? (_renewalInfo.Token ?? string.Empty) : string.Empty;
    }

    public void StartRenewTimer(T renewalInfo)
    {
      lock (this)
      {
        if (renewalInfo == null)
        {
          _logger.LogError("Failed to start timer '" + _serviceName + "': renewal info is null");
          return;
        }

        _renewalInfo = renewalInfo;
        RunTimer();
      }
    }

    private void RunTimer()
    {
      lock (this)
      {
        if (_renewalInfo == null)
        {
          return;
        }

        _renewTimer?.Dispose();

        // The cast truncates toward zero, so SecondsToExpiry 3600 with the default 0.8 gives 2880
        // seconds, and 12.5 seconds gives 10.
        int timeToRenew = (int)(_renewalInfo.SecondsToExpiry * _timeFractionToWaitBeforeExpiry);

        if (timeToRenew < 0)
        {
          TokenInvalidated?.Invoke();
          return;
        }

        // Delays of 0 to 9 seconds are raised to 10, so SecondsToExpiry 5 at 0.8 gives 4 and is
        // scheduled at 10 seconds.
        timeToRenew = Math.Max(10, timeToRenew);

        _logger.LogInfo("Renewing '" + _serviceName + "' " + string.Format("token in {0} seconds", timeToRenew));

        _renewTimer = new SleepAwareTimer(RenewTimerCallback, null, TimeSpan.FromSeconds(timeToRenew), TimeSpan.Zero);
      }
    }

    /// <summary>
    /// The timer state argument is ignored; the callback uses the stored _renewalInfo. Exceptions
    /// from the renewal method are logged and the renewal is scheduled again, which reports
    /// TokenInvalidated once the token has expired.
    /// </summary>
    private void RenewTimerCallback(object renewalInfoObj)
    {
      try
      {
        _logger.LogWarning("Time To renew '" + _serviceName + "' token!");
        if (_renewalInfo == null)
        {
          throw new ArgumentException("renewal info is of wrong type");
        }
        // The timer is cleared before the delegate runs, so a RunTimer call made from the catch
        // block starts from no timer.
        _renewTimer?.Dispose();
        _renewTimer = null;
        _renewalMethod(_renewalInfo);
      }
      catch (Exception e)
      {
        _logger.LogErrorEx("Renew '" + _serviceName + "' token error", e);
        RunTimer();
      }
    }
  }
}
