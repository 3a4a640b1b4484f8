/*
 * Shares a video to the Gfycat account that is signed in. On retries it first checks that the same
 * user is still signed in. It then creates a gfy entry from the API params, uploads the file into
 * it, and polls until Gfycat reports the gfy complete. Every failed step records an error code and
 * sub-error for the service's failure event. Cancellation is rethrown so the service can raise its
 * cancelled event.
 */
using System;
using System.Threading;
using IxneVia.BL.Interfaces.Enums.Social;
using Ixnevia.Social.Gfycat.Api;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;

namespace Ixnevia.Social.Gfycat.ShareHandlers
{
  public sealed class GfycatShareHandlerUserPage : GfycatShareHandlerBase
  {
    public GfycatShareHandlerUserPage(GfycatApi gfycatApi, GfycatShareParams shareParams, GfycatUser userInfo) : base(gfycatApi, shareParams)
    {
      _userInfo = userInfo;
    }

    // -------------------------------------------------------------------------------------------
    // Share action
    // -------------------------------------------------------------------------------------------
    public override async System.Threading.Tasks.Task<bool> Perform(CancellationToken? token = null)
    {
      // The token is not passed to the base Perform.
      await base.Perform(null);

      try
      {
        InvokeOnProgress(ShareState.Uploading, 0);

        // A different user, or no user at all, stops the attempt with InconsistentUser, so a retry
        // never uploads to another account.
        if (!await CheckSameUser())
        {
          _logger.LogError("Different Gfycat user is logged in, canceling retry");
          SetLastError(ApiStatus.Error.InconsistentUser);
          return false;
        }

        // Clears the error from an earlier attempt before the steps that set their own errors.
        SetLastError(ApiStatus.Error.Ok);

        // Cancellation is checked before creating the gfy and again before the upload; the upload
        // call also receives the token.
        token?.ThrowIfCancellationRequested();

        // The result pairs a status (Key) with data (Value). A null Value fails with the status's
        // error code and the "gfycat_new" sub-error.
        var gfycatData = await _gfycatApi.NewGfycatAsync(ShareParams.ApiParams);
        if (gfycatData.Value == null)
        {
          SetLastError(gfycatData.Key.ErrorCode, kSubErrorNewGfycat);
          return false;
        }

        InvokeOnProgress(ShareState.Processing, 0);
        token?.ThrowIfCancellationRequested();

        // Uploads the file into the gfy entry that was just created, identified by the returned
        // data.
        var actionResult = await _gfycatApi.UploadGfycatAsync(ShareParams.Asset, gfycatData.Value, token);
        if (!actionResult.Success)
        {
          SetLastError(actionResult.ErrorCode, kSubErrorGfycatUpload);
          return false;
        }

        InvokeOnProgress(ShareState.Processing, 100);

        // Polls by the gfy name assigned when the entry was created.
        if (!await PollGfycatStatusAsync(gfycatData.Value.Gfyname))
        {
          SetLastError(ApiStatus.Error.NetworkError, kSubErrorGfycatPolling);
          return false;
        }

        SetLastSuccessfulGfycatUrl(gfycatData.Value.Gfyname);
        InvokeOnProgress(ShareState.Finalizing, 100);
        return true;
      }
      catch (OperationCanceledException ex)
      {
        // Cancellation bypasses the general catch below, so the caller receives it rather than a
        // false result.
        throw ex;
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("Failed to share video", ex);
        SetLastError(ApiStatus.Error.UnknownError);
        return false;
      }
    }

    // -------------------------------------------------------------------------------------------
    // Logic
    // -------------------------------------------------------------------------------------------
    private async System.Threading.Tasks.Task<bool> CheckSameUser()
    {
      // When _firstTry is set, the check is skipped and the user captured at construction is taken
      // as current.
      if (_firstTry) return true;

      // From the second try on, the signed-in user is fetched again; no user counts as a different
      // user.
      var infoResult = await _gfycatApi.GetUserInfoAsync();
      if (infoResult.Value == null)
      {
        return false;
      }

      // The canonical usernames must compare equal for the share to go on.
      return infoResult.Value.CanonicalUsername.CompareTo(_userInfo.CanonicalUsername) == 0;
    }

    // -------------------------------------------------------------------------------------------
    // Members
    // -------------------------------------------------------------------------------------------
    const string kSubErrorNewGfycat = "gfycat_new";
    /// <summary>
    /// Sub-error for a failed file upload; "gfycat_new" marks a failed gfy creation.
    /// </summary>
    const string kSubErrorGfycatUpload = "gfycat_upload";
    /// <summary>
    /// User signed in when the handler was built; retries compare against it.
    /// </summary>
    private GfycatUser _userInfo;
  }
}
