/*
 * Reads three JSON files in locationPaths order: XP curves, XP generation curves and sell price
 * curves. It nests each under its own key in one object and hands that object to the base class's
 * CleanAndWriteToDestination.
 */
using System.IO;
using System.Linq;

namespace Poker.Shared.Utilities {
	public class UnitCurveCombiner : BaseDataTransformer {
		public UnitCurveCombiner( string[] locationPaths, string destinationPath ) : base( locationPaths, destinationPath ) {
		}

		public override void Execute() {
			//Create our Src Stream from a defined hard coded path
			using( var xpCurvesSrcFileStream = new StreamReader( locationPaths[ 0 ] ) ){
				//Create a Json from our Src Stream
				var combinedCurvesJson = new JSONObject();

				combinedCurvesJson.AddField( "UnitXPCurves", new JSONObject( xpCurvesSrcFileStream.ReadToEnd() ) );

				// locationPaths must hold at least three entries. The index, not the file name,
				// decides which key each file lands under.
				using( var xpGenerationCurvesSrcFileStream = new StreamReader( locationPaths[ 1 ] ) ){
					combinedCurvesJson.AddField( "UnitXPGenerationCurves", new JSONObject( xpGenerationCurvesSrcFileStream.ReadToEnd() ) );
				}

				using( var priceSrcFileStream = new StreamReader( locationPaths[ 2 ] ) ){
					combinedCurvesJson.AddField( "UnitSellPriceCurves", new JSONObject( priceSrcFileStream.ReadToEnd() ) );
				}

				CleanAndWriteToDestination( combinedCurvesJson );
			}
		}
	}
}
