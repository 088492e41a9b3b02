using System.Net;
using Xunit;

namespace IM.Tests
{
	/// <summary>The host serves the pages of src/alroto/IM with their code-behind, behind the start page.</summary>
	public class HostTests
	{
		[Fact]
		public void APageRunsItsCodeBehindForASignedInUser()
		{
			var response = Host.Client().GetAsync("alroto/IM/aimremotehostedit.aspx?hostno=H1").Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
		}

		[Fact]
		public void AVisitorWithoutSessionIsSentToTheStartPage()
		{
			var response = Host.Client(null).GetAsync("alroto/IM/aimremotehostedit.aspx?hostno=H1").Result;
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.EndsWith("/default.aspx", response.Headers.Location.ToString());
		}

		[Fact]
		public void TheStartPageRefusesAnUnknownUser()
		{
			var client = Host.Client("nobody-here");
			Assert.Contains("Unknown user", Host.Post(client, "default.aspx", new System.Collections.Generic.Dictionary<string, string> { { "userno", "nobody-here" } }));
			Assert.Equal(HttpStatusCode.Found, client.GetAsync("alroto/IM/aimremotehostedit.aspx").Result.StatusCode);
		}
	}
}
