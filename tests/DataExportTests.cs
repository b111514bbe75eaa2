/*
 * Tests of the data export pipeline (src/Shared/Utilities) through the game's own transformers,
 * run over small raw exports written for each test: the ignore words and the split into one import
 * file per element, and a schema normalising the blocks it names.
 */
using System.IO;
using System.Linq;
using Poker.Shared.Utilities;
using Xunit;

public class DataExportTests
{
	/// <summary>
	/// Writes the raw export into a fresh random folder under the temp path, so each test's output
	/// sits beside its own input and never meets another run's files.
	/// </summary>
	static string RawExport(string name, string json)
	{
		string folder = Path.Combine(Path.GetTempPath(), "dataexport-" + Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		string path = Path.Combine(folder, name);
		File.WriteAllText(path, json);
		return path;
	}

	[Fact]
	public void SplitDropsIgnoredRowsAndKeysAndWritesOneFilePerElementKeyedByItsField()
	{
		// The row whose missionid is "ignore" and the key "Notes (Ignore)" are dropped; Void is
		// not among the names passed, so it yields no file.
		string raw = RawExport("Missions.json", "{\"Missions\":[{\"missionid\":\"m1\",\"energy\":\"5\",\"Notes (Ignore)\":\"x\"},"
			+ "{\"missionid\":\"ignore\",\"energy\":\"1\"},{\"energy\":\"7\",\"text\":\"a\\\\nb\"}],\"Void\":[{\"missionid\":\"old\"}]}");
		string output = Path.Combine(Path.GetDirectoryName(raw), "out");

		// The last argument names the field each element's _id comes from.
		new ServerSplitDataTransformer(raw, output, new string[] { "Missions" }, null, "missionid").Execute();

		Assert.Equal(new string[] { "missions_0.json", "missions_1.json" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f).ToArray());
		Assert.Equal("{\"missionid\":\"m1\",\"energy\":\"5\",\"_id\":\"m1\"}", File.ReadAllText(Path.Combine(output, "missions_0.json")));
		// The row with no missionid gets its place among the kept rows, 1, as _id and file number;
		// its escaped newline comes out as "ab".
		Assert.Equal("{\"energy\":\"7\",\"text\":\"ab\",\"_id\":1}", File.ReadAllText(Path.Combine(output, "missions_1.json")));
	}

	[Fact]
	public void SchemaKeepsOnlyItsFieldsAndTypesInsideEachNamedBlock()
	{
		// "legacy", "notes" and Scratch are outside the schema, so the expected output drops them.
		string raw = RawExport("PlayerDefaults.json", "{\"Player Defaults\":{\"coins\":\"1000\",\"tutorial\":\"true\",\"legacy\":\"1\",\"name\":7},"
			+ "\"Starting Units\":[{\"unitid\":\"u1\",\"level\":\"2\",\"notes\":\"x\"}],\"Scratch\":{\"a\":\"b\"}}");
		string output = Path.Combine(Path.GetDirectoryName(raw), "playerDefaults.json");
		JSONObject schema = new JSONObject("{\"Player Defaults\":{\"coins\":0,\"tutorial\":false,\"name\":\"\"},\"Starting Units\":[{\"unitid\":\"\",\"level\":0}]}");

		new ServerValidateBlocksCopyDataTransformer(new string[] { raw }, output, new string[] { "Player Defaults", "Starting Units" }, schema).Execute();

		// Values take the schema's types: "1000" becomes 1000, "true" becomes true, 7 becomes "7";
		// an _id "0" is added.
		Assert.Equal("{\"Player Defaults\":{\"name\":\"7\",\"coins\":1000,\"tutorial\":true},\"Starting Units\":[{\"unitid\":\"u1\",\"level\":2}],\"_id\":\"0\"}", File.ReadAllText(output));
	}
}
