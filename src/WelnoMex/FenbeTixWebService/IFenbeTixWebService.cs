namespace WelnoMex.FenbeTixWebService {
    using System;

    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FenbeTixWebService.IFenbeTixWebService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IFenbeTixWebService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFenbeTixWebService/DoWork", ReplyAction="http://tempuri.org/IFenbeTixWebService/DoWorkResponse")]
        void DoWork();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFenbeTixWebService/Activate", ReplyAction="http://tempuri.org/IFenbeTixWebService/ActivateResponse")]
        WelnoMex.FenbeTixWebService.ErrorCodes Activate(WelnoMex.FenbeTixWebService.OrderDetails p_OrderDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFenbeTixWebService/init", ReplyAction="http://tempuri.org/IFenbeTixWebService/initResponse")]
        void init(WelnoMex.FenbeTixWebService.OrderDetails obj);
    }
}
