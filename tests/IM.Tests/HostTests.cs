/*
 * Checks the running host from outside. It covers page access with and without a signed-in
 * session, the refusal of unknown users, and the error text dashboards show once their script has
 * run in headless Chromium. Answer builds a dashboard link whose connection string is encrypted by
 * the component's own DesEncrypt, loads it in a fresh browser profile, and reads the answer div
 * from the dumped DOM.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using renrato.Components.IM;
using Xunit;

namespace IM.Tests
{
	/// <summary>The host serves the pages of src/alroto/IM with their code-behind, behind the start page; the dashboards
	/// run their script in a browser (headless Chromium).</summary>
	public class HostTests
	{
		[Fact]
		public void APageRunsItsCodeBehindForASignedInUser()
		{
			// Client signs in as supervisor first, so the page is served directly.
			var response = Host.Client().GetAsync("alroto/IM/aimremotehostedit.aspx?hostno=H1").Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
		}

		[Fact]
		public void AVisitorWithoutSessionIsSentToTheStartPage()
		{
			var response = Host.Client(null).GetAsync("alroto/IM/aimremotehostedit.aspx?hostno=H1").Result;
			// AllowAutoRedirect is off in Client, so the redirect response itself is seen.
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.EndsWith("/default.aspx", response.Headers.Location.ToString());
		}

		[Fact]
		public void TheStartPageRefusesAnUnknownUser()
		{
			// Client has already posted this user once; the second post only reads the refusal
			// text. The session stays signed out, so a page request still redirects.
			var client = Host.Client("nobody-here");
			Assert.Contains("Unknown user", Host.Post(client, "default.aspx", new System.Collections.Generic.Dictionary<string, string> { { "userno", "nobody-here" } }));
			Assert.Equal(HttpStatusCode.Found, client.GetAsync("alroto/IM/aimremotehostedit.aspx").Result.StatusCode);
		}

		// The answer line of a dashboard opened without a session, as the list pages link it (dbstr1 encrypted by the component).
		static string Answer(string page, string component)
		{
			// The component type is looked up by name so that each dashboard gets its own
			// component's DesEncrypt, a static method invoked with no instance.
			string dbstr1 = (string)typeof(VAimViewUser).Assembly.GetType("renrato.Components.IM." + component).GetMethod("DesEncrypt").Invoke(null, new object[] { Host.DBStr });
			// Every + in the cipher text becomes ' before URL encoding.
			string url = Host.BaseUrl + "alroto/IM/" + page + "&compid1=01&userno1=supervisor&curfunc2=&fonttype1=&dbstr1=" + HttpUtility.UrlEncode(dbstr1.Replace("+", "'"));
			// A new profile for each call keeps runs from sharing browser state; it is deleted
			// once Chromium exits.
			string profile = Path.Combine(Path.GetTempPath(), "imchromium" + System.Guid.NewGuid().ToString("N"));
			ProcessStartInfo start = new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking --disable-component-update --disable-sync"
				+ " --user-data-dir=" + profile + " --virtual-time-budget=10000 --dump-dom \"" + url + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
			using (Process chromium = Process.Start(start))
			{
				// Standard error is drained asynchronously, so a full error pipe cannot stall
				// Chromium while standard output is read to the end.
				chromium.ErrorDataReceived += (o, e) => { };
				chromium.BeginErrorReadLine();
				string dom = chromium.StandardOutput.ReadToEnd();
				chromium.WaitForExit();
				Directory.Delete(profile, true);
				// An absent answer div gives an empty string, because a failed match has an empty
				// group value.
				return HttpUtility.HtmlDecode(Regex.Match(dom, "<div id=\"answer\">([^<]*)</div>").Groups[1].Value);
			}
		}

		[Theory]
		[InlineData("aimpscapacityInfoRpt", "VAimcapacityinfo")]
		[InlineData("aimscenevendInfoRpt", "VAimsceneInfo")]
		[InlineData("aimlackstuffRpt", "VAimstowatch")]
		[InlineData("aimpuindatainfoRpt", "VAimpuindatainfo")]
		[InlineData("aimstowatchRpt", "VAimstowatch")]
		public void ADashboardShowsTheErrorAnswerOfItsReportAlone(string page, string component)
		{
			// refno H18-NONE matches no report, so each report fails on its first row and the
			// dashboard shows only that error.
			Assert.Equal("error:There is no row at position 0.", Answer(page + ".aspx?refno=H18-NONE", component));
		}

		[Fact]
		public void TheShopFloorDashboardShowsTheErrorOfItsWorkbookPath()
		{
			// Saves a scene report with no shared directory, so its dashboard can only show the
			// workbook-path error.
			Assert.Equal("ok:H18X", Host.PostXml(Host.Client(), "alroto/IM/aimscenevendinfosave.aspx",
				"<xml " + Host.Ns + "><rs:data><z:row editmode=\"1\" refno=\"H18X\" times=\"30\" pagesize=\"2\" sortby=\"1\" isoutdata=\"1\" createby=\"supervisor\" lasteditby=\"supervisor\"/></rs:data></xml>"));
			Assert.Equal("error:請先選擇共享目錄!", Answer("aimscenevendInfoRpt.aspx?refno=H18X", "VAimsceneInfo"));
		}
	}
}
