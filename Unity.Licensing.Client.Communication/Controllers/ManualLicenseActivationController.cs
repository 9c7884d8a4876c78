/*
 * Handles a manual license activation request by passing it to the activation service, which
 * generates an activation file. The file's path is returned with 201, or the service error with
 * 400, and each outcome is logged.
 */
namespace Unity.Licensing.Client.Communication.Controllers
{
    using Microsoft.Extensions.Logging;
    using Unity.Licensing.Client.Services;
    using Unity.Licensing.Client.Services.LicenseActivation;
    using Unity.Licensing.Ipc;
    using Unity.Licensing.Ipc.Messages;

    internal class ManualLicenseActivationController : Controller<ManualLicenseActivationRequest>
    {
        private readonly ILogger<ManualLicenseActivationController> m_Logger;

        /// <summary>
        /// Status text sent back whenever the service reports success.
        /// </summary>
        private const string k_StrFileGeneratedSuccessfully = "License activation file is generated successfully.";

        private readonly IManualLicenseActivationService m_ManualLicenseActivationService;

        public ManualLicenseActivationController(
            ILogger<ManualLicenseActivationController> logger,
            IManualLicenseActivationService licenseActivationService
        )
        {
            m_ManualLicenseActivationService = licenseActivationService;
            m_Logger = logger;
        }

        public override Response HandleRequest(ManualLicenseActivationRequest request, CancellationToken ct)
        {
            // A missing service is reported as an ApiException with 500 instead of failing later
            // with a null dereference.
            if (m_ManualLicenseActivationService == null)
            {
                throw new ApiException(500, $"{nameof(m_ManualLicenseActivationService)} cannot be null.");
            }

            var filePathResult = m_ManualLicenseActivationService.ProcessEntitlementActivationRequest(request);

            // On failure FilePath is an empty string rather than null.
            var response = new ManualLicenseActivationResponse
            {
                FilePath = filePathResult.Success ? filePathResult.Value : string.Empty,
                ResponseCode = filePathResult.Success ? 201 : 400,
                ResponseStatus = filePathResult.Success ? k_StrFileGeneratedSuccessfully : filePathResult.Error,
            };

            // Both successes and failures are logged at Information level with the full response.
            m_Logger.LogInformation("Finished handling manual license activation request: filePath=\"{response.FilePath}\", responseCode:{response.ResponseCode}, responseStatus=\"{response.ResponseStatus}\"", response.FilePath, response.ResponseCode, response.ResponseStatus);

            return response;
        }
    }
}
