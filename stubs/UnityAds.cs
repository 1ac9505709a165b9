// Stand-in for Unity Ads (namespace UnityEngine.Advertisements), not the real SDK: no network and no ad
// is drawn. It is ready once initialised; showing an ad writes a line to the console, and a shown
// video plays to the end, its result reaching the caller on the next frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }

        public static void Initialize( string gameId, bool testMode ) { isInitialized = true; }

        public static bool IsReady( string placementId = null ) { return isInitialized; }

        public static void Show( string placementId = null, ShowOptions showOptions = null )
        {
            Console.WriteLine( "video shown (Unity Ads" + ( placementId == null ? ")" : ", " + placementId + ")" ) );
            if( showOptions != null )
            {
                Engine.Later( () => showOptions.resultCallback( ShowResult.Finished ) );
            }
        }
    }
}
