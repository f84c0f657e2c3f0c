// Stand-in for the maker's client of its licence service, which no registry serves. It stands for
// a licence server: it never touches the network and always refuses.
using System.Threading.Tasks;
using PrinoVex.Web.CustomerManagement.Client.Enums;
using PrinoVex.Web.CustomerManagement.Client.Exceptions;
using PrinoVex.Web.CustomerManagement.Client.Models;

namespace PrinoVex.Web.CustomerManagement.Client
{
    public interface ICRMClient
    {
        string AppToken { get; set; }

        string UserAgent { get; set; }

        string ActivationKey { get; set; }

        Task<bool> ValidateActivationKeyAsync();

        Task<LicenseQuota> GetQuotaAsync();

        Task<LicenseValidity> ActivateLicenseAsync(MachineLicense p_objMachineLicense);
    }

    /// <summary>
    /// Answers every call as a licence server that refuses the key.
    /// </summary>
    internal class RefusingCRMClient : ICRMClient
    {
        public string AppToken { get; set; }

        public string UserAgent { get; set; }

        public string ActivationKey { get; set; }

        public Task<bool> ValidateActivationKeyAsync()
        {
            return Task.FromResult(false);
        }

        public Task<LicenseQuota> GetQuotaAsync()
        {
            return Task.FromException<LicenseQuota>(new KeyValidationException("The licence service refused the activation key."));
        }

        public Task<LicenseValidity> ActivateLicenseAsync(MachineLicense p_objMachineLicense)
        {
            return Task.FromException<LicenseValidity>(new KeyValidationException("The licence service refused the activation key."));
        }
    }
}

namespace PrinoVex.Web.CustomerManagement.Client.Factory
{
    public static class CRMClientFactory
    {
        public static ICRMClient GetInstance(Environment p_enmEnvironment, long p_lngProductId, Version p_enmVersion = Version.Normal)
        {
            return new RefusingCRMClient();
        }
    }
}

namespace PrinoVex.Web.CustomerManagement.Client.Enums
{
    public enum Environment
    {
        Production
    }

    public enum Version
    {
        Normal
    }
}

namespace PrinoVex.Web.CustomerManagement.Client.Exceptions
{
    public class KeyValidationException : System.Exception
    {
        public KeyValidationException(string p_strMessage) : base(p_strMessage)
        {
        }
    }

    public class InvalidIssuerException : System.Exception
    {
    }

    public class TokenMalformedException : System.Exception
    {
    }
}

namespace PrinoVex.Web.CustomerManagement.Client.Models
{
    public class LicenseQuota
    {
        public long Remaining { get; set; }

        public long Quota { get; set; }
    }

    public class LicenseValidity
    {
    }

    public class MachineLicense
    {
        public string ConsumptionID { get; set; }
    }
}
