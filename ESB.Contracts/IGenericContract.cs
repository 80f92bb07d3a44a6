using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ESB
{
    /// <summary>
    /// Generic contract shared by two services
    /// </summary>
    [ServiceContract]
    public interface IGenericContract
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message ProcessMessage(Message message);
    }
}
