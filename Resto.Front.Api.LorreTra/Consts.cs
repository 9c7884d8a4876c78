/*
 * Holds compile-time constants: attempt limits for a few operations and the string error codes
 * returned by the SBP API, grouped by the component that reports them. Because they are const,
 * their values are copied into calling code at compile time, so changing one requires the callers
 * to be rebuilt. The codes are strings, so comparisons are exact text matches: "0" and "00"
 * differ, and both the sign and the prefix matter.
 */
namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// The nested static classes only group names; since Consts is internal, none of its members
	/// are visible outside this assembly.
	/// </summary>
	internal static class Consts
	{
		/// <summary>
		/// Attempt limits named by operation: state polling, attaching external data to an order
		/// and cash link registration, set to 10, 10 and 3.
		/// </summary>
		public static class Operation
		{
			public const int MAX_RETRY_GET_STATE_REQUEST = 10;
			public const int MAX_RETRY_ADD_EXTERNAL_DATA_TO_ORDER = 10;
			public const int MAX_RETRY_REG_CASH_LINKS = 3;
		}

		/// <summary>
		/// There are three groups by value form: negative strings plus 999 first, then non-negative
		/// integer strings, then codes with the RQ prefix followed by five digits.
		/// </summary>
		public static class TaltatoErrorCodes
		{
			// Коды ошибок OPCKC СБП https://www.taltato.ru/sbp/qr/doc/?section=b_apierror#its_toc_14 (Представлены не все значения, необходимо будет расширять по мере необходимости)
			
			// Ошибки фсзащиты
			public const string FSCRYPTOPROXY_OTHER_MESSAGE = "-999";
			/// <summary>
			/// UNKNOWN_ERROR is "999" without a minus sign, so it does not match "-999" above;
			/// match the sign exactly.
			/// </summary>
			public const string UNKNOWN_ERROR = "999";
			public const string INVALID_BASIC_AUTH_DATA = "-71";
			public const string SYSTEM_OVERLOADED = "-9";
			public const string REQUEST_REJECTED = "-8";
			public const string INVALID_MESSAGE_SIGNATURE = "-7";
			public const string MISSING_MESSAGE_SIGNATURE = "-6";
			public const string UNSUPPORTED_REQUEST_TYPE = "-5";
			public const string DATA_RETRIEVAL_PROBLEM = "-4";
			public const string JSON_STREAM_CREATION_FAILED = "-3";
			public const string JSON_CONVERSION_PROBLEM = "-2";
			/// <summary>
			/// "-1" here and "1" in the next group are different codes despite the similar names
			/// INTERNAL_ERROR and INTERNAL_ERROR_1.
			/// </summary>
			public const string INTERNAL_ERROR = "-1";

			// Ошибки АБ СБП. int
			public const string OK = "0";
			/// <summary>
			/// Callers testing a code from this group for success compare against OK, "0"; any
			/// other value here names a specific failure.
			/// </summary>
			public const string INTERNAL_ERROR_1 = "1";
			public const string TERMINAL_NOT_FOUND = "2";
			public const string REFERENCE_DATA_NOT_FILLED = "3";
			/// <summary>
			/// "301" is listed between "3" and "4"; the values are strings, so their position in
			/// the list implies no ordering.
			/// </summary>
			public const string INVALID_REQUEST_DATA = "301";
			public const string QRCID_OR_PAYRRN_NOT_PROVIDED = "4";
			public const string NO_DATA_FROM_SPB = "5";
			/// <summary>
			/// RESPONSE_TIMEOUT_RETRY and IDENTIFICATION_ERROR_RETRY, "8" and "9", are separate
			/// codes from IDENTIFICATION_ERROR, "26", despite the shared wording.
			/// </summary>
			public const string RESPONSE_TIMEOUT_RETRY = "8";
			public const string IDENTIFICATION_ERROR_RETRY = "9";
			public const string COMMAND_NOT_PROVIDED = "10";
			public const string COMMAND_NOT_SUPPORTED = "11";
			public const string NO_DATA_FOUND_FOR_REFUND = "12";
			public const string NO_SUCCESSFUL_QR_REVERSAL_RESPONSE = "13";
			public const string SHIFT_ALREADY_OPENED = "14";
			public const string SHIFT_NOT_OPENED = "15";
			public const string TERMNO_NOT_PROVIDED = "16";
			public const string QR_NOT_FOUND_BY_PAYRRN = "17";
			public const string PAYMENT_NOT_FOUND_IN_B23 = "18";
			public const string PAYMENT_NOT_FOUND_IN_B08 = "19";
			public const string REFUND_REQUEST_REJECTED = "20";
			public const string RECIPIENT_NOT_RECEIVED = "21";
			public const string PAYRRN_MISMATCH = "22";
			public const string REFUND_IMPOSSIBLE_PAYRRN_TRXID_MISMATCH = "23";
			public const string REFUND_IMPOSSIBLE_QRCID_TRXID_MISMATCH = "24";
			public const string TERMINAL_BLOCKED = "25";
			public const string IDENTIFICATION_ERROR = "26";
			public const string REFUND_NOT_ALLOWED_ACCOUNT_MISMATCH = "27";
			public const string QR_CODE_REQUEST_FAILED = "28";
			public const string REFUND_IMPOSSIBLE_NO_QR_STATUS = "29";
			public const string MISSING_PARAMETER_DATA = "30";
			public const string LEGALID_PARAMETERS_NOT_DETERMINED = "31";
			public const string RECIPIENT_DATA_MISSING = "32";
			public const string SENDER_DATA_MISSING = "33";
			public const string PARAMETER_MISMATCH_WITH_PREVIOUS_STEP = "34";
			public const string REF_PARAMETER_NOT_FILLED = "35";
			public const string REFUND_IMPOSSIBLE_NO_PAYRRN_QR_STATUS = "40";
			public const string CASH_LINK_ACTIVATION_PARAMSID_FAILED = "41";
			public const string ACCOUNT_NOT_REGISTERED_TO_CLIENT = "42";
			public const string PAYMENT_DATA_UNKNOWN_NO_NOTIFICATION = "43";
			public const string CASH_LINK_REGISTERED_TO_SPECIFIC_DEVICE = "44";
			public const string GENERAL_C2B_ARCHIVE_OPERATION_SEARCH_ERROR = "45";
			public const string C2B_ARCHIVE_OPERATION_SEARCH_ERROR = "46";
			public const string REFUND_STATUS_PARAMETER_REQUIRED = "47";
			public const string REFUND_WITH_MESSAGEID_NOT_FOUND = "48";
			public const string B2C_OPERATION_ID_NOT_FOUND_FOR_REFUND = "49";
			public const string B2C_OPERATION_ID_MISMATCH = "50";
			public const string REFUND_BY_B2C_OPERATION_ID_NOT_FOUND = "51";
			public const string ADDITIONAL_PARAMETER_REQUIRED_FOR_REFUND_STATUS = "52";
			public const string ORIGINAL_C2B_OPERATION_ID_NOT_DETERMINED = "53";
			public const string LEGALID_NOT_PROVIDED = "54";
			public const string QUANTITY_NOT_PROVIDED = "55";
			/// <summary>
			/// Three- and four-digit codes close this group: "101", "121" and "1001".
			/// </summary>
			public const string COMMAND_TYPE_NOT_SUPPORTED = "101";
			public const string REFUND_IMPOSSIBLE_NO_FINAL_STATUS = "121";
			public const string SERVICE_TEMPORARILY_UNAVAILABLE = "1001";

			// Ошибки ОПКЦ СБП
			public const string REQUEST_PROCESSED_SUCCESSFULLY = "RQ00000";
			/// <summary>
			/// Success in this group is "RQ00000", not "0" as in the group above, so a check must
			/// use the code set of the component that sent the response.
			/// </summary>
			public const string PAYMENT_CONSENT = "RQ00030";
			/// <summary>
			/// "RQ00030" and "RQ00031" are named for intermediate states rather than errors, so a
			/// non-success code here does not always mean a failure.
			/// </summary>
			public const string AWAITING_REFUND_DECISION_FROM_PAYER_BANK = "RQ00031";
			public const string INVALID_CODE_VALUE = "RQ02034";
			public const string VALIDATION_ERROR_INVALID_REQUEST_FORMAT = "RQ03001";
			public const string AGENTID_NOT_FOUND_IN_OPKC_SBP = "RQ05001";
			public const string MEMBERID_NOT_FOUND_IN_OPKC_SBP = "RQ05002";
			public const string LEGALID_NOT_FOUND_IN_OPKC_SBP = "RQ05003";
			public const string LEGAL_ENTITY_ACCOUNT_NOT_FOUND = "RQ05004";
			public const string MERCHANTID_NOT_FOUND_IN_OPKC_SBP = "RQ05005";
			public const string INVALID_CURRENCY_VALUE = "RQ05006";
			public const string INVALID_SBP_LINK_TEMPLATE_VERSION = "RQ05007";
			public const string INVALID_SBP_LINK_TYPE = "RQ05008";
			public const string AMOUNT_BELOW_MINIMUM = "RQ05009";
			public const string AMOUNT_ABOVE_MAXIMUM = "RQ05010";
			public const string AMOUNT_CURRENCY_CONSISTENCY_REQUIRED = "RQ05011";
			public const string CURRENCY_MISSING_FOR_DYNAMIC_QR = "RQ05012";
			public const string AMOUNT_MISSING_FOR_DYNAMIC_QR = "RQ05013";
			public const string QRCID_NOT_FOUND = "RQ05014";
			public const string EXCEEDED_MAX_ELEMENTS_IN_REQUEST = "RQ05015";
			public const string INVALID_QRCID_FORMAT = "RQ05016";
			public const string INVALID_PAYMENT_PURPOSE_FORMAT = "RQ05017";
			public const string INVALID_SUBSCRIPTION_PURPOSE_FORMAT = "RQ05018";
			public const string AMOUNT_MISSING_FOR_CASH_LINK_ACTIVATION = "RQ05019";
			public const string QRTTL_OUT_OF_RANGE = "RQ05020";
			public const string INVALID_SUBSCRIPTION_TOKEN_FORMAT = "RQ05021";
			public const string CASH_LINK_DEACTIVATION_IMPOSSIBLE = "RQ05022";
			public const string CASH_LINK_QRTTL_OUT_OF_RANGE = "RQ05023";
			public const string INVALID_REDIRECT_URL_FORMAT = "RQ05024";
			public const string ACCOUNT_CHANGE_DENIED_CASH_LINK_NOT_DEACTIVATED = "RQ05025";
			public const string CASH_LINK_ALREADY_EXISTS = "RQ05026";
			public const string PAYER_REFUSED_ACCOUNT_BINDING = "RQ05030";
			public const string ACCOUNT_BINDING_NOT_FOUND = "RQ05031";
			public const string PAYMENT_EXECUTION_DENIED = "RQ05032";
			public const string REPEAT_PAYMENT_DENIED = "RQ05033";
			public const string SCENARIO_NOT_SUPPORTED_BY_PAYER_BANK = "RQ05034";
			public const string PAYER_BANK_DECISION_TIMEOUT = "RQ05035";
			public const string DUPLICATE_AGENT_REFUND_REQUEST_ID = "RQ05036";
			public const string PREVIOUS_C2B_REFUND_REQUEST_NOT_PROCESSED = "RQ05037";
			public const string REQUEST_PARAMETERS_DIFFER_FROM_ORIGINAL_C2B = "RQ05038";
			public const string ORIGINAL_C2B_OPERATION_NOT_FOUND = "RQ05039";
			public const string REFUND_AMOUNT_EXCEEDS_ORIGINAL = "RQ05040";
			public const string C2B_REFUND_REQUEST_NOT_FOUND = "RQ05041";
			public const string INVALID_AMOUNT_FORMAT = "RQ05042";
			public const string INVALID_TAKETAX_FORMAT = "RQ05043";
			public const string INVALID_TOTALTAXAMOUNT_FORMAT = "RQ05044";
			public const string INVALID_UIP_FORMAT = "RQ05045";
			public const string INVALID_PAYMENT_LINK_TYPE = "RQ05046";
			public const string REFUND_REQUEST_WITH_ID_NOT_FOUND = "RQ05047";
			public const string ACCOUNT_BINDING_SCENARIOS_UNAVAILABLE_FOR_LEGAL = "RQ05050";
			public const string PAYER_BANK_DECISION_NOT_RECEIVED = "RQ05051";
			public const string PAYER_BANK_ORDER_NOT_RECEIVED = "RQ05052";
			/// <summary>
			/// "RQ05053" is named for a positive decision, so not every "RQ05" value denotes a
			/// failure.
			/// </summary>
			public const string POSITIVE_DECISION_FROM_PAYER_BANK_RECEIVED = "RQ05053";
			/// <summary>
			/// "RQ07999" is the only code listed with the "RQ07" prefix.
			/// </summary>
			public const string TECHNICAL_ERROR = "RQ07999";
        }
	}
}
