/*
 * Holds the server's version record, read once from a JSON object into read-only fields, and
 * compares two records by build, asset hash and required client version. Fields missing from the
 * JSON fall back to an empty string, or to false for the app-down flag.
 */
namespace Poker.Client.Network
{
    using System;
    using Core.JSON;
    using Core;

    public class GameVersion 
    {
        public readonly bool AppDown;
        public readonly string AppDownText;
        public readonly string AppUpdateURL;
        public readonly string AppUpdateText;
        public readonly string BuildVersion = string.Empty;
        public readonly string AssetHash = string.Empty;
        public readonly string RequiredClientVersion = string.Empty;

        public GameVersion( JSONObject versionJson )
        {
            this.BuildVersion = JSONUtils.String( versionJson, "build", string.Empty );
            this.AssetHash = JSONUtils.String( versionJson, "assetHash", string.Empty );
            this.RequiredClientVersion = JSONUtils.String( versionJson, "requiredClientVersion", string.Empty );
            this.AppDown = JSONUtils.Boolean( versionJson, "appDown", false );
            this.AppDownText = JSONUtils.String( versionJson, "appDownText", string.Empty );
            this.AppUpdateURL = JSONUtils.String( versionJson, "appUpdateUrl", string.Empty );
            this.AppUpdateText = JSONUtils.String( versionJson, "appUpdateText", string.Empty );
        }

        /// <summary>
        /// Returns true only when all three identity strings match exactly. The app-down flag, the
        /// texts and the update URL play no part, so two records that differ only in those compare
        /// equal. other must not be null, since its fields are read directly.
        /// </summary>
        public bool CompareTo( GameVersion other )
        {
            return  this.BuildVersion == other.BuildVersion &&
                    this.AssetHash == other.AssetHash &&
                    this.RequiredClientVersion == other.RequiredClientVersion;
        }

        /// <summary>
        /// True when the required client version parses with float.TryParse under the current
        /// culture, so an empty or non-numeric string such as "abc" is invalid. The parsed number
        /// itself is discarded.
        /// </summary>
        public bool IsRequiredClientVersionValid
        {
            get
            {
                float requiredClientVersion;
                if ( !float.TryParse( this.RequiredClientVersion, out requiredClientVersion ) )
                {
                    return false;
                }

                return true;
            }
        }

        public override string ToString ()
        {
            return "Build:" + this.BuildVersion + " AssetHash:" + this.AssetHash + " Req Client:" + this.RequiredClientVersion;
        }
    }
}
