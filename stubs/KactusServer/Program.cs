// Stand-in for the Kactus application server: hosts IKBpReconWCF at net.tcp://localhost:PORT/IKBpReconWCF
// until it is stopped. Usage: mono KactusServer.exe PORT
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KBpReconBD.ServiceReference;

namespace KactusServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(KBpReconService));
            var endpoint = host.AddServiceEndpoint(typeof(IKBpReconWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKBpReconWCF");
            endpoint.Behaviors.Add(new PartsBehavior());
            host.Open();
            Console.WriteLine("KactusServer listening at " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // Mono ignores [ServiceKnownType]: this formatter reads and writes each part itself, knowing object[],
    // so that object[] travels in object slots both ways. Mono sends no reply for a FaultException that an
    // operation throws: the error handler makes the fault, with a named code and the request's id.
    class PartsBehavior : IEndpointBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this);
            foreach (var operation in endpointDispatcher.DispatchRuntime.Operations)
                operation.Formatter = new PartsFormatter(typeof(IKBpReconWCF).GetMethod(operation.Name), operation.ReplyAction);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }

        public bool HandleError(Exception error) => false;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message),
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    class PartsFormatter : IDispatchMessageFormatter
    {
        const string Ns = "http://kactus";
        readonly MethodInfo method;
        readonly string replyAction;

        public PartsFormatter(MethodInfo method, string replyAction)
        {
            this.method = method;
            this.replyAction = replyAction;
        }

        static XmlObjectSerializer Part(Type type, string name) =>
            new DataContractSerializer(type, name, Ns, new[] { typeof(object[]) });

        public void DeserializeRequest(Message message, object[] parameters)
        {
            var ins = method.GetParameters().Where(p => !p.IsOut).ToArray();
            if (ins.Length == 0)
                return;
            var reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement(method.Name, Ns);
            for (int i = 0; i < ins.Length; i++)
            {
                var type = ins[i].ParameterType;
                parameters[i] = Part(type.IsByRef ? type.GetElementType() : type, ins[i].Name).ReadObject(reader);
            }
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result) =>
            Message.CreateMessage(version, replyAction, new Reply(method, parameters, result));

        class Reply : BodyWriter
        {
            readonly MethodInfo method;
            readonly object[] parameters;
            readonly object result;

            public Reply(MethodInfo method, object[] parameters, object result) : base(true)
            {
                this.method = method;
                this.parameters = parameters;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                    Part(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                var outs = method.GetParameters().Where(p => p.ParameterType.IsByRef).ToArray();
                for (int i = 0; i < outs.Length; i++)
                    Part(outs[i].ParameterType.GetElementType(), outs[i].Name).WriteObject(writer, parameters[i]);
                writer.WriteEndElement();
            }
        }
    }
}
