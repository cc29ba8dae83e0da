using System;
using System.Runtime.InteropServices;
using DrdocBridge;
using Xunit;

namespace DrdocBridge.Tests
{
	/// <summary>
	/// Each test calls DrdocClient as a COM client does.
	/// </summary>
	public class DrdocClientTests
	{
		[Fact]
		public void CallBeforeSet_AppserverRaisesCOMException()
		{
			Assert.Throws<COMException>(() => new DrdocClient().BuscarFechaServidor());
		}
	}
}
