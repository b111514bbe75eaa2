/*
 * Collects every column whose key contains "curve" from the "Curves" rows of a UnitXPCurves export
 * into per-column lists. Each list is sorted ascending and written as a JSON array under its
 * column name, in one document with "_id" "0" at destinationPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Poker.Shared.Utilities {
	public class ServerUnitXPCurveTransformer : BaseDataTransformer {
		public ServerUnitXPCurveTransformer( string[] locationPaths, string destinationPath ) : base( locationPaths, destinationPath ) {
		}

		public override void Execute() {
			// Resolved against the current working directory. destinationPath names the output
			// file, so only its parent folder is created.
			string dir = Path.GetDirectoryName( System.Environment.CurrentDirectory + "/" + destinationPath );

			if( !Directory.Exists( dir ) ){
				Directory.CreateDirectory( dir );
			}

			//Create our Src Stream from a defined hard coded path
			using( var srcFileStream = new StreamReader( locationPaths[ 0 ] ) ){
				//Create a Json from our Src Stream
				var srcJson = new JSONObject( srcFileStream.ReadToEnd() );

				if( srcJson == null ){
					throw new UnityEngine.UnityException( "UnitXPCurves.json is malformed" );
				}

				// If a curve cell is not an integer, int.Parse throws and stops the transform
				// before the file is written.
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
				// The "_id" is the fixed string "0", so the output is a single document rather
				// than one per curve.
				finalJsonObj.AddField( "_id", "0" );



				//Iterate over the Curves we found and append it to our Json structure, in the specified format
				foreach( var key in curveToValueMap.Keys ){
					// Sorting ignores row order, so each array is ascending. For example, a column
					// read as 50, 10, 30 is written as [10,30,50].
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
