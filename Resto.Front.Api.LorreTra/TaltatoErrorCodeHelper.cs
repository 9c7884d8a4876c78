namespace Resto.Front.Api.LorreTra
{
    /// <summary>
    /// Classifies bank error codes, which arrive as strings; a null code matches no known value, so
    /// it is not OK.
    /// </summary>
    internal static class TaltatoErrorCodeHelper
    {
        public static bool IsTimeout(string errorCode)
        {
            return errorCode == "8";
        }
        public static bool IsOk(string errorCode)
        {
            return errorCode == "0";
        }

        public static bool NotOk(string errorCode)
        {
            return !IsOk(errorCode);
        }

        public static bool IsInternalError(string errorCode)
        {
            return errorCode == "-1" || errorCode == "1";
        }

        public static bool IsOkOrInternalError(string errorCode) { 
            return IsOk(errorCode) || IsInternalError(errorCode);
        }

        public static bool NeedRetry(string errorCode)
        {
            // Code "8" counts both as a timeout and as retryable.
            return errorCode == "9" || errorCode == "8";
        }
    }
}
