/*
 * The data export example: does the part of the editor script that ran the data pipeline and no
 * more. It works from the folder that holds Assets/RawData (the spreadsheet exports, made small for
 * this example), as the editor worked from the Unity project, runs each transformer of
 * Poker.Shared.Utilities once, and writes the client's data to Export/Client and the server's
 * import files to Export/Server, then lists what it wrote.
 */
using System;
using System.IO;
using Poker.Shared.Utilities;

public static class Program
{
	const string RAW = "Assets/RawData/";
	const string CLIENT = "Export/Client/";
	const string SERVER = "Export/Server/";

	public static int Main(string[] args)
	{
		// Every relative path below (RAW, CLIENT, SERVER, "Export") resolves against the folder
		// FindExampleFolder returns, so the program runs the same from any starting directory;
		// when no folder is found it throws before anything is deleted.
		Directory.SetCurrentDirectory(FindExampleFolder());
		if (Directory.Exists("Export"))
		{
			// Removes the previous run's output recursively, so the listing at the end shows only
			// files written by this run.
			Directory.Delete("Export", true);
		}
		// CreateDirectory also makes every missing parent, so this call creates Export itself.
		Directory.CreateDirectory(CLIENT);
		Directory.CreateDirectory(SERVER);

		// Transformers run in array order, one Execute each; several read the same raw file
		// (Units.json, UnitXPCurves.json, Missions.json) and write separate outputs.
		BaseDataTransformer[] transformers =
		{
			// The client's data
			new CopyDataTransformer(new string[] { RAW + "GameTips.json" }, CLIENT + "data_gametips.json"),
			new PreprocessUnitsDataTransformer(new string[] { RAW + "Units.json" }, CLIENT + "data_units.json"),
			new UnitXPCurveTransformer(new string[] { RAW + "UnitXPCurves.json" }, CLIENT + "data_unitxpcurves.json"),
			new UnitCurveCombiner(new string[] { RAW + "UnitXPCurves.json", RAW + "UnitXPGenerationCurves.json", RAW + "UnitSellPriceCurves.json" }, CLIENT + "data_unitcurves.json"),
			new SkillDataTransformer(new string[] { RAW + "Skills.json" }, CLIENT + "data_skills.json"),
			new AssetDefinitionCombiner(new string[] { RAW + "AssetDefinitions.json" }, CLIENT + "asset-definitions-all.json"),
			// The server's import files
			new ServerUnitTransformer(new string[] { RAW + "Units.json" }, SERVER + "playerUnits/", SERVER + "pvpUnits/", SERVER + "enemyUnits/", "units.json"),
			new ServerUnitXPCurveTransformer(new string[] { RAW + "UnitXPCurves.json" }, SERVER + "unitXPCurves.json"),
			new ServerPlayerSettingsTransformer(new string[] { RAW + "PlayerSettings.json" }, SERVER + "playerSettings.json"),
			new ServerGameSettingsDataTransformer(new string[] { RAW + "GameSettings.json" }, SERVER + "gameSettings/", new string[] { "Game Settings", "PvP Settings" }),
			new ServerGachaWeightTableCollectionTransformer(RAW + "GachaWeights.json", SERVER + "gachaWeightTables/", new string[] { "gacha_standard", "gacha_premium" }, new JSONObject("{\"unitid\":\"\",\"weight\":0,\"level\":0}")),
			new ServerNPCTransformer(new string[] { RAW + "NPC.json" }, SERVER + "npc/"),
			new ServerPvPFortressTransformer(new string[] { RAW + "PvPFortresses.json" }, SERVER + "pvpFortressDefs/"),
			new ServerSplitDataTransformer(RAW + "Missions.json", SERVER + "missions/", new string[] { "Missions", "Mission Sets" }, null, "missionid"),
			new ServerValidateBlocksCopyDataTransformer(new string[] { RAW + "PlayerDefaults.json" }, SERVER + "playerDefaults.json", new string[] { "Player Defaults", "Starting Units" }, new JSONObject("{\"Player Defaults\":{\"coins\":0,\"gems\":0,\"name\":\"\",\"tutorial\":false},\"Starting Units\":[{\"unitid\":\"\",\"level\":0}]}")),
			new ServerUnitDefaultsTransformer(new string[] { RAW + "UnitDefaults.csv" }, SERVER + "unitDefaults.csv"),
			new ServerDataSlicer(new string[] { RAW + "Missions.json" }, SERVER + "missionSlices/", "missions", 150, SERVER + "missionSlicesManifest.json"),
		};

		foreach (BaseDataTransformer transformer in transformers)
		{
			// Printed before Execute, so when a transformer throws, its inputs and destination are
			// the last line shown.
			Console.WriteLine(transformer.GetType().Name + ": " + string.Join(", ", transformer.LocationPaths) + " -> " + transformer.DestinationPath);
			transformer.Execute();
		}

		// AllDirectories includes the per-item folders that the server transformers fill, such as
		// missions/ and missionSlices/.
		foreach (string file in Directory.GetFiles("Export", "*", SearchOption.AllDirectories))
		{
			// Reads each whole file into one line of output, which suits the small example data.
			Console.WriteLine(file + ": " + File.ReadAllText(file).Trim());
		}
		return 0;
	}

	static string FindExampleFolder()
	{
		// Searches upward first from the working directory, then from the folder holding the built
		// program.
		foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				// A folder that itself holds Assets/RawData wins at once.
				if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "RawData")))
				{
					return dir.FullName;
				}
				// Otherwise the example folder is looked for under each ancestor; run from the
				// checkout root, for example, the first ancestor checked is that root, and its
				// examples/DataExport matches.
				string example = Path.Combine(dir.FullName, "examples", "DataExport");
				if (Directory.Exists(Path.Combine(example, "Assets", "RawData")))
				{
					return example;
				}
			}
		}
		// Reached only when neither upward search matched at any level up to the filesystem root.
		throw new DirectoryNotFoundException("No Assets/RawData found above " + Directory.GetCurrentDirectory());
	}
}
