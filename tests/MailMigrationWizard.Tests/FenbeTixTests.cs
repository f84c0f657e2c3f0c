using System.ServiceModel;
using FenbeTixService;
using WelnoMex.FenbeTixWebService;
using Xunit;

namespace MailMigrationWizard.Tests
{
    public class FenbeTixTests
    {
        [Fact]
        public void TheActivationServiceTakesTheCallsAndRefusesActivation()
        {
            FenbeTixWebServiceClient objClient = new FenbeTixWebServiceClient();
            // The host listens at the address from the client's own endpoint configuration, so the
            // two cannot point at different addresses.
            ServiceHost objHost = FenbeTixStandInService.Start(objClient.Endpoint.Address.Uri.ToString());
            try
            {
                objClient.DoWork();
                objClient.init(new OrderDetails());
                Assert.Equal(ErrorCodes.ActivationRefused, objClient.Activate(new OrderDetails()));
                objClient.Close();
            }
            finally
            {
                // Closing in finally frees the address even after a failed assert, so the
                // service-down test finds nothing listening there.
                objHost.Close();
            }
        }

        [Fact]
        public void ACallWithTheServiceDownFailsAsEndpointNotFound()
        {
            Assert.Throws<EndpointNotFoundException>(() => new FenbeTixWebServiceClient().DoWork());
        }
    }
}
