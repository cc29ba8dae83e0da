using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens the channel to the app server at host and port. net.tcp is used because the contract
	/// requires a session; the path is the contract's name, where the server hosts it.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; }

		public ServiceWrapper(string host, string port)
		{
			Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), $"net.tcp://{host}:{port}/{typeof(T).Name}").CreateChannel();
		}
	}
}
