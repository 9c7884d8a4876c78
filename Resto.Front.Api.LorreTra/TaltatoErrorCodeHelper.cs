/*
 * Maps error-code strings from the payment service onto yes/no checks by comparing them with
 * constants in Consts.TaltatoErrorCodes; the payment processor uses NotOk to decide whether a QR
 * or state reply carries an error.
 */
namespace Resto.Front.Api.LorreTra
{
    internal static class TaltatoErrorCodeHelper
    {
        public static bool IsTimeout(string errorCode)
        {
            return errorCode == Consts.TaltatoErrorCodes.RESPONSE_TIMEOUT_RETRY;
        }
        public static bool IsOk(string errorCode)
        {
            return errorCode == Consts.TaltatoErrorCodes.OK;
        }

        public static bool NotOk(string errorCode)
        {
            return !IsOk(errorCode);
        }

        public static bool IsInternalError(string errorCode)
        {
            return errorCode == Consts.TaltatoErrorCodes.INTERNAL_ERROR || errorCode == Consts.TaltatoErrorCodes.INTERNAL_ERROR_1;
        }

        public static bool IsOkOrInternalError(string errorCode) { 
            return IsOk(errorCode) || IsInternalError(errorCode);
        }

        /// <summary>
        /// RESPONSE_TIMEOUT_RETRY satisfies both this check and IsTimeout, so the two checks
        /// overlap on that one code.
        /// </summary>
        public static bool NeedRetry(string errorCode)
        {
            return errorCode == Consts.TaltatoErrorCodes.IDENTIFICATION_ERROR_RETRY || errorCode == Consts.TaltatoErrorCodes.RESPONSE_TIMEOUT_RETRY;
        }
    }
}
