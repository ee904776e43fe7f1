using System;
using System.Runtime.InteropServices;
using KEd3paraBD;
using Xunit;

namespace KEd3paraBD.Tests
{
	public class KEd3paraTests
	{
		[Fact]
		public void OperationBeforeSetAppserverEndsInCOMException()
		{
			KEd3para ed3para = new KEd3para();
			object datos;
			Assert.Throws<COMException>(() => ed3para.Generic(new object[] { "x" }, out datos));
		}
	}
}
