using System.Collections.Generic;
using System.Data;
using ValteMex.Net.WMI;

namespace ValteMex.Orion.Pollers.Framework.Tests
{
	public class WmiTests
	{
		public static IEnumerable<string> ReadOperatingSystem(IWmiManager manager, WmiRequest request)
		{
			var rows = new List<string>();
			using (IDataReader reader = manager.Query(request))
			{
				while (reader.Read())
					rows.Add(WmiReaderHelper.ReadValue<string>(reader, "Caption") + " " + WmiReaderHelper.ReadValue<string>(reader, "Version"));
			}
			return rows;
		}
	}
}
