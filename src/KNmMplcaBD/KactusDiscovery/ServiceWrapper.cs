using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Canal WCF (net.tcp, una sesion por cliente, cifrado y con el servidor autenticado por la seguridad de transporte)
    // hacia el servidor de aplicaciones Kactus en pStHost:pStPuerto. Mono no aplica la seguridad de transporte en net.tcp.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStHost, string pStPuerto)
        {
            // The binding and the /KNmMplcaWCF path must match the server's endpoint.
            ChannelFactory<T> lo_fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + pStHost + ":" + pStPuerto + "/KNmMplcaWCF"));
            // Must run before CreateChannel, which builds the serializers from the contract as it
            // stands then.
            SerializadorArreglos.Aplicar(lo_fabrica.Endpoint.Contract);
            Channel = lo_fabrica.CreateChannel();
        }
    }

    // Mono no atiende [ServiceKnownType] en operaciones sincronas: este serializador agrega object[] a los tipos conocidos.
    public class SerializadorArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorArreglos(OperationDescription pOperacion) : base(pOperacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> lo_tipos = new List<Type>(knownTypes);
            lo_tipos.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, lo_tipos);
        }

        /// <summary>
        /// Both client and server call this: each side must know object[] to read the other's
        /// messages.
        /// </summary>
        public static void Aplicar(ContractDescription pContrato)
        {
            foreach (OperationDescription lo_operacion in pContrato.Operations)
            {
                // The default behavior goes first, so only this one builds each operation's
                // serializer.
                lo_operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                lo_operacion.Behaviors.Add(new SerializadorArreglos(lo_operacion));
            }
        }
    }
}
