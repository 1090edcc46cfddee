/*
 * Builds a WCF client channel over net.tcp with transport security, and replaces each operation's
 * serializer behaviour with one that uses the operation's declared known types. ServiceWrapper
 * builds the address and calls TiposConocidos.Aplicar on the factory endpoint before
 * CreateChannel, so the channel is built with the replaced behaviours. KNmSapcnWCF.Servicio.Abrir
 * makes the same Aplicar call on its service endpoint before the host opens, so both sides
 * serialize with the same type lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
    // Opens a channel of contract T to the application server: valueA names the server (host or host:port), valueB the service.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            TiposConocidos.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    // Mono's WCF drops an operation's [ServiceKnownType] on synchronous operations: this serializer behaviour passes them on.
    public class TiposConocidos : DataContractSerializerOperationBehavior
    {
        private IList<Type> lstTipos;

        public TiposConocidos(OperationDescription pOperacion)
            : base(pOperacion)
        {
            lstTipos = pOperacion.KnownTypes;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // The knownTypes argument is set aside in both overloads, and the operation's own
            // KnownTypes list is used instead.
            return new DataContractSerializer(type, name, ns, lstTipos);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, lstTipos);
        }

        public static void Aplicar(ServiceEndpoint pEndpoint)
        {
            foreach (OperationDescription operacion in pEndpoint.Contract.Operations)
            {
                // The default behaviour is removed first, so each operation keeps a single
                // DataContractSerializerOperationBehavior-derived serializer behaviour.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new TiposConocidos(operacion));
            }
        }
    }
}
