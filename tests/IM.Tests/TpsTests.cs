using System;
using System.Data;
using System.IO;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.IM;
using Xunit;

namespace IM.Tests
{
	/// <summary>The calls to the remote TPS service (here its stand-in) and the shared-directory check.</summary>
	public class TpsTests
	{
		static string Tps
		{
			get { return "127.0.0.1:" + Host.Setting("TpsPort"); }
		}

		[Fact]
		public void TheRemoteHostViewFindsTheDatabasesOfAHost()
		{
			// style=1 with a hostip lists the databases on that host. Port 1 has no service behind
			// it, so that answer contains no XML at all.
			string xml = Host.Get(Host.Client(), "alroto/IM/aimremotehostitem.aspx?style=1&hostip=" + Tps);
			Assert.Contains("dbno=\"imdb\"", xml);
			Assert.DoesNotContain("<", Host.Get(Host.Client(), "alroto/IM/aimremotehostitem.aspx?style=1&hostip=127.0.0.1:1"));
		}

		[Fact]
		public void GetOutDataXmlRunsAStatementOnTheRemoteDatabase()
		{
			string xml = VAimProcessInfo.GetOutDataXml(Tps, "sa", "imdb", "select userno, lname from asyuser where userno='supervisor'");
			Assert.Contains("userno=\"supervisor\"", xml);
			// A statement the remote database rejects surfaces as a plain Exception.
			Assert.Throws<Exception>(() => VAimProcessInfo.GetOutDataXml(Tps, "sa", "imdb", "select nothing from nowhere"));
		}

		[Fact]
		public void CheckDirWritesAndDeletesAFileInASharedDirectory()
		{
			string dir = "imcheck" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory("/tmp/" + dir);
			// CheckDir takes a host name and a directory; here the host tmp names /tmp. The check
			// must leave no file behind.
			Assert.Equal("ok", VAimremotehost.CheckDir("tmp", dir));
			Assert.Empty(Directory.GetFiles("/tmp/" + dir));
			// a directory that cannot be written to: a file stands where it should be
			File.WriteAllText("/tmp/" + dir + "/file", "");
			Assert.NotEqual("ok", VAimremotehost.CheckDir("tmp", dir + "\\file"));
		}
	}
}
