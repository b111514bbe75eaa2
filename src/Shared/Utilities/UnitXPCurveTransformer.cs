/*
 * Turns the "Curves" rows of an XP curve export into one JSON object written to destinationPath.
 * The object maps each column whose key contains "curve" to a comma-separated string of that
 * column's values in ascending order. Unlike the server curve output, each curve is a single
 * string and no "_id" is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Poker.Shared.Utilities {
	public class UnitXPCurveTransformer : BaseDataTransformer {

		/// <summary>
		/// Converter used by Array.ConvertAll below to turn each int into its decimal text.
		/// </summary>
		static System.Converter<int, string> intToString = ( int element) => { return element.ToString(); };

		public UnitXPCurveTransformer( string[] locationPaths, string destinationPath ) : base( locationPaths, destinationPath ) {
		}

		public override void Execute() {
			//Create our Src Stream from a defined hard coded path
			using( var srcFileStream = new StreamReader( locationPaths[ 0 ] ) ){
				//Create a Json from our Src Stream
				var srcJson = new JSONObject( srcFileStream.ReadToEnd() );

				if( srcJson == null ){
					throw new UnityEngine.UnityException( "UnitXPCurves.json is malformed" );
				}

				// If a curve cell is not an integer, int.Parse throws, and nothing is written.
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

				StringStringMap scriptCurveMap = new StringStringMap();

				//Iterate over the Curves we found and append it to our Json structure, in the specified format
				foreach( var key in curveToValueMap.Keys ){
					curveToValueMap[ key ].Sort();
					// For example, values read as 300, 0, 100 become the string "0,100,300".
					var value = string.Join( ",", Array.ConvertAll( curveToValueMap[ key ].ToArray(), intToString) );
					scriptCurveMap.Add( key, value );
				}

				// Built from a string-to-string map, so every curve value is written as a quoted
				// string rather than an array.
				JSONObject newJSON = new JSONObject( scriptCurveMap );

				//Write our Json to our location
				using( var dstJson = new StreamWriter( destinationPath, false ) ){
					//Print our json result to file
					dstJson.WriteLine( newJSON.ToString() );
				}
			}
		}

	}
}
