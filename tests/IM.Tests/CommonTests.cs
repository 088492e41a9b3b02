/*
 * Pins down the rules of the shared helpers ConvertXml and TypeCheck that the components rely on.
 * ConvertXml turns DataSets into rowset XML, either flat or as header rows with lines, and
 * TypeCheck converts values leniently. Each test builds its input with Set, runs one helper and
 * reads the result back through the namespace manager that ConvertXml supplies, so the rs and z
 * prefixes resolve as the writer used them.
 */
using System;
using System.Data;
using System.Xml;
using renrato.Components.common;
using Xunit;

namespace IM.Tests
{
	/// <summary>The rules of ConvertXml and TypeCheck that the components rest on.</summary>
	public class CommonTests
	{
		/// <summary>
		/// Builds a one-table DataSet with a string, a bool and a double column. Each argument is
		/// one row in column order, so passing DBNull.Value leaves that cell empty.
		/// </summary>
		static DataSet Set(params object[][] rows)
		{
			DataSet ds = new DataSet();
			DataTable t = ds.Tables.Add("Table");
			t.Columns.Add("refno", typeof(string));
			t.Columns.Add("isoutdata", typeof(bool));
			t.Columns.Add("times", typeof(double));
			foreach (object[] row in rows)
				t.Rows.Add(row);
			return ds;
		}

		[Fact]
		public void NodesToAttributesWritesOneRowElementPerRowUnderOneRsData()
		{
			// The second row's times is DBNull, and the test expects it to come out as a missing
			// attribute, not an empty one.
			XmlDocument doc = ConvertXml.NodesToAttributes(Set(new object[] { "R1", true, 1.5 }, new object[] { "R2", false, DBNull.Value }));
			// Without this manager, SelectNodes would throw on the undeclared rs and z prefixes.
			XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(doc.NameTable);
			XmlNodeList rows = doc.SelectNodes("//xml/rs:data/z:row", ns);
			Assert.Equal(2, rows.Count);
			Assert.Equal("R1", ((XmlElement)rows[0]).GetAttribute("refno"));
			Assert.True(Convert.ToBoolean(((XmlElement)rows[0]).GetAttribute("isoutdata")));
			Assert.Equal("1.5", ((XmlElement)rows[0]).GetAttribute("times"));
			Assert.False(((XmlElement)rows[1]).HasAttribute("times"));
			// NodesToAttributes2 must return, as a string, exactly the InnerXml of the document
			// form built from the same input.
			Assert.Equal(doc.InnerXml, ConvertXml.NodesToAttributes2(Set(new object[] { "R1", true, 1.5 }, new object[] { "R2", false, DBNull.Value })));
		}

		[Fact]
		public void NodesToAttributesOfNoTablesIsAnEmptyRsData()
		{
			// A DataSet with no tables still produces the rs:data wrapper, just with no z:row
			// inside it.
			XmlDocument doc = ConvertXml.NodesToAttributes(new DataSet());
			XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(doc.NameTable);
			Assert.NotNull(doc.SelectSingleNode("//rs:data", ns));
			Assert.Null(doc.SelectSingleNode("//z:row", ns));
		}

		[Fact]
		public void AddChildNodesNestsTheDetailRowsUnderTheHeaderRow()
		{
			// The header set has one row and the detail set has two; both details must end up as
			// children of the header's z:row, not as its siblings.
			XmlDocument doc = ConvertXml.AddChildNodes(Set(new object[] { "R1", true, 1 }), Set(new object[] { "R1", true, 1 }, new object[] { "R1", false, 2 }));
			XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(doc.NameTable);
			Assert.Equal(1, doc.SelectNodes("//rs:data/z:row", ns).Count);
			Assert.Equal(2, doc.SelectNodes("//z:row/z:row", ns).Count);
			// Without a header table no row is written at all, even though detail rows exist.
			Assert.Null(ConvertXml.AddChildNodes(new DataSet(), Set(new object[] { "R1", true, 1 })).SelectSingleNode("//z:row", ns));
		}

		[Fact]
		public void DeCodeGivesThePasswordBack()
		{
			Assert.Equal("supervisor", ConvertXml.DeCode("c3VwZXJ2aXNvcg=="));
		}

		[Fact]
		public void ToDoubleIsZeroForWhatIsNotANumber()
		{
			// Null, DBNull, empty text and non-numeric text all give 0 instead of throwing; a
			// numeric string is parsed and a boxed int is widened.
			Assert.Equal(0, TypeCheck.ToDouble((object)null));
			Assert.Equal(0, TypeCheck.ToDouble(DBNull.Value));
			Assert.Equal(0, TypeCheck.ToDouble(""));
			Assert.Equal(0, TypeCheck.ToDouble("abc"));
			Assert.Equal(2.5, TypeCheck.ToDouble("2.5"));
			Assert.Equal(3, TypeCheck.ToDouble((object)3));
			// The result is formatted with the invariant culture, so the assertion does not depend
			// on the machine's decimal separator.
			Assert.Equal("2.5", TypeCheck.ToDouble((object)"2.5").ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		[Fact]
		public void ChkSeqnoGivesTheBracedUpperCaseGuid()
		{
			// Lower case without braces and upper case with braces both normalise to the same
			// braced upper-case form; null passes through as null.
			Assert.Equal("{0A1B2C3D-0000-0000-0000-00000000000F}", TypeCheck.ChkSeqno("0a1b2c3d-0000-0000-0000-00000000000f"));
			Assert.Equal("{0A1B2C3D-0000-0000-0000-00000000000F}", TypeCheck.ChkSeqno("{0A1B2C3D-0000-0000-0000-00000000000F}"));
			Assert.Null(TypeCheck.ChkSeqno(null));
		}

		[Fact]
		public void SubStringAndIsDateDoNotThrowOnShortOrEmptyText()
		{
			// A length past the end is cut to what is there: "2024" with length 10 gives "2024",
			// and empty text gives empty text, with no exception.
			Assert.Equal("2024-05-01", TypeCheck.SubString("2024-05-01T00:00:00", 0, 10));
			Assert.Equal("2024", TypeCheck.SubString("2024", 0, 10));
			Assert.Equal("", TypeCheck.SubString("", 0, 10));
			Assert.True(TypeCheck.IsDate("2024-05-01"));
			Assert.False(TypeCheck.IsDate(""));
		}
	}
}
