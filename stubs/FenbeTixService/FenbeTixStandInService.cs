// Stand-in for the maker's activation web service, which can't be had. It stands for an
// activation server: Activate always answers the refusal, DoWork and init accept the call.
using System;
using System.ServiceModel;
using System.Threading;
using WelnoMex.FenbeTixWebService;

namespace FenbeTixService
{
    public class FenbeTixStandInService : IFenbeTixWebService
    {
        public void DoWork()
        {
        }

        public ErrorCodes Activate(OrderDetails p_OrderDetails)
        {
            return ErrorCodes.ActivationRefused;
        }

        public void init(OrderDetails obj)
        {
        }

        /// <summary>
        /// Serves the program's own contract over BasicHttpBinding at the given address until the
        /// returned host is closed.
        /// </summary>
        public static ServiceHost Start(string p_strAddress)
        {
            ServiceHost objHost = new ServiceHost(typeof(FenbeTixStandInService), new Uri(p_strAddress));
            objHost.AddServiceEndpoint(typeof(IFenbeTixWebService), new BasicHttpBinding(), string.Empty);
            objHost.Open();
            return objHost;
        }

        /// <summary>
        /// FenbeTixService.exe &lt;address&gt;: serves until the process is stopped.
        /// </summary>
        static void Main(string[] p_args)
        {
            Start(p_args[0]);
            Console.WriteLine("FenbeTix stand-in serving on " + p_args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
