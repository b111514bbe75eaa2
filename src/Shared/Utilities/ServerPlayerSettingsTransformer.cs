/*
 * Collects every column whose key contains "curve" from the rows of a player settings "Curves"
 * array. It groups the values by column, sorts each group ascending and writes them as JSON arrays
 * in one document with "_id" "0". All output goes to the single file at destinationPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Poker.Shared.Utilities {
	public class ServerPlayerSettingsTransformer : BaseDataTransformer {
		public ServerPlayerSettingsTransformer( string[] locationPaths, string destinationPath ) : base( locationPaths, destinationPath ) {
		}

		public override void Execute() {
			// The folder is resolved against the process's current working directory.
			// destinationPath is a file path here, so only its parent folder is created.
			string dir = Path.GetDirectoryName( System.Environment.CurrentDirectory + "/" + destinationPath );

			if( !Directory.Exists( dir ) ){
				Directory.CreateDirectory( dir );
			}

			//Create our Src Stream from a defined hard coded path
			using( var srcFileStream = new StreamReader( locationPaths[ 0 ] ) ){
				//Create a Json from our Src Stream
				var srcJson = new JSONObject( srcFileStream.ReadToEnd() );

				if( srcJson == null ){
					throw new UnityEngine.UnityException( "PlayerSettings.json is malformed" );
				}

				// Values are keyed by column name. If a cell's text is not an integer, int.Parse
				// throws and stops the transform before anything is written.
				Dictionary<string, IntegerList> curveToValueMap = new Dictionary<string, IntegerList>();

				//Get our Curves
				foreach( var curve in srcJson.GetField( "Curves" ).list ){
					//Iterate over the keys
					foreach( var key in curve.keys ){
						//If the key has the case-sensitive string 'curve' in it
						if( key.Contains( "curve" ) ){
							//If it's the first time we see a Curve, add a new element to our dictionary
							if( curveToValueMap.ContainsKey( key ) == false ){
								curveToValueMap.Add( key, new IntegerList() );
							}

							//Add the value of the Curve XP into our list
							curveToValueMap[ key ].Add( int.Parse( curve.GetField( key ).str ) );
						}
					}
				}

				var finalJsonObj = new JSONObject();
				finalJsonObj.AddField( "_id", "0" );

				//Iterate over the Curves we found and append it to our Json structure, in the specified format
				foreach( var key in curveToValueMap.Keys ){
					// Sorting discards row order. For example, cells read as 300, 100, 200 are
					// written as [100,200,300].
					curveToValueMap[ key ].Sort();

					//Wrap the array with our wrapper
					var wrapperObj = new JSONObject();

					foreach( var value in curveToValueMap[ key ] ){
						wrapperObj.Add( value );
					}

					//Add our json blocks up
					finalJsonObj.AddField( key, wrapperObj );
				}

				//Write our Json to our location
				using( var dstJson = new StreamWriter( destinationPath, false ) ){
					//Print our json result to file
					dstJson.WriteLine( finalJsonObj.ToString() );
				}
			}
		}
	}
}
