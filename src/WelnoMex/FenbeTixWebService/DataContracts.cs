/*
 * Data contracts of the activation web service: the codes its Activate call answers with, and an
 * OrderDetails type with no members.
 */
namespace WelnoMex.FenbeTixWebService {
    using System.Runtime.Serialization;

    [DataContractAttribute()]
    public enum ErrorCodes {
        
        [EnumMemberAttribute()]
        Success = 0,
        
        [EnumMemberAttribute()]
        ActivationRefused = 1,
    }
    
    [DataContractAttribute()]
    public class OrderDetails {
    }
}
