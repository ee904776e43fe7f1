using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
	#region ServiceWrapper
	/// <summary>
	/// Builds the WCF channel to the application server at host and port.
	/// The endpoint is net.tcp://{host}:{port}/{contract name}; net.tcp gives the session the
	/// contract requires.
	/// </summary>
	public class ServiceWrapper<T>
	{
		private readonly ChannelFactory<T> factory;

		public ServiceWrapper(string host, string port)
		{
			factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
				new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
			KnownTypesOperationBehavior.Apply(factory.Endpoint);
		}

		/// <summary>
		/// Canal nuevo de la fábrica.
		/// </summary>
		public T Channel
		{
			get { return factory.CreateChannel(); }
		}
	}
	#endregion ServiceWrapper

	#region KnownTypesOperationBehavior
	/// <summary>
	/// Mono gives a synchronous operation's known types ([ServiceKnownType]) to no serializer, so an
	/// object[] inside an object part cannot be read. This behaviour hands each operation's own
	/// known types to its serializer. The client and the server apply it to their endpoints.
	/// </summary>
	public class KnownTypesOperationBehavior : DataContractSerializerOperationBehavior
	{
		private readonly OperationDescription operation;

		public KnownTypesOperationBehavior(OperationDescription operation) : base(operation)
		{
			this.operation = operation;
		}

		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
		}

		/// <summary>
		/// Replaces the serializer behaviour of every operation of the endpoint.
		/// </summary>
		public static void Apply(ServiceEndpoint endpoint)
		{
			foreach (OperationDescription operation in endpoint.Contract.Operations)
			{
				operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
				operation.Behaviors.Add(new KnownTypesOperationBehavior(operation));
			}
		}
	}
	#endregion KnownTypesOperationBehavior
}
