using NUnit.Framework;
namespace Obtanix.Tests { public class SmokeTest { [Test] public void Runs() { Assert.Pass(); } } }
