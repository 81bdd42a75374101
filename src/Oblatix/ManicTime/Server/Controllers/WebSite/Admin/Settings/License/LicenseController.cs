/*
 * Serves the license settings API under ui-api/license, and every action first checks that the
 * caller's token allows Operation.EditSettings. Get reads the stored status from
 * LicenseStatusService and flattens it into a LicenseViewModel. Check validates a candidate name
 * and key through IClientSettingsService without storing anything, and reports the outcome as a
 * LicenseCheckResult. Post turns the posted view model into a LicenseKey and passes it to
 * LicenseSettingsWriter. LicenseInfo is a separate License subclass that holds a key, a quantity
 * and a name.
 */
using Oblatix.ManicTime.Server.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License
{
    [Route("ui-api/license")]
    public class LicenseController : Controller
    {
        readonly IClientSettingsService _licenseDataProvider;
        readonly LicenseStatusService _licenseReader;
        readonly LicenseSettingsWriter _licenseWriter;
        readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

        /// <summary>
        /// The three license services come from the container here rather than from constructor
        /// parameters; GetRequiredService throws if any of them is unregistered, so construction
        /// fails early.
        /// </summary>
        public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
        {
            _licenseDataProvider = serviceProvider.GetRequiredService<IClientSettingsService>();
            _licenseReader = serviceProvider.GetRequiredService<LicenseStatusService>();
            _licenseWriter = serviceProvider.GetRequiredService<LicenseSettingsWriter>();
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

        [HttpGet]
        [Authorize]
        public LicenseViewModel Get()
        {
            // An unauthorized caller gets a null body rather than an error, and so does a missing
            // license status.
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings)) return null;

            var license = _licenseReader.GetStatus();
            if (license == null) return null;
            // A key of kind None is reported as a trial with only the seat count, so name, key and
            // expiry stay null.
            if (license.Key.Kind == LicenseKeyKind.None)
            {
                return new LicenseViewModel
                {
                    LicenseType = "trial",
                    Quantity = license.Details.SeatCount,
                };
            }

            // The expiry is a date with no time: for example, a day of expiry becomes that day at
            // 00:00, and a null expiry stays null.
            return new LicenseViewModel
            {
                LicenseType = "license",
                LicenseName = license.Key.Prefix,
                LicenseKey = license.Key.Suffix,
                FreeUpgradeExpirationDate = license.Details.ExpiryDate?.ToDateTime(TimeOnly.MinValue),
                Quantity = license.Details.SeatCount,
                LicenseKeyHash = license.Details.HolderName,
            };
        }

        [HttpGet("check")]
        [Authorize]
        public LicenseCheckResult Check(string licenseName, string licenseKey)
        {
            // Unauthorized callers receive the shared Null result, which has no error message, so
            // it cannot be told apart by its message alone.
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings)) return LicenseCheckResult.Null;
            try
            {
                // Both inputs are trimmed before the check, and a null input is passed on as null.
                var license = _licenseDataProvider.CheckLicenseAndReturnDataOrNull(licenseName?.Trim(), licenseKey?.Trim());
                // Null data maps to Invalid and disabled data maps to Expired. Otherwise the
                // result has a null error message plus the expiry at midnight and the seat count.
                return license == null ? LicenseCheckResult.InvalidLicenseKey :
                    !license.IsEnabled ? LicenseCheckResult.Expired :
                    new LicenseCheckResult(null, license.ExpiryDate?.ToDateTime(TimeOnly.MinValue), license.SeatCount);
            }
            catch (Infralution.SHA1EncryptionNotSupportedException)
            {
                // This exception type is turned into its own result instead of propagating as a
                // server error.
                return LicenseCheckResult.SHA1NotSupported;
            }
        }

        [HttpPost]
        [Authorize]
        public async Task Post([FromBody]LicensePostViewModel viewModel, CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);

            LicenseKey newLicense;
            // Only "license" and "trial" reach the writer; any other value, including null,
            // returns without changing the stored license.
            switch (viewModel.LicenseType)
            {
                case "license":
                    newLicense = LicenseKey.Create(viewModel.LicenseName, viewModel.LicenseKey);
                    break;
                case "trial":
                    // Choosing trial stores the empty key rather than leaving the current key in
                    // place.
                    newLicense = LicenseKey.Empty;
                    break;
                default:
                    return;
            }

            await _licenseWriter.UpdateLicenseAsync(newLicense, cancellationToken);
        }
    }

    /// <summary>
    /// Result of Check. A null ErrorMessage together with the date and quantity means the key was
    /// accepted; the error cases carry only a short code string.
    /// </summary>
    public class LicenseCheckResult
    {
        public string ErrorMessage { get; }
        public DateTime? FreeUpgradeExpirationDate { get; }
        public int? Quantity { get; }

        public LicenseCheckResult(string errorMessage, DateTime? freeUpgradeExpirationDate, int? quantity)
        {
            ErrorMessage = errorMessage;
            FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
            Quantity = quantity;
        }

        /// <summary>
        /// These shared instances are returned as they are by Check, so every caller receives the
        /// same object for each outcome.
        /// </summary>
        public static LicenseCheckResult Null = new LicenseCheckResult(null, null, null);
        public static LicenseCheckResult InvalidLicenseKey = new LicenseCheckResult("Invalid", null, null);
        public static LicenseCheckResult Expired = new LicenseCheckResult("Expired", null, null);
        public static LicenseCheckResult SHA1NotSupported = new LicenseCheckResult("SHA1NotSupported", null, null);
    }

    /// <summary>
    /// Body of Post; LicenseType selects the branch, and the name and key are read only when it is
    /// "license".
    /// </summary>
    public class LicensePostViewModel
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
    }

    /// <summary>
    /// Shape returned by Get; LicenseType is "trial" or "license", and only the license form fills
    /// name, key, expiry and hash.
    /// </summary>
    public class LicenseViewModel
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
        public DateTime? FreeUpgradeExpirationDate { get; set; }
        public int? Quantity { get; set; }
        public string LicenseKeyHash { get; set; }
    }
}

/// <summary>
/// Lives outside the namespace above. It exposes the constructor's key through the LicenseKey
/// override, and Dispose releases nothing.
/// </summary>
internal class LicenseInfo : License
{
    private string key;

    public LicenseInfo(string key, int quantity, string licenseName)
    {
        this.key = key;
        this.Quantity = quantity;
        this.LicenseName = licenseName;
    }

    public override string LicenseKey => key;

    public string LicenseName { get; }
    public int Quantity { get; }

    public override void Dispose()
    {
    }
}
