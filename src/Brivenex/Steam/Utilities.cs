/*
 * Turns a Steam result code into a yes/no answer and logs a readable line for it. CheckError
 * switches over the code: k_EResultOK logs and returns true, and every other listed code logs its
 * own message and returns false. Any code not listed goes to the default branch, which returns
 * false without logging. Callers can test a Steam callback's result with one if and look up the
 * reason in the Unity console.
 */
using UnityEngine;
using Steamworks;

namespace Brivenex.Steam
{
    /// <summary>
    /// Static and stateless: CheckError depends only on its argument and on Debug.Log, so it needs
    /// no setup before use and keeps nothing between calls.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Returns true only for k_EResultOK. Every listed code writes exactly one console line.
        /// For example, k_EResultTimeout logs the timeout line and returns false, and k_EResultOK
        /// logs the success line and returns true.
        /// </summary>
        public static bool CheckError(EResult RESULT)
        {
            // Each case ends in its own return, so there is no fall-through between cases. A new
            // code needs its own case with a log line and a return, or it lands in default.
            switch (RESULT)
            {
                // The only branch that returns true. Even success is logged, so each successful
                // Steam call checked here still adds a line to the console.
                case EResult.k_EResultOK:
                    Debug.Log("Error Result: 1 - success.");
                    return true;
                // Every listed case from here down returns false and differs only in its logged
                // text, so the bool cannot tell failures apart. A caller that needs the cause must
                // look at the log or keep the EResult itself. Failures are written with Debug.Log
                // rather than LogWarning or LogError, so they appear as plain info entries and are
                // hidden by an errors-only console filter.
                case EResult.k_EResultFail:
                    Debug.Log("Error Result: 2 - generic failure.");
                    return false;
                // Connection failures return false at once. CheckError does not retry or wait, so
                // any retry has to happen in the caller.
                case EResult.k_EResultNoConnection:
                    Debug.Log("Error Result: 3 - no / failed network connection.");
                    return false;
                // Credential and session codes (bad password, logged in elsewhere, wrong protocol)
                // all map to the same false as any other failure.
                case EResult.k_EResultInvalidPassword:
                    Debug.Log("Error Result: 5 - password / ticket is invalid.");
                    return false;
                case EResult.k_EResultLoggedInElsewhere:
                    Debug.Log("Error Result: 6 - same user logged in elsewhere.");
                    return false;
                case EResult.k_EResultInvalidProtocolVer:
                    Debug.Log("Error Result: 7 - protocol version is incorrect.");
                    return false;
                case EResult.k_EResultInvalidParam:
                    Debug.Log("Error Result: 8 - a parameter is incorrect.");
                    return false;
                case EResult.k_EResultFileNotFound:
                    Debug.Log("Error Result: 9 - file was not found.");
                    return false;
                // Busy and invalid-state results are transient, but here they look the same as
                // permanent failures. A caller cannot use the bool alone to decide whether to try
                // again.
                case EResult.k_EResultBusy:
                    Debug.Log("Error Result: 10 - called method busy - action not taken.");
                    return false;
                case EResult.k_EResultInvalidState:
                    Debug.Log("Error Result: 11 - called object was in an invalid state.");
                    return false;
                case EResult.k_EResultInvalidName:
                    Debug.Log("Error Result: 12 - name is invalid.");
                    return false;
                case EResult.k_EResultInvalidEmail:
                    Debug.Log("Error Result: 13 - email is invalid.");
                    return false;
                case EResult.k_EResultDuplicateName:
                    Debug.Log("Error Result: 14 - name is not unique.");
                    return false;
                case EResult.k_EResultAccessDenied:
                    Debug.Log("Error Result: 15 - access is denied.");
                    return false;
                // A timeout returns false with no further handling here. The operation may still
                // finish on Steam's side, and nothing in this method can see that.
                case EResult.k_EResultTimeout:
                    Debug.Log("Error Result: 16 - operation timed out.");
                    return false;
                case EResult.k_EResultBanned:
                    Debug.Log("Error Result: 17 - VAC2 banned.");
                    return false;
                case EResult.k_EResultAccountNotFound:
                    Debug.Log("Error Result: 18 - account not found.");
                    return false;
                case EResult.k_EResultInvalidSteamID:
                    Debug.Log("Error Result: 19 - steamID is invalid.");
                    return false;
                case EResult.k_EResultServiceUnavailable:
                    Debug.Log("Error Result: 20 - The requested service is currently unavailable.");
                    return false;
                case EResult.k_EResultNotLoggedOn:
                    Debug.Log("Error Result: 21 - The user is not logged on.");
                    return false;
                // A request that is still pending returns false. To the caller, an operation in
                // progress reads exactly like one that failed.
                case EResult.k_EResultPending:
                    Debug.Log("Error Result: 22 - Request is pending (may be in process, or waiting on third party).");
                    return false;
                case EResult.k_EResultEncryptionFailure:
                    Debug.Log("Error Result: 23 - Encryption or Decryption failed.");
                    return false;
                case EResult.k_EResultInsufficientPrivilege:
                    Debug.Log("Error Result: 24 - Insufficient privilege.");
                    return false;
                // The general limit case. Its log text separates it from the temporary
                // k_EResultRateLimitExceeded further down; both return false.
                case EResult.k_EResultLimitExceeded:
                    Debug.Log("Error Result: 25 - Too much of a good thing.");
                    return false;
                case EResult.k_EResultRevoked:
                    Debug.Log("Error Result: 26 - Access has been revoked (used for revoked guest passes).");
                    return false;
                case EResult.k_EResultExpired:
                    Debug.Log("Error Result: 27 - License / Guest pass the user is trying to access is expired.");
                    return false;
                case EResult.k_EResultAlreadyRedeemed:
                    Debug.Log("Error Result: 28 - Guest pass has already been redeemed by account, cannot be acked again.");
                    return false;
                case EResult.k_EResultDuplicateRequest:
                    Debug.Log("Error Result: 29 - The request is a duplicate and the action has already occurred in the past, ignored this time.");
                    return false;
                case EResult.k_EResultAlreadyOwned:
                    Debug.Log("Error Result: 30 - All the games in this guest pass redemption request are already owned by the user.");
                    return false;
                case EResult.k_EResultIPNotFound:
                    Debug.Log("Error Result: 31 - IP address not found.");
                    return false;
                case EResult.k_EResultPersistFailed:
                    Debug.Log("Error Result: 32 - failed to write change to the data store.");
                    return false;
                case EResult.k_EResultLockingFailed:
                    Debug.Log("Error Result: 33 - failed to acquire access lock for this operation.");
                    return false;
                // Several cases from here on log only the label and number with no description
                // text, and they still return false. For these, the console line names no cause.
                case EResult.k_EResultLogonSessionReplaced:
                    Debug.Log("Error Result: 34.");
                    return false;
                case EResult.k_EResultConnectFailed:
                    Debug.Log("Error Result: 35.");
                    return false;
                case EResult.k_EResultHandshakeFailed:
                    Debug.Log("Error Result: 36.");
                    return false;
                case EResult.k_EResultIOFailure:
                    Debug.Log("Error Result: 37.");
                    return false;
                case EResult.k_EResultRemoteDisconnect:
                    Debug.Log("Error Result: 38.");
                    return false;
                case EResult.k_EResultShoppingCartNotFound:
                    Debug.Log("Error Result: 39 - failed to find the shopping cart requested.");
                    return false;
                case EResult.k_EResultBlocked:
                    Debug.Log("Error Result: 40 - a user didn't allow it.");
                    return false;
                case EResult.k_EResultIgnored:
                    Debug.Log("Error Result: 41 - target is ignoring sender.");
                    return false;
                case EResult.k_EResultNoMatch:
                    Debug.Log("Error Result: 42 - nothing matching the request found.");
                    return false;
                case EResult.k_EResultAccountDisabled:
                    Debug.Log("Error Result: 43.");
                    return false;
                case EResult.k_EResultServiceReadOnly:
                    Debug.Log("Error Result: 44 - this service is not accepting content changes right now.");
                    return false;
                case EResult.k_EResultAccountNotFeatured:
                    Debug.Log("Error Result: 45 - account doesn't have value, so this feature isn't available.");
                    return false;
                // k_EResultAdministratorOK also returns false. Because only k_EResultOK yields
                // true, an action that Steam allowed for an admin is still reported to the caller
                // as a failure.
                case EResult.k_EResultAdministratorOK:
                    Debug.Log("Error Result: 46 - allowed to take this action, but only because requester is admin.");
                    return false;
                case EResult.k_EResultContentVersion:
                    Debug.Log("Error Result: 47 - A Version mismatch in content transmitted within the Steam protocol..");
                    return false;
                case EResult.k_EResultTryAnotherCM:
                    Debug.Log("Error Result: 48 - The current CM can't service the user making a request, user should try another..");
                    return false;
                case EResult.k_EResultPasswordRequiredToKickSession:
                    Debug.Log("Error Result: 49 - You are already logged in elsewhere, this cached credential login has failed..");
                    return false;
                case EResult.k_EResultAlreadyLoggedInElsewhere:
                    Debug.Log("Error Result: 50 - You are already logged in elsewhere, you must wait.");
                    return false;
                // Suspended and cancelled operations return false just like hard errors. A caller
                // that wants to resume a paused download must check the EResult value itself.
                case EResult.k_EResultSuspended:
                    Debug.Log("Error Result: 51 - Long running operation (content download) suspended/paused.");
                    return false;
                case EResult.k_EResultCancelled:
                    Debug.Log("Error Result: 52 - Operation canceled (typically by user: content download).");
                    return false;
                case EResult.k_EResultDataCorruption:
                    Debug.Log("Error Result: 53 - Operation canceled because data is ill formed or unrecoverable.");
                    return false;
                // A full disk returns false like any other code. Nothing here frees space or tells
                // the user beyond the log line.
                case EResult.k_EResultDiskFull:
                    Debug.Log("Error Result: 54 - Operation canceled - not enough disk space..");
                    return false;
                case EResult.k_EResultRemoteCallFailed:
                    Debug.Log("Error Result: 55 - an remote call or IPC call failed.");
                    return false;
                case EResult.k_EResultPasswordUnset:
                    Debug.Log("Error Result: 56 - Password could not be verified as it's unset server side.");
                    return false;
                case EResult.k_EResultExternalAccountUnlinked:
                    Debug.Log("Error Result: 57 - External account (PSN, Facebook...) is not linked to a Steam account.");
                    return false;
                case EResult.k_EResultPSNTicketInvalid:
                    Debug.Log("Error Result: 58 - PSN ticket was invalid.");
                    return false;
                case EResult.k_EResultExternalAccountAlreadyLinked:
                    Debug.Log("Error Result: 59 - External account (PSN, Facebook...) is already linked to some other account, must explicitly request to replace/delete the link first.");
                    return false;
                case EResult.k_EResultRemoteFileConflict:
                    Debug.Log("Error Result: 60 - The sync cannot resume due to a conflict between the local and remote files.");
                    return false;
                case EResult.k_EResultIllegalPassword:
                    Debug.Log("Error Result: 61 - The requested new password is not legal.");
                    return false;
                // k_EResultSameAsPreviousValue returns false too, so a value that needed no change
                // is still reported as a failure.
                case EResult.k_EResultSameAsPreviousValue:
                    Debug.Log("Error Result: 62 - new value is the same as the old one ( secret question and answer ).");
                    return false;
                case EResult.k_EResultAccountLogonDenied:
                    Debug.Log("Error Result: 63 - account login denied due to 2nd factor authentication failure.");
                    return false;
                case EResult.k_EResultCannotUseOldPassword:
                    Debug.Log("Error Result: 64 - The requested new password is not legal.");
                    return false;
                case EResult.k_EResultInvalidLoginAuthCode:
                    Debug.Log("Error Result: 65 - account login denied due to auth code invalid.");
                    return false;
                case EResult.k_EResultAccountLogonDeniedNoMail:
                    Debug.Log("Error Result: 66 - account login denied due to 2nd factor auth failure - and no mail has been sent.");
                    return false;
                case EResult.k_EResultHardwareNotCapableOfIPT:
                    Debug.Log("Error Result: 67.");
                    return false;
                case EResult.k_EResultIPTInitError:
                    Debug.Log("Error Result: 68.");
                    return false;
                case EResult.k_EResultParentalControlRestricted:
                    Debug.Log("Error Result: 69 - operation failed due to parental control restrictions for current user.");
                    return false;
                case EResult.k_EResultFacebookQueryError:
                    Debug.Log("Error Result: 70 - Facebook query returned an error.");
                    return false;
                case EResult.k_EResultExpiredLoginAuthCode:
                    Debug.Log("Error Result: 71 - account login denied due to auth code expired.");
                    return false;
                case EResult.k_EResultIPLoginRestrictionFailed:
                    Debug.Log("Error Result: 72.");
                    return false;
                case EResult.k_EResultAccountLockedDown:
                    Debug.Log("Error Result: 73.");
                    return false;
                case EResult.k_EResultAccountLogonDeniedVerifiedEmailRequired:
                    Debug.Log("Error Result: 74.");
                    return false;
                case EResult.k_EResultNoMatchingURL:
                    Debug.Log("Error Result: 75.");
                    return false;
                case EResult.k_EResultBadResponse:
                    Debug.Log("Error Result: 76 - parse failure, missing field, etc..");
                    return false;
                case EResult.k_EResultRequirePasswordReEntry:
                    Debug.Log("Error Result: 77 - The user cannot complete the action until they re-enter their password.");
                    return false;
                case EResult.k_EResultValueOutOfRange:
                    Debug.Log("Error Result: 78 - the value entered is outside the acceptable range.");
                    return false;
                case EResult.k_EResultUnexpectedError:
                    Debug.Log("Error Result: 79 - something happened that we didn't expect to ever happen.");
                    return false;
                case EResult.k_EResultDisabled:
                    Debug.Log("Error Result: 80 - The requested service has been configured to be unavailable.");
                    return false;
                case EResult.k_EResultInvalidCEGSubmission:
                    Debug.Log("Error Result: 81 - The set of files submitted to the CEG server are not valid !.");
                    return false;
                case EResult.k_EResultRestrictedDevice:
                    Debug.Log("Error Result: 82 - The device being used is not allowed to perform this action.");
                    return false;
                case EResult.k_EResultRegionLocked:
                    Debug.Log("Error Result: 83 + The action could not be complete because it is region restricted.");
                    return false;
                // Temporary rate limiting returns false, the same as the permanent limit case
                // above. Only the log text tells the two apart.
                case EResult.k_EResultRateLimitExceeded:
                    Debug.Log("Error Result: 84 + Temporary rate limit exceeded, try again later, different from k_EResultLimitExceeded which may be permanent.");
                    return false;
                case EResult.k_EResultAccountLoginDeniedNeedTwoFactor:
                    Debug.Log("Error Result: 85 - Need two-factor code to login.");
                    return false;
                case EResult.k_EResultItemDeleted:
                    Debug.Log("Error Result: 86 - The thing we're trying to access has been deleted.");
                    return false;
                case EResult.k_EResultAccountLoginDeniedThrottle:
                    Debug.Log("Error Result: 87 - login attempt failed, try to throttle response to possible attacker.");
                    return false;
                case EResult.k_EResultTwoFactorCodeMismatch:
                    Debug.Log("Error Result: 88 - two factor code mismatch.");
                    return false;
                case EResult.k_EResultTwoFactorActivationCodeMismatch:
                    Debug.Log("Error Result: 89 - activation code for two-factor didn't match.");
                    return false;
                case EResult.k_EResultAccountAssociatedToMultiplePartners:
                    Debug.Log("Error Result: 90 - account has been associated with multiple partners.");
                    return false;
                // k_EResultNotModified returns false as well, so a result meaning nothing changed
                // reaches callers as a failure.
                case EResult.k_EResultNotModified:
                    Debug.Log("Error Result: 91 - data not modified.");
                    return false;
                case EResult.k_EResultNoMobileDevice:
                    Debug.Log("Error Result: 92 - the account does not have a mobile device associated with it.");
                    return false;
                case EResult.k_EResultTimeNotSynced:
                    Debug.Log("Error Result: 93 - the time presented is out of range or tolerance.");
                    return false;
                case EResult.k_EResultSmsCodeFailed:
                    Debug.Log("Error Result: 94 - SMS code failure (no match, none pending, etc.).");
                    return false;
                case EResult.k_EResultAccountLimitExceeded:
                    Debug.Log("Error Result: 95 - Too many accounts access this resource.");
                    return false;
                case EResult.k_EResultAccountActivityLimitExceeded:
                    Debug.Log("Error Result: 96 - Too many changes to this account.");
                    return false;
                case EResult.k_EResultPhoneActivityLimitExceeded:
                    Debug.Log("Error Result: 97 - Too many changes to this phone.");
                    return false;
                case EResult.k_EResultRefundToWallet:
                    Debug.Log("Error Result: 98 - Cannot refund to payment method, must use wallet.");
                    return false;
                case EResult.k_EResultEmailSendFailure:
                    Debug.Log("Error Result: 99 - Cannot send an email.");
                    return false;
                case EResult.k_EResultNotSettled:
                    Debug.Log("Error Result: 100 - Can't perform operation till payment has settled.");
                    return false;
                // Any EResult value with no case above returns false and logs nothing, so such a
                // failure leaves no trace in the console.
                default:
                    return false;
            }
        }
    }
}
